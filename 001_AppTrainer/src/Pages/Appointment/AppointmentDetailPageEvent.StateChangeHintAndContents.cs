/*
 * Commits a state change for the page's current event and builds two tappable detail sections, a
 * hint and a contents block. ConfirmChangesAsync sends the change through DataUiManager while a
 * progress dialog is shown. On success it either opens StudentsContentPage or refreshes this page,
 * asks the parent to refresh, and reloads the calendar for the event's month. On a nonzero result
 * or an exception it shows an alert through ChangeFailed. GetHint and GetContent each return a
 * Grid and also assign page fields (hint, content1, content2 and the popup layouts), creating the
 * labels without text; popups open when the section is tapped and close through a button in their
 * header template.
 */
using System;
using AppTrainer.DataController;
using AppTrainer.Elements.Buttons;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages.Events;
using AppTrainer.VOs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;

namespace AppTrainer.Pages.Appointment
{
    public partial class AppointmentDetailPageEvent : ContentPage
    {
        /// <summary>
        /// Confirm changes
        /// </summary>
        private async void ConfirmChangesAsync(bool directChange)
        {
            // Declared outside the try so the catch block can hide it. It stays null if the
            // failure happens before a dialog is created.
            IProgressDialog waitingDialog = null;
            try
            {
                // The segment selection is cleared before any other work, so it is reset whether
                // or not the change later succeeds.
                segmentedControl.SelectedIndex = -1;

                ProgressDialogConfig waitingConfig;

                // When directChange is false, the pending state is always requested and newState
                // is ignored.
                if(!directChange)
                {
                    waitingConfig = new ProgressDialogConfig()
                    .SetTitle(AppResources.NoticeSaveProgress)
                    .SetIsDeterministic(false)
                    .SetAutoShow(false)
                    .SetMaskType(MaskType.Clear);
                    // SetAutoShow(false) creates the dialog hidden, so Show must be called
                    // explicitly. Every later path must reach a Hide call, or the dialog's mask
                    // stays up.
                    waitingDialog = UserDialogs.Instance.Progress(waitingConfig);
                    waitingDialog.Show();
                    // ConfigureAwait(true) resumes on the UI context, which the following dialog,
                    // navigation and page calls need. A Result of 0 is the only value treated as
                    // success.
                    var result = await DataUiManager.Instance.ChangeEventState(_currentEvent.Key, (int)States.pending).ConfigureAwait(true);
                    if(result.Result == 0)
                    {
                        // Students are loaded while the dialog is still visible, before the
                        // students page is pushed.
                        await DataUiManager.Instance.LoadStudentsAsync(eventId.ToString(), true).ConfigureAwait(true);
                        waitingDialog.Hide();
                        // PushAsync is not awaited, so the parent refresh and calendar reload
                        // start while navigation is still running.
                        Navigation.PushAsync(new StudentsContentPage(this, _currentEvent.DurationInMinutes, _currentEvent));

                        if(parent != null)
                        {
                            parent.Refresh(true);
                        }

                        // Both bounds are at midnight. For an event in February of a leap year,
                        // firstOfMonth is the 1st, AddMonths(1) gives March 1, and AddDays(-1)
                        // gives February 29.
                        DateTime firstOfMonth = new DateTime(_currentEvent.From.Year, _currentEvent.From.Month, 1);
                        DateTime lastOfMonth = firstOfMonth.AddMonths(1).AddDays(-1);
                        // The month reload runs after the dialog is hidden, so the user is not
                        // blocked while it loads.
                        await DataUiManager.Instance.LoadCalendarAppointmentsAsync(firstOfMonth, lastOfMonth, true, false).ConfigureAwait(true);
                    }
                    else
                    {
                        // The dialog is hidden before the alert, so the alert is not shown beneath
                        // the progress mask.
                        waitingDialog.Hide();
                        ChangeFailed();
                    }
                }
                else
                {
                    // In the direct path, a newState equal to confirmed does nothing at all: no
                    // dialog, no server call and no alert.
                    if(newState != (int)States.confirmed)
                    {
                        // Negotiation is sent as rejected. The newState field itself is
                        // overwritten, so later reads of the field see rejected.
                        if(newState == (int)States.negotation)
                        {
                            newState = (int)States.rejected;
                        }
                        waitingConfig = new ProgressDialogConfig()
                        .SetTitle(AppResources.NoticeSaveProgress)
                        .SetIsDeterministic(false)
                        .SetAutoShow(false)
                        .SetMaskType(MaskType.Clear);

                        waitingDialog = UserDialogs.Instance.Progress(waitingConfig);
                        waitingDialog.Show();
                        // Sends the possibly remapped newState, not a fixed state as in the
                        // non-direct path.
                        var result = await DataUiManager.Instance.ChangeEventState(_currentEvent.Key, newState).ConfigureAwait(true);

                        if(result.Result == 0)
                        {
                            // Only pending leads to the students page, as in the non-direct path.
                            // Every other accepted state stays on this page.
                            if(newState == (int)States.pending)
                            {
                                await DataUiManager.Instance.LoadStudentsAsync(eventId.ToString(), true).ConfigureAwait(true);
                                waitingDialog.Hide();
                                Navigation.PushAsync(new StudentsContentPage(this, _currentEvent.DurationInMinutes, _currentEvent));
                            }
                            else
                            {
                                // The page is refreshed before the dialog is hidden.
                                // popupLayoutState uses a null-conditional call because it may
                                // never have been created.
                                await Refresh().ConfigureAwait(true);
                                waitingDialog.Hide();
                                popupLayoutState?.Dismiss();
                            }

                            // The parent is optional. When it is null, only this page and the
                            // calendar data are updated.
                            if(parent != null)
                            {
                                parent.Refresh(true);
                            }

                            // The same month range as above is computed from the event's From
                            // date.
                            DateTime firstOfMonth = new DateTime(_currentEvent.From.Year, _currentEvent.From.Month, 1);
                            DateTime lastOfMonth = firstOfMonth.AddMonths(1).AddDays(-1);
                            await DataUiManager.Instance.LoadCalendarAppointmentsAsync(firstOfMonth, lastOfMonth, true, false).ConfigureAwait(true);
                        }
                        else
                        {
                            // Failure handling matches the non-direct path: hide first, then
                            // alert.
                            waitingDialog.Hide();
                            ChangeFailed();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception, including a failed load after a successful state change, is
                // reported to App Center; a progress dialog already shown is hidden and the user
                // sees the failure alert.
                Crashes.TrackError(ex);
                waitingDialog?.Hide();
                ChangeFailed();
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and the alert runs without blocking
        /// them. Both failure paths in ConfirmChangesAsync call it after the dialog is hidden.
        /// </summary>
        private async void ChangeFailed()
        {
            await DisplayAlert(AppResources.Hint, AppResources.error_changing_state, AppResources.Ok).ConfigureAwait(true);
        }

        /// <summary>
        /// Builds the hint section: a large "Hint" header above a one-line hint label with a
        /// chevron. Tapping anywhere on the returned grid opens popupLayoutHint, which shows the
        /// event's lecturer note in a web view template. Assigns the hint and popupLayoutHint
        /// fields as side effects.
        /// </summary>
        private Grid GetHint()
        {
            Grid contentGridView = new Grid();
            contentGridView.Margin = new Thickness(0, 5, 0, 5);
            contentGridView.Padding = new Thickness(20, 10, 10, 20);
            // SetAppThemeColor applies the first value in light mode and the second in dark mode,
            // both read from the app's style configuration.
            contentGridView.SetAppThemeColor(VisualElement.BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Two auto-height rows: the header goes in row 0 and the hint line with its chevron in
            // row 1.
            Grid gridLabels = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            Label headerHint = new Label()
            {
                StyleId = "appointment_event_hint_header",
                AutomationId = "appointment_event_hint_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.Hint,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,

            };
            headerHint.SetAppThemeColor(Label.TextColorProperty,
              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // The star column gives the hint text the remaining width and the auto column fits the
            // chevron, so long text is truncated before it reaches the chevron.
            var innerGridLabels = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                BackgroundColor = Color.Transparent
            };

            // The hint label is stored in a field and created without text.
            hint = new Label()
            {
                StyleId = "appointment_event_hint",
                AutomationId = "appointment_event_hint",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            hint.SetAppThemeColor(Label.TextColorProperty,
              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var arrow = new Image
            {
                StyleId = "appointment_event_hint_chevron",
                AutomationId = "appointment_event_hint_chevron",
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 16,
                WidthRequest = 16
            };

            // The same chevron image name is passed for both themes.
            arrow.SetOnAppTheme<FileImageSource>(Image.SourceProperty,
                App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name,
                App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

            // Both branches center the chevron vertically. Only Android adds a 2-unit top margin.
            if(Device.RuntimePlatform == Device.Android)
            {
                arrow.VerticalOptions = LayoutOptions.Center;
                arrow.Margin = new Thickness(0, 2, 0, 0);
            }
            else
            {
                arrow.VerticalOptions = LayoutOptions.Center;
            }

            innerGridLabels.Children.Add(hint, 0, 0);
            innerGridLabels.Children.Add(arrow, 1, 0);
            gridLabels.Children.Add(headerHint, 0, 0);
            gridLabels.Children.Add(innerGridLabels, 0, 1);
            contentGridView.Children.Add(gridLabels, 0, 0);

            // The popup height is fixed at 400. Width is only set on tablets, so phones keep the
            // popup's own default width.
            popupLayoutHint = new SfPopupLayout
            {
                PopupView =
                        {
                            HeightRequest= 400,
                        }
            };

            if(Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutHint.PopupView.WidthRequest = 400;
            }

            // The header grows with the device text-size category. Categories up to 3 give 45, and
            // category 5 gives 45 + (5 − 3) × 10 = 65.
            int sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            popupLayoutHint.PopupView.HeaderHeight = 45 + (Math.Max(sizeCategory - 3, 0) * 10);
            popupLayoutHint.PopupView.ShowFooter = false;
            popupLayoutHint.PopupView.ShowHeader = true;
            // The built-in close button is turned off because the header template supplies its own
            // close button.
            popupLayoutHint.PopupView.ShowCloseButton = false;
            popupLayoutHint.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
                            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

            popupLayoutHint.PopupView.PopupStyle.OverlayOpacity = 0.7;

            popupLayoutHint.PopupView.AnimationMode = AnimationMode.None;

            // The template factory runs whenever the popup builds its header. The close command
            // reads the popupLayoutHint field at the moment it executes, not when the template is
            // built.
            DataTemplate headerDataTemplateHint = new DataTemplate(() =>
            {
                Grid innerGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    Padding = new Thickness(15, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                };
                innerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                Label label = new Label
                {
                    StyleId = "appointment_event_hint_popup_header",
                    AutomationId = "appointment_event_hint_popup_header",
                    Text = AppResources.Hint,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetAppThemeColor(Label.TextColorProperty,
                 Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                 Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // On iOS the header label's margin changes from 15 top and 10 right to 13 top and
                // 0 right.
                if(Device.RuntimePlatform == Device.iOS)
                {
                    label.Margin = new Thickness(0, 13, 0, 0);
                }

                // The close button sits in the auto column, so the bold title in the star column
                // truncates first when space is short.
                eSCloseButton closeButton = new eSCloseButton()
                {
                    Command = new Command(() => popupLayoutHint.Dismiss()),
                    Margin = new Thickness(0, 5, 0, 0)
                };

                innerGrid.Children.Add(label, 0, 0);
                innerGrid.Children.Add(closeButton, 1, 0);

                return innerGrid;
            });

            popupLayoutHint.PopupView.HeaderTemplate = headerDataTemplateHint;

            // The popup body comes from GetWebViewTemplate, built from the event's NoteLecturer
            // text.
            DataTemplate dataTemplateHint = GetWebViewTemplate(_currentEvent.NoteLecturer);
            popupLayoutHint.PopupView.ContentTemplate = dataTemplateHint;
            var questionRecognizer = new TapGestureRecognizer();
            // Each call to GetHint adds a new recognizer that shows the popup assigned in that
            // same call.
            questionRecognizer.Tapped += (object sender, EventArgs args) =>
            {
                popupLayoutHint.Show();
            };
            // The recognizer is attached to the outer grid, so a tap on the header, the hint text
            // or the chevron opens the popup.
            contentGridView.GestureRecognizers.Add(questionRecognizer);
            return contentGridView;
        }

        /// <summary>
        /// Builds the contents section: a header followed by the content1 and content2 labels. The
        /// chevron, popup and tap handler are created only when the event has more than one group.
        /// Otherwise the section is not tappable, and popupLayoutContent is not assigned by this
        /// call.
        /// </summary>
        private Grid GetContent()
        {
            Grid contentGridView = new Grid();
            contentGridView.Margin = new Thickness(0, 0, 0, 0);
            contentGridView.Padding = new Thickness(20, 10, 10, 20);
            contentGridView.SetAppThemeColor(VisualElement.BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid gridLabels = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            // The grid starts with a single auto column for the header. A second, 20-wide column
            // is added only in the multi-group branch.
            var innerGridHeader = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                BackgroundColor = Color.Transparent
            };

            Label headerContents = new Label()
            {
                StyleId = "appointment_event_content_header",
                AutomationId = "appointment_event_content_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.contents,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,

            };
            headerContents.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            innerGridHeader.Children.Add(headerContents, 0, 0);

            // With NumberOfGroups at 0 or 1, this branch is skipped and the section shows only the
            // header and the two content labels.
            if(_currentEvent.NumberOfGroups > 1)
            {
                // The column is added before the chevron is placed in column 1, so the chevron
                // gets a fixed 20-unit slot.
                innerGridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

                var arrow = new Image
                {
                    StyleId = "appointment_event_content_chevron",
                    AutomationId = "appointment_event_content_chevron",
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = 16,
                    WidthRequest = 16
                };

                arrow.SetOnAppTheme<FileImageSource>(Image.SourceProperty,
                    App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name,
                    App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

                // Both branches center the chevron. Android gets a top margin of 4 and other
                // platforms get 2.
                if(Device.RuntimePlatform == Device.Android)
                {
                    arrow.VerticalOptions = LayoutOptions.Center;
                    arrow.Margin = new Thickness(0, 4, 0, 0);
                }
                else
                {
                    arrow.VerticalOptions = LayoutOptions.Center;
                    arrow.Margin = new Thickness(0, 2, 0, 0);
                }

                innerGridHeader.Children.Add(arrow, 1, 0);

                // Popup sizing, overlay and header setup mirror the hint popup built in GetHint.
                popupLayoutContent = new SfPopupLayout
                {
                    PopupView =
                        {
                            HeightRequest= 400,
                        }
                };

                if(Device.Idiom == TargetIdiom.Tablet)
                {
                    popupLayoutContent.PopupView.WidthRequest = 400;
                }

                // Same text-size scaling as the hint popup: 45 at category 3 or below, plus 10 for
                // each category above 3.
                int sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
                popupLayoutContent.PopupView.HeaderHeight = 45 + (Math.Max(sizeCategory - 3, 0) * 10);
                popupLayoutContent.PopupView.ShowFooter = false;
                popupLayoutContent.PopupView.ShowHeader = true;
                popupLayoutContent.PopupView.ShowCloseButton = false;
                popupLayoutContent.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
                                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

                popupLayoutContent.PopupView.PopupStyle.OverlayOpacity = 0.7;

                popupLayoutContent.PopupView.AnimationMode = AnimationMode.None;

                // The close command dismisses whatever popupLayoutContent holds when it executes.
                DataTemplate headerDataTemplateContent = new DataTemplate(() =>
                {
                    Grid innerGrid = new Grid
                    {
                        ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                        Padding = new Thickness(15, 0, 5, 0),
                        Margin = new Thickness(0, 0, 0, 0),
                    };
                    innerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    Label label = new Label
                    {
                        StyleId = "appointment_event_content_popup_header",
                        AutomationId = "appointment_event_content_popup_header",
                        Text = AppResources.contents,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Margin = new Thickness(0, 15, 10, 0),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    label.SetAppThemeColor(Label.TextColorProperty,
                     Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                     Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                    // The same iOS-only margin override as the hint popup header.
                    if(Device.RuntimePlatform == Device.iOS)
                    {
                        label.Margin = new Thickness(0, 13, 0, 0);
                    }

                    eSCloseButton closeButton = new eSCloseButton()
                    {
                        Command = new Command(() => popupLayoutContent.Dismiss()),
                        Margin = new Thickness(0, 5, 0, 0)
                    };

                    innerGrid.Children.Add(label, 0, 0);
                    innerGrid.Children.Add(closeButton, 1, 0);

                    return innerGrid;
                });

                popupLayoutContent.PopupView.HeaderTemplate = headerDataTemplateContent;

                // The popup body comes from GetContentTemplate, not from the web view template the
                // hint popup uses.
                DataTemplate dataTemplateContent = GetContentTemplate();
                popupLayoutContent.PopupView.ContentTemplate = dataTemplateContent;
                var questionRecognizer = new TapGestureRecognizer();
                questionRecognizer.Tapped += (object sender, EventArgs args) =>
                {
                    popupLayoutContent.Show();
                };
                // The recognizer is attached to the whole section grid, so any tap on the section
                // shows the contents popup.
                contentGridView.GestureRecognizers.Add(questionRecognizer);
            }

            // content1 and content2 are created for every group count, are stored in fields
            // without text, and are each limited to one truncated line.
            content1 = new Label()
            {
                StyleId = "appointment_event_content1",
                AutomationId = "appointment_event_content1",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            content1.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            content2 = new Label()
            {
                StyleId = "appointment_event_content2",
                AutomationId = "appointment_event_content2",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            content2.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Rows 0 to 2 hold the header row, content1 and content2 in that order, matching the
            // three auto-height rows defined above.
            gridLabels.Children.Add(innerGridHeader, 0, 0);
            gridLabels.Children.Add(content1, 0, 1);
            gridLabels.Children.Add(content2, 0, 2);

            contentGridView.Children.Add(gridLabels, 0, 0);
            return contentGridView;
        }
    }
}
