/*
 * Builds the parts of the appointment event detail page that show the participant list, the event
 * QR code, and the popup lists for lecturers, resources and content. GetStudents and GetQRCode
 * return finished grids and also store the student count label, the student list view, both
 * barcode views and the QR popup in page fields, so other code can fill or open them later. The
 * popup list templates bind to the page's lecturerData, resourceData and contentData collections
 * and share GroupHeaderTemplate for their section headings. Tapping the QR code enlarges it in a
 * popup with full screen brightness, and the popup's Closed handler puts the saved brightness and
 * keep-screen-on values back. ShareQRCode and ParticipantConfirmationClicked are the actions
 * behind the header and share buttons.
 */
using System;
using System.Collections.Generic;
using AppTrainer.DataController;
using AppTrainer.Elements.Buttons;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages.Events;
using AppTrainer.Tools;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.SfBarcode.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Pages.Appointment
{
    public partial class AppointmentDetailPageEvent : ContentPage
    {
        #region Methods

        /// <summary>
        /// Returns an outer grid holding a two-row grid: row 0 is a header (title, count, optional
        /// confirmation button) and row 1 is the student list. It also assigns the studentsCount
        /// and studentListView fields, so this must run before any code that sets the count text or
        /// the list items.
        /// </summary>
        Grid GetStudents()
        {
            var layout = new Grid
            {
                Margin = new Thickness(0.0, 5.0, 0.0, 0.0),
                Padding = new Thickness(20.0, 10.0, 10.0, 20.0)
            };

            // SetAppThemeColor picks the light or dark hex colour from the app style, so the
            // background follows the system theme without further code.
            layout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var studentsLayout = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                RowDefinitions = {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                }
            };

            // Header columns: 0 holds the title, 1 the count label, and the star-sized column 2
            // takes the rest of the width for the confirmation button.
            var headerGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto},
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                BackgroundColor = Color.Transparent
            };



            var elmt_event_students_header = new Label
            {
                StyleId = "appointment_event_students_header",
                AutomationId = "appointment_event_students_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.participants,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0.0, 5.0, 0.0, 0.0)
            };

            elmt_event_students_header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Stored in a field rather than a local; this method leaves it without text, so it
            // shows nothing until other code sets it.
            studentsCount = new Label
            {
                StyleId = "appointment_event_students_header_count",
                AutomationId = "appointment_event_students_header_count",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0.0, 5.0, 0.0, 0.0)
            };

            studentsCount.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The participation button is only offered when the server API version is at least
            // 2103 and the events-change option is on.
            if (Settings.CurrentApiVersion >= 2103 && DataUiManager.Instance.ChangeEventsOption)
            {
                // The button is built whenever the outer check passes, but it only appears once it
                // is added to the header below.
                var change_participations_button = new eSDefaultIconButton()
                {
                    ImageSourceLightMode = App.AppConfiguration.AppStyle.Icons.ParticipationConfirmations_Orange.Name,
                    ImageSourceDarkMode = App.AppConfiguration.AppStyle.Icons.ParticipationConfirmations_Orange.Name,
                    Command = new Command(() =>
                    {
                        ParticipantConfirmationClicked();
                    })
                };

                // Only events that have already started (From earlier than now) and are not
                // suspended get the button. For example, an event starting an hour from now, or a
                // suspended one that started yesterday, shows no button.
                if (_currentEvent.From < DateTime.Now && _currentEvent.EventState.Type != EventStateEnum.Suspended)
                {
                    headerGrid.Children.Add(change_participations_button, 2, 0);
                }
            }


            // Multiple selection, one column through the grid layout manager, and height auto-fit
            // per item; the group header template is the same one the popup lists use.
            studentListView = new SfListView
            {
                StyleId = "appointment_event_students_list",
                AutomationId = "appointment_event_students_list",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = StudentItemTemplate(),
                LayoutManager = new GridLayout() { SpanCount = 1 },
                Margin = new Thickness(0.0, 0.0, 0.0, 1.0),
                BackgroundColor = Color.Transparent,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                GroupHeaderTemplate = GroupHeaderTemplate(),
                AllowGroupExpandCollapse = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };


            // Sorting uses the StudentName property of each item, so items placed in this list
            // need that property or the sort has nothing to go on.
            studentListView.DataSource.SortDescriptors.Add(new SortDescriptor
            {
                PropertyName = "StudentName",
                Direction = ListSortDirection.Ascending
            });

            // Grid.Children.Add takes the column first and the row second, so the title goes in
            // column 0 and the count in column 1 of row 0.
            headerGrid.Children.Add(elmt_event_students_header, 0, 0);
            headerGrid.Children.Add(studentsCount, 1, 0);

            // Header in row 0 and list in row 1; both rows are Auto-sized, so the list gets the
            // height its auto-fitted items ask for.
            studentsLayout.Children.Add(headerGrid, 0, 0);
            studentsLayout.Children.Add(studentListView, 0, 1);

            layout.Children.Add(studentsLayout, 0, 0);

            return layout;
        }
        /// <summary>
        /// Returns a grid with a share button in row 0 and the QR code in row 1. It assigns the
        /// qrCode, qrCodePopup and popupLayoutQRCode fields; the barcode text is not set here.
        /// </summary>
        Grid GetQRCode()
        {
            var qrCodeLayout = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20.0, 5.0, 0.0, 20.0),
                Margin = new Thickness(0.0, 5.0, 0.0, 0.0),
                RowDefinitions = {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                }
            };
            qrCodeLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));



            // One settings object is shared by both barcode views, so a change to it affects the
            // inline and the popup code alike. High error correction and binary input mode apply
            // to both.
            var qrCodeSetting = new QRBarcodeSettings()
            {
                XDimension = 6,
                ErrorCorrectionLevel = QRErrorCorrectionLevel.High,
                InputMode = QRInputMode.BinaryMode
            };

            // On iOS the module width drops from 6 to 5, so the same code is drawn smaller there.
            if (Device.RuntimePlatform == Device.iOS)
            {
                qrCodeSetting.XDimension = 5;

            }

            // The inline code, shown inside the page layout with a right margin of 20.
            qrCode = new SfBarcode
            {
                Margin = new Thickness(0.0, 0.0, 20.0, 0.0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,

                ShowText = false,
                Symbology = BarcodeSymbolType.QRCode,
                SymbologySettings = qrCodeSetting
            };

            // A second barcode instance with the same settings, used only as the popup's content.
            qrCodePopup = new SfBarcode
            {
                Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,

                ShowText = false,
                Symbology = BarcodeSymbolType.QRCode,
                SymbologySettings = qrCodeSetting
            };

            // The template returns the same qrCodePopup instance every time it is used instead of
            // building a new view, so the popup always shows that one object.
            var popupContentTemplateQRCode = new DataTemplate(() =>
            {
                return (qrCodePopup);
            });

            var sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();

            #region Init qrCodePopup


            // The popup has no header, footer or close button, and StaysOpen false lets a tap
            // outside close it. Its width is the main page width minus 20, so a 400-wide page
            // gives a 380-wide popup, and the height request is fixed at 350.
            popupLayoutQRCode = new SfPopupLayout
            {
                StyleId = "popupLayout",
                AutomationId = "popupLayout",
                PopupView =
                {
                    ShowFooter = false,
                    ShowHeader = false,
                    ShowCloseButton = false,
                    IsFullScreen = false,
                    PopupStyle = { OverlayOpacity = 0.7, },
                    AnimationMode = AnimationMode.SlideOnBottom,
                    ContentTemplate = popupContentTemplateQRCode,
                    HeaderHeight = 45,
                    HeightRequest = 350,
                    WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width - 20,
                },
                Padding = new Thickness(0, 0, 0, 0),
                IsOpen = false,
                StaysOpen = false
            };


            // When the popup closes for any reason, the brightness and keep-screen-on values held
            // in initialBrightness and initialKeepScreenOnSetting are restored.
            popupLayoutQRCode.Closed += (sender, args) =>
            {
                DependencyService.Get<IBrightnessService>().SetBrightness(initialBrightness);
                DeviceDisplay.KeepScreenOn = initialKeepScreenOnSetting;
            };

            // On tablets the width is fixed at 350 instead of following the page width, keeping
            // the popup square with its 350 height.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutQRCode.PopupView.WidthRequest = 350;
            }



            // The overlay colour behind the popup follows the app theme, like the other
            // backgrounds, drawn at the 0.7 opacity set above.
            popupLayoutQRCode.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutQRCode.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));





            // A transparent grid placed in the same cell as the inline code and added after it, so
            // it sits on top and receives the taps meant for the code.
            var qrCodePopupGrid = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            var qrCodeTapGestureRecognizer = new TapGestureRecognizer();
            // Opening the popup turns brightness fully up (1f) and keeps the screen on; the Closed
            // handler above undoes both.
            qrCodeTapGestureRecognizer.Tapped += (sender, args) =>
            {
                popupLayoutQRCode.Show(false);
                DependencyService.Get<IBrightnessService>().SetBrightness(1f);
                DeviceDisplay.KeepScreenOn = true;
            };
            qrCodePopupGrid.GestureRecognizers.Add(qrCodeTapGestureRecognizer);

            // Share button shown right-aligned above the code; it calls ShareQRCode.
            var share_as_pdf_button = new eSDefaultIconButton()
            {
                HasBorder = false,
                TransparentBackground = true,
                ImageSourceDarkMode = App.AppConfiguration.AppStyle.Icons.Share_Black.Name,
                ImageSourceLightMode = App.AppConfiguration.AppStyle.Icons.Share_Black.Name,
                HorizontalOptions = LayoutOptions.End,
                Command = new Command(() =>
                {
                    ShareQRCode();
                })
            };

            #endregion

            // The share button takes row 0; the QR code and its tap overlay share row 1, and their
            // add order decides which one is on top.
            qrCodeLayout.Children.Add(share_as_pdf_button, 0, 0);
            qrCodeLayout.Children.Add(qrCode, 0, 1);
            qrCodeLayout.Children.Add(qrCodePopupGrid, 0, 1);

            return qrCodeLayout;
        }
        /// <summary>
        /// Writes qrCodeByteArray to storage under qrCodeName only when no file with that name
        /// exists yet, then opens the system share sheet for that file with the event description
        /// as title. If the file already exists, the existing file is shared as it is and the bytes
        /// are not written again.
        /// </summary>
        async void ShareQRCode()
        {
            // Being async void, any exception not caught here would not reach a caller, so storage
            // and share failures are caught and sent to AppCenter crash reporting.
            try
            {
                if (!DependencyService.Get<IFileStorage>().CheckIfFileExists(qrCodeName))
                {
                    await DependencyService.Get<IFileStorage>().SaveFile(qrCodeByteArray, qrCodeName);
                }


                // The full path is asked for after the save, so it points at the file whether it
                // was just written or already there.
                var filePath = DependencyService.Get<IFileStorage>().GetFullPath(qrCodeName);
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = _currentEvent.DescriptionString,
                    File = new ShareFile(filePath)
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Confirmed events open the students page with the event and its duration, Confirmable
        /// events open a confirmation popup, and every other state does nothing. The page push is
        /// not awaited.
        /// </summary>
        void ParticipantConfirmationClicked()
        {
            switch (_currentEvent.EventState.Type)
            {
                case (EventStateEnum.Confirmed):
                    Navigation.PushAsync(new StudentsContentPage(this, _currentEvent.DurationInMinutes, _currentEvent));
                    break;
                case (EventStateEnum.Confirmable):
                    // The last argument is false; the title, message and state text all come from
                    // localized resources, with the message built from the confirmed state name.
                    OpenConfirmPopupParticipations(AppResources.edit_participations, AppResources.change_state_2, string.Format(AppResources.change_state, AppResources.confirmed), false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns a template that builds a new lecturer list view each time it is turned into a
        /// view, bound to lecturerData and sorted by LecturerName.
        /// </summary>
        DataTemplate GetLecturersTemplate()
        {
            return new DataTemplate(() =>
           {
               var listView_lecturer = new SfListView
               {
                   StyleId = "appointment_event_lecturer_popup_list",
                   AutomationId = "appointment_event_lecturer_popup_list",
                   AutoFitMode = AutoFitMode.Height,
                   ItemTemplate = LecturerItemTemplate(),
                   LayoutManager = new GridLayout() { SpanCount = 1 },
                   Margin = new Thickness(0.0, 0.0, 0.0, 1.0),
                   BackgroundColor = Color.Transparent,
                   SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                   GroupHeaderTemplate = GroupHeaderTemplate(),
                   AllowGroupExpandCollapse = false,
                   VerticalOptions = LayoutOptions.FillAndExpand,
                   HorizontalOptions = LayoutOptions.FillAndExpand
               };

               // If setting the items or the sort throws, the error is reported and the list is
               // still returned, possibly empty or unsorted.
               try
               {
                   listView_lecturer.ItemsSource = lecturerData;
                   listView_lecturer.DataSource.SortDescriptors.Add(new SortDescriptor
                   {
                       PropertyName = "LecturerName",
                       Direction = ListSortDirection.Ascending
                   });

               }
               catch (Exception ex)
               {
                   Crashes.TrackError(ex);
               }

               // The list is wrapped in a themed grid so the popup background follows light or
               // dark mode.
               var lecturerLayout = new Grid();

               lecturerLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


               lecturerLayout.Children.Add(listView_lecturer);

               return lecturerLayout;
           });
        }

        /// <summary>
        /// Same pattern as the lecturer template, for resourceData, but the items are also grouped
        /// by their Kind value.
        /// </summary>
        DataTemplate GetResourcesTemplate()
        {
            return new DataTemplate(() =>
            {
                var listView_resource = new SfListView
                {
                    StyleId = "appointment_event_resources_popup_list",
                    AutomationId = "appointment_event_resources_popup_list",
                    AutoFitMode = AutoFitMode.Height,
                    ItemTemplate = ResourceItemTemplate(),
                    LayoutManager = new GridLayout() { SpanCount = 1 },
                    Margin = new Thickness(0.0, 0.0, 0.0, 1.0),
                    BackgroundColor = Color.Transparent,
                    SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                    GroupHeaderTemplate = GroupHeaderTemplate(),
                    AllowGroupExpandCollapse = false,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                try
                {
                    listView_resource.ItemsSource = resourceData;
                    // Items are sorted by Kind as well, so within the list items of the same kind
                    // stay together in ascending order.
                    listView_resource.DataSource.SortDescriptors.Add(new SortDescriptor
                    {
                        PropertyName = "Kind",
                        Direction = ListSortDirection.Ascending
                    });
                    // The key selector reads Kind from each item as a Resource;
                    // CustomResourceComparer decides the order of the groups, and each group key
                    // becomes the header text through GroupHeaderTemplate.
                    listView_resource.DataSource.GroupDescriptors.Add(new GroupDescriptor()
                    {
                        PropertyName = "Kind",
                        KeySelector = (object obj) =>
                        {
                            return (obj as Resource).Kind;
                        },
                        Comparer = new CustomResourceComparer()
                    });
                }
                catch (Exception ex)
                {
                    // A failure while binding, sorting or grouping is reported, and the list is
                    // returned without those settings.
                    Crashes.TrackError(ex);
                }

                var resourceLayout = new Grid();

                resourceLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


                resourceLayout.Children.Add(listView_resource);

                return resourceLayout;
            });
        }

        /// <summary>
        /// Same pattern again for contentData, sorted and grouped by the Group property of each
        /// Content item.
        /// </summary>
        DataTemplate GetContentTemplate()
        {
            return new DataTemplate(() =>
            {
                var listView_content = new SfListView
                {
                    StyleId = "appointment_event_content_popup_list",
                    AutomationId = "appointment_event_content_popup_list",
                    AutoFitMode = AutoFitMode.Height,
                    ItemTemplate = ContentItemTemplate(),
                    LayoutManager = new GridLayout() { SpanCount = 1 },
                    Margin = new Thickness(0.0, 0.0, 0.0, 1.0),
                    BackgroundColor = Color.Transparent,
                    SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                    GroupHeaderTemplate = GroupHeaderTemplate(),
                    AllowGroupExpandCollapse = false,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                try
                {
                    listView_content.ItemsSource = contentData;
                    listView_content.DataSource.SortDescriptors.Add(new SortDescriptor
                    {
                        PropertyName = "Group",
                        Direction = ListSortDirection.Ascending
                    });
                    // Group keys come from Content.Group, and CustomContentComparer orders the
                    // groups; a list with two items in group A and one in group B shows two
                    // headers, A and B.
                    listView_content.DataSource.GroupDescriptors.Add(new GroupDescriptor()
                    {
                        PropertyName = "Group",
                        KeySelector = (object obj) =>
                        {
                            return (obj as Content).Group;
                        },
                        Comparer = new CustomContentComparer()
                    });
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                var contentLayout = new Grid();

                contentLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                contentLayout.Children.Add(listView_content);

                return contentLayout;
            });
        }

        /// <summary>
        /// Shared by the student list and all three popup lists, so a change here alters every
        /// group heading on this page.
        /// </summary>
        DataTemplate GroupHeaderTemplate()
        {
            // Custom template is used to GroupHeader content customization
            return new DataTemplate(() =>
            {
                var layout = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var header = new Label
                {
                    StyleId = "appointment_popup_groupheader",
                    AutomationId = "appointment_event_popup_groupheader",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(15, 10, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // Binds to Key, the group key the list view gives each group, so the heading shows
                // the value returned by that list's key selector, such as a resource kind.
                header.SetBinding(Label.TextProperty, new Binding("Key", BindingMode.Default, null, null, null, null));

                layout.Children.Add(header);

                return layout;
            });
        }
        #endregion
    }
}
