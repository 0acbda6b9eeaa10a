/*
 * Builds the QR-code scanning popup for an event appointment, turns each scan into a participation
 * confirmation, and assembles the page's scrollable, pull-to-refresh content. CreatePopupLayout
 * builds the popup's header and content templates; the content template creates the
 * ZXingScannerView that is stored in the shared scanner field and wired to Scanner_OnScanResult.
 * Scanner_OnScanResult uses the isScanning flag as a gate: it clears the flag and stops analysis
 * on a result, then re-enables both once a result popup from QRCodeScanResult has been queued.
 * SetContent shows a loading indicator, builds the grid through PullableContent, awaits LoadData
 * and only then swaps in the pull-to-refresh control. PullableContent places its sections at row
 * indexes that shift depending on whether the event-state row exists.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using AppTrainer.DataController;
using AppTrainer.Helpers;
using AppTrainer.VOs;
using AppTrainer.Controls;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppTrainer.Localization;
using Syncfusion.SfPullToRefresh.XForms;
using Newtonsoft.Json;
using System.Net.Http;
using Syncfusion.XForms.PopupLayout;
using AppTrainer.Interfaces;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using AppTrainer.Tools;
using Microsoft.AppCenter.Crashes;

namespace AppTrainer.Pages.Appointment
{
    /// <summary>
    /// Detail page for an appointment
    /// </summary>
    public partial class AppointmentDetailPageEvent : ContentPage
    {

        #region Page events


        /// <summary>
        /// Popup Layout for QRCode scanning in event
        /// </summary>
        private void CreatePopupLayout()
        {
            // Header template: the title label fills the star column, and the close button sits in
            // a fixed 25-unit column on the right.
            DataTemplate template = new DataTemplate(() =>
            {
                Grid headerGrid = new Grid
                {
                    Padding = new Thickness(10, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = GridLength.Star },
                        new ColumnDefinition{Width = 25 }
                    },
                };

                // Every colour in this file is set per theme from hex strings in the app
                // configuration, so the view switches automatically between light and dark mode.
                headerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                Label header = new Label()
                {
                    StyleId = "popupLayout_header",
                    AutomationId = "popupLayout_header",
                    Text = AppResources.QRCodeScan,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 9, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                header.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                Button buttonClose = new Button
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 25,
                    Margin = new Thickness(0, 15, 5, 0),
                    VerticalOptions = LayoutOptions.Center
                };

                // The same close icon name is passed for both the light and the dark theme.
                buttonClose.SetOnAppTheme<FileImageSource>
                (
                 Button.ImageSourceProperty, App.AppConfiguration.AppStyle.Icons.Close_Black.Name, App.AppConfiguration.AppStyle.Icons.Close_Black.Name
                );

                buttonClose.Clicked += (sender, args) =>
                {
                    // The popupLayoutQRCodeScan field is read when the button is clicked, not when
                    // the template is built, so it already holds the popup assigned further down
                    // in this method.
                    popupLayoutQRCodeScan.Dismiss();
                };

                headerGrid.Children.Add(header, 0, 0);
                headerGrid.Children.Add(buttonClose, 1, 0);

                return headerGrid;
            });
            // Content template with three rows: the intro text (auto), the scanner (star, takes
            // the remaining height) and an Android-only hint (auto), which leaves row 2 empty on
            // other platforms.
            DataTemplate contentTemplate = new DataTemplate(() =>
            {
                Grid contentGrid = new Grid();

                #region RowDefinitions
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                #endregion

                contentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                Label scanIntro = new Label()
                {
                    StyleId = "popupLayout_intro",
                    AutomationId = "popupLayout_intro",
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = AppResources.QRCodeScanIntro,
                    Margin = new Thickness(10, 0, 0, 10)
                };

                scanIntro.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                scanIntro.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // Each time the template is inflated, a new view is created and stored in the
                // shared scanner field; Scanner_OnScanResult pauses and resumes analysis through
                // this field.
                scanner = new ZXingScannerView
                {
                    IsScanning = true,
                    IsVisible = true,
                    IsEnabled = true,
                    WidthRequest = Application.Current.MainPage.Width - 20,
                    HeightRequest = 400,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    IsAnalyzing = true
                };

                // Every decoded frame is passed to Scanner_OnScanResult; that handler's isScanning
                // check drops results that arrive while one is still being processed.
                scanner.OnScanResult += Scanner_OnScanResult;

                contentGrid.Children.Add(scanIntro, 0, 0);
                contentGrid.Children.Add(scanner, 0, 1);

                // The underlined hint label and its tap handler are created only on Android.
                if (Device.RuntimePlatform == Device.Android)
                {
                    Label scanProblems = new Label()
                    {
                        StyleId = "popupLayout_outro",
                        AutomationId = "popupLayout_outro",
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        MaxLines = 2,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = AppResources.QRCodeScanDisplayProblems,
                        TextDecorations = TextDecorations.Underline,
                        Margin = new Thickness(10, 0, 0, 10)

                    };

                    scanProblems.SetAppThemeColor(Label.TextColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Link),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Link));
                    scanProblems.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    contentGrid.Children.Add(scanProblems, 0, 2);

                    TapGestureRecognizer tapScanProblem = new TapGestureRecognizer();
                    tapScanProblem.Tapped += async (s, e) =>
                    {
                        // DisplayAlert returns true for the accept button (Ok) and false for the
                        // cancel button labelled GooglePlayServices, so device settings open only
                        // when the second button is chosen.
                        if (!await DisplayAlert(
                              AppResources.Hint, AppResources.QRCodeScanDisplayProblemsHint,
                              AppResources.Ok, AppResources.GooglePlayServices))
                        {
                            DependencyService.Get<IDeviceSettings>().OpenSettings();
                        }
                    };

                    scanProblems.GestureRecognizers.Add(tapScanProblem);
                }

                return contentGrid;
            });

            // The size category from the platform service enlarges the header when the device uses
            // bigger text.
            int sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();

            // The popup is created already open (IsOpen) and StaysOpen keeps it from closing on a
            // tap outside, which leaves the header close button as the way to dismiss it.
            // HeaderHeight grows by 10 per size category above 3: category 5 gives 45 + 2 * 10 =
            // 65, and category 3 or lower stays at 45.
            popupLayoutQRCodeScan = new SfPopupLayout()
            {
                StyleId = "popupLayout",
                AutomationId = "popupLayout",
                PopupView =
                {
                    ShowFooter = false,
                    ShowHeader = true,
                    ShowCloseButton = false,
                    IsFullScreen = false,

                    PopupStyle =
                    {
                        OverlayOpacity = 0.7,
                         
                    },

                    AnimationMode = AnimationMode.None,
                    ContentTemplate = contentTemplate,
                    HeaderTemplate = template,
                    HeaderHeight = 45 + Math.Max(sizeCategory - 3, 0) * 10,
                    HeightRequest = 450,
                    WidthRequest = Application.Current.MainPage.Width - 20
                },
                Padding = new Thickness(0, 0, 0, 0),
                IsOpen = true,
                StaysOpen = true,

            };

            // On tablets the fixed 450 width replaces the width based on the page that was set
            // above.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutQRCodeScan.PopupView.WidthRequest = 450;
            }

            // The overlay colour is set after construction because it is a theme-bound property on
            // PopupStyle, not a plain initializer value.
            popupLayoutQRCodeScan.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutQRCodeScan.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
        }

        /// <summary>
        /// Handling the QRCode scan
        /// </summary>
        /// <param name="result">Content of the scanned object</param>
        private void Scanner_OnScanResult(ZXing.Result result)
        {
            // isScanning acts as a reentrancy gate. The first result clears it and stops analysis,
            // and later results are ignored until one of the reset paths below sets it back to
            // true.
            if (isScanning)
            {
                isScanning = false;

                // Stop analyzing
                scanner.IsAnalyzing = false;

                // An indeterminate progress dialog without a mask; AutoShow is off, so it appears
                // only when Show is called, and each path below hides it before any result popup
                // is shown.
                ProgressDialogConfig config =
                    new ProgressDialogConfig()
                        .SetTitle(AppResources.NoticeWaiting)
                        .SetIsDeterministic(false)
                        .SetAutoShow(false)
                        .SetMaskType(MaskType.None);

                var waitingDialog = UserDialogs.Instance.Progress(config);

                waitingDialog.Show();

                // Read users QRCode information
                QRCodeUser QRCodeInformation = new QRCodeUser();

                // Stays true only if the scanned text deserializes into a user with a non-empty
                // contact id; only then is participation confirmed below.
                bool bValidQRUser = true;

                try
                {
                    // Malformed JSON throws and lands in the outer catch. If the text deserializes
                    // to null, reading contactId throws as well and takes the same catch path.
                    QRCodeInformation = JsonConvert.DeserializeObject<QRCodeUser>(result.Text);
                    // A QR code that parses but has no contact id is treated the same as an
                    // unreadable one.
                    if(QRCodeInformation.contactId == Guid.Empty)
                    {
                        waitingDialog.Hide();
                        bValidQRUser = false;

                        // Show fail indicator
                        try
                        {
                            // Result popups are built and shown on the main thread. The fail icon
                            // stays visible for 1500 ms, and scanning resumes only after it is
                            // dismissed.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var failPopup = QRCodeScanResult(App.AppConfiguration.AppStyle.Icons.Fail_D4121E.Name);
                                failPopup.Show(false);
                                await Task.Delay(1500);
                                failPopup.Dismiss();

                                // Reset QRCode scanning
                                scanner.IsAnalyzing = true;
                                isScanning = true;
                            });
                        }
                        catch (Exception ex)
                        {
                            // If dispatching to the main thread fails, the error is reported and
                            // scanning is re-enabled at once so the scanner is not left paused.
                            Crashes.TrackError(ex);

                            // Reset QRCode scanning
                            scanner.IsAnalyzing = true;
                            isScanning = true;
                        }
                    }
                }
                catch
                {
                    // Any exception from parsing the QR text ends up here: hide the progress
                    // dialog, mark the scan invalid, and show the same timed fail popup as for an
                    // empty contact id.
                    waitingDialog.Hide();
                    bValidQRUser = false;

                    // Show fail indicator
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var failPopup = QRCodeScanResult(App.AppConfiguration.AppStyle.Icons.Fail_D4121E.Name);
                            failPopup.Show(false);
                            await Task.Delay(1500);
                            failPopup.Dismiss();

                            // Reset QRCode scanning
                            scanner.IsAnalyzing = true;
                            isScanning = true;
                        });
                    }
                    catch (Exception ex)
                    {
                        // Same fallback as above: report the error and resume scanning without
                        // showing a popup.
                        Crashes.TrackError(ex);

                        // Reset QRCode scanning
                        scanner.IsAnalyzing = true;
                        isScanning = true;
                    }
                }
                
                // The confirmation call is made on the main thread with an async lambda, so this
                // handler returns before the server answers. isScanning stays false in the
                // meantime, which keeps further scans out.
                if(bValidQRUser)
                { 
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Sends the scanned contact id and the current event's key to the data
                            // layer, which returns an object with a numeric Result and a Text.
                            var confirmResult = await DataUiManager.Instance.ConfirmParticipation(QRCodeInformation.contactId, _currentEvent.Key);
                            waitingDialog.Hide();

                            try
                            {
                                // Show fail or success indicator
                                if (confirmResult?.Result == 0 && string.IsNullOrEmpty(confirmResult?.Text))
                                {
                                    // Success requires Result == 0 and an empty Text. A null
                                    // confirmResult makes the comparison false, so it is shown as
                                    // a failure. Each branch queues its own 1500 ms popup.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        var successPopup = QRCodeScanResult(App.AppConfiguration.AppStyle.Icons.Check_AECA27.Name);
                                        successPopup.Show(false);
                                        await Task.Delay(1500);
                                        successPopup.Dismiss();
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        var failPopup = QRCodeScanResult(App.AppConfiguration.AppStyle.Icons.Fail_D4121E.Name);
                                        failPopup.Show(false);
                                        await Task.Delay(1500);
                                        failPopup.Dismiss();
                                    });
                                }

                                // Reset QRCode scanning
                                scanner.IsAnalyzing = true;
                                // Scanning is re-enabled right after the popup is queued, not
                                // after its 1500 ms delay, so a new code can be read while the
                                // result icon is still showing.
                                isScanning = true;
                            }
                            catch (Exception ex)
                            {
                                // Reports failures that happen while queuing the result popup and
                                // re-enables scanning so the scanner does not stay paused.
                                Crashes.TrackError(ex);

                                // Reset QRCode scanning
                                scanner.IsAnalyzing = true;
                                isScanning = true;
                            }

                        }
                        catch (Exception ex)
                        {
                            // When ConfirmParticipation throws, the progress dialog is still open
                            // at this point, so it is hidden here before the error is reported and
                            // scanning resumes; no result popup is shown in this case.
                            waitingDialog.Hide();

                            Crashes.TrackError(ex);

                            // Reset QRCode scanning
                            scanner.IsAnalyzing = true;
                            isScanning = true;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Popup Layout for show result of QRCode scanning in event
        /// </summary>
        /// <param name="imageSource">Image source for result (success or fail)</param>
        /// <returns>Popup layout containing a result image</returns> 
        private SfPopupLayout QRCodeScanResult(string imageSource)
        {
            // Builds a popup without header, footer or close button whose only content is a 96x96
            // image of the given icon name. The callers show it and dismiss it after their delay.
            DataTemplate template = new DataTemplate(() =>
            {
                var contentGrid = new Image()
                {
                    Source = imageSource,
                    HeightRequest = 96,
                    WidthRequest = 96 
                };
                
                return contentGrid;
            });

            // Each call creates a new popup instance, so successive scans never share one result
            // popup.
            var popup = new SfPopupLayout()
            {
                PopupView =
                {
                    ShowFooter = false,
                    ShowHeader = false,
                    ShowCloseButton = false,

                    ContentTemplate = template,
                }
            };

            return popup;
        }
        #endregion

        #region contentview

        /// <summary>
        /// Replaces the page content with a spinner first, builds the pullable grid and the refresh
        /// control, waits for LoadData, and only then shows the control. If LoadData throws, the
        /// spinner stays as the content. bForceUpdate is passed through to LoadData unchanged.
        /// </summary>
        private async Task SetContent(bool bForceUpdate)
        {
            LoadMoreIndicator loadIndicator = new LoadMoreIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true,
            };

            loadIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the indicator is drawn at half size.
                loadIndicator.Scale = 0.5;
            }

            Content = loadIndicator;

            // PullableContent reads _currentEvent, so that field must be set before SetContent is
            // called.
            pullableContent = PullableContent();

            pullToRefresh = new SfPullToRefresh()
            {
                StyleId = "appointment_event_pullToRefresh",
                AutomationId = "appointment_event_pullToRefresh",
                Margin = new Thickness(10, 10, 10, 15),
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.Push,
                IsRefreshing = false,
                PullableContent = pullableContent
            };

            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // iOS screens taller than 800 units get a bottom margin of 20 instead of 15.
            if (Device.RuntimePlatform.Equals(Device.iOS) && Application.Current.MainPage.Height > 800)
            {
                pullToRefresh.Margin = new Thickness(10, 10, 10, 20);
            }

            // Refresh event to update the list of records.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            // The refresh control is fully configured before the data load so it can be assigned
            // as content right after the await.
            await LoadData(eventId, bForceUpdate);

            Content = pullToRefresh;
        }

        /// <summary>
        /// Create the content of the page
        /// </summary>
        private Grid PullableContent()
        {
            //workaround for bug without listview and content in scrollview, so we need to define this rows auto
            if (!string.IsNullOrEmpty(_currentEvent.NoteLecturer))
            {
                // The hint row always exists, so the row indexes below stay fixed. With a lecturer
                // note it sizes to its content; without one it collapses to zero height and stays
                // empty.
                heightGridHint = GridLength.Auto;
            }
            else
            {
                heightGridHint = new GridLength(0);
            }

            // The outer grid holds the header in row 0 and the scrolling details in row 1, so the
            // header stays in place while the rest scrolls.
            mainGrid = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid grid = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Show event state if the option is active and the api supports it
            if (Helpers.Settings.CurrentApiVersion >= 2103 && DataUiManager.Instance.ChangeEventsOption)
            {
                // The event-state row exists only when the API version is 2103 or higher and the
                // change-events option is on. It shifts every later row index by one.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            grid.RowDefinitions.Add(new RowDefinition { Height = heightGridHint });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The students row is kept in a field so its height can be changed after the layout is
            // built.
            studentsRow = new RowDefinition { Height = GridLength.Auto };
            grid.RowDefinitions.Add(studentsRow);

            // show qr code with event code if active and the event is scheduled or in progress
            if(DataUiManager.Instance.ShowEventCodeOption &&
                (_currentEvent.EventState.Type == EventStateEnum.InProgress ||
                _currentEvent.EventState.Type == EventStateEnum.Scheduled))
            {
                // The QR-code row is added only when the event-code option is on and the event is
                // scheduled or in progress, which is the same condition used when adding the QR
                // view below.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // The header goes into mainGrid, outside the scroll view; all the other sections go
            // into the inner grid.
            mainGrid.Children.Add(GetHeader(), 0, 0);
            grid.Children.Add(GetDetails(), 0, 0);

            // With the state row, the indexes are details 0, state 1, hint 2, content 3, students
            // 4 and QR code 5. These must match the rows defined above.
            if (Helpers.Settings.CurrentApiVersion >= 2103 && DataUiManager.Instance.ChangeEventsOption)
            {
                grid.Children.Add(GetState(), 0, 1);

                if (!string.IsNullOrEmpty(_currentEvent.NoteLecturer))
                {
                    grid.Children.Add(GetHint(), 0, 2);
                }

                grid.Children.Add(GetContent(), 0, 3);
                grid.Children.Add(GetStudents(), 0, 4);


                if (DataUiManager.Instance.ShowEventCodeOption &&
                    (_currentEvent.EventState.Type == EventStateEnum.InProgress ||
                    _currentEvent.EventState.Type == EventStateEnum.Scheduled))
                {
                    grid.Children.Add(GetQRCode(), 0, 5);
                }
            }
            else
            {
                // Without the state row, every section moves up by one: hint 1, content 2,
                // students 3, QR code 4.
                if (!string.IsNullOrEmpty(_currentEvent.NoteLecturer))
                {
                    grid.Children.Add(GetHint(), 0, 1);
                }

                grid.Children.Add(GetContent(), 0, 2);
                grid.Children.Add(GetStudents(), 0, 3);

                if (DataUiManager.Instance.ShowEventCodeOption)
                {
                    if (_currentEvent.EventState.Type == EventStateEnum.InProgress ||
                        _currentEvent.EventState.Type == EventStateEnum.Scheduled)
                    {
                        grid.Children.Add(GetQRCode(), 0, 4);
                    }
                }
            }

            // The inner grid scrolls so that long details, student lists and the QR code stay
            // reachable. The whole mainGrid then becomes the pullable content of the refresh
            // control.
            ScrollView scrollView = new ScrollView
            {
                Content = grid,
            };

            mainGrid.Children.Add(scrollView, 0, 1);

            return mainGrid;
        }

        #endregion

    }
}
