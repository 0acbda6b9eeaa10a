/*
 * Builds the row templates for the lecturer, student, resource and content lists and the HTML note
 * view of an event detail page, then loads the event's data into that page. LoadEvent fetches the
 * event into newEvent. LoadData starts four loads on the DataUiManager singleton in parallel,
 * waits for all of them, and reads the results back from the same singleton to fill the labels,
 * the student list, the QR code fields and the toolbar. LoadImage is started from LoadData without
 * being awaited and later sets the lecturer avatar to a photo or to initials. LoadData reads
 * _currentEvent, so that field must be set before it runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppTrainer.Configuration;
using AppTrainer.DataController;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using QRCoder;
using Syncfusion.ListView.XForms;
using Syncfusion.SfBarcode.XForms;
using Syncfusion.XForms.AvatarView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LoadingView = Syncfusion.XForms.BusyIndicator.BusyIndicatorView;

namespace AppTrainer.Pages.Appointment
{
    public partial class AppointmentDetailPageEvent : ContentPage
    {
        /// <summary>
        /// used from event - list item lecturer
        /// </summary>
        /// <returns></returns>
        private DataTemplate LecturerItemTemplate()
        {
            // The factory runs once for each row the list creates, so every row gets its own grid
            // and label. Rows bind by the property name "LecturerName", so item objects without
            // that property show an empty label.
            return new DataTemplate(() =>
            {
                Grid itemGrid = new Grid
                {
                    Margin = new Thickness(15, 5, 10, 5),
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    BackgroundColor = Color.Transparent
                };

                //first Row --> text
                Label name = new Label
                {
                    StyleId = "appointment_event_lecturer_popup_item",
                    AutomationId = "appointment_event_lecturer_popup_item",
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // SetAppThemeColor stores both the light and the dark hex colour from the app
                // configuration and switches between them when the OS theme changes, without
                // rebuilding the row.
                name.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                name.SetBinding(Label.TextProperty, "LecturerName");

                itemGrid.Children.Add(name, 0, 0);

                return itemGrid;
            });
        }

        /// <summary>
        /// used from event - list item student
        /// </summary>
        /// <returns></returns>
        private DataTemplate StudentItemTemplate()
        {
            // Row layout: the first row holds the avatar and name, and the second row, 1 unit
            // high, holds the separator line.
            return new DataTemplate(() =>
            {
                Grid itemGrid = new Grid
                {
                    Margin = new Thickness(0, 5, 5, 5),
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = 1 }
                    },
                    BackgroundColor = Color.Transparent
                };

                //first Row --> text
                Grid innerGrid1 = new Grid
                {
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = 55 },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    BackgroundColor = Color.Transparent
                };

                // The 55-wide first column fits this 50-wide avatar plus its 5 left margin.
                // CornerRadius 25 is half of the 50 size, so the avatar is drawn as a circle.
                SfAvatarView image = new SfAvatarView
                {
                    StyleId = "appointment_event_students_image",
                    AutomationId = "appointment_event_students_image",
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = null,
                    BackgroundColor = Color.Transparent,
                    BorderWidth = 3,
                    CornerRadius = 25
                };
                image.SetAppThemeColor(SfAvatarView.InitialsColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // Every avatar property comes from the row item. AvatarContentType decides whether
                // Initials or StudentImage is shown, and LoadData fills StudentImage only for
                // students with usable picture bytes.
                image.SetBinding(SfAvatarView.BorderColorProperty, "StatusColor");
                image.SetBinding(SfAvatarView.InitialsTypeProperty, "InitialsType");
                image.SetBinding(SfAvatarView.AvatarNameProperty, "Initials");
                image.SetBinding(SfAvatarView.ImageSourceProperty, "StudentImage");
                image.SetBinding(SfAvatarView.ContentTypeProperty, "AvatarContentType");

                Label name = new Label
                {
                    StyleId = "appointment_event_student_name",
                    AutomationId = "appointment_event_student_name",
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(10, 0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                name.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                name.SetBinding(Label.TextProperty, "StudentName");

                innerGrid1.Children.Add(image, 0, 0);
                // The name sits in the auto-width second column, right of the fixed avatar column.
                innerGrid1.Children.Add(name, 1, 0);
                itemGrid.Children.Add(innerGrid1, 0, 0);

                BoxView line = new BoxView
                {
                    WidthRequest = 400,
                    HeightRequest = 1,
                    Margin = new Thickness(5, 0, 5, 0),
                    
                };
                line.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Light), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Light));

                // The separator goes into the 1-high second row, under each student entry.
                itemGrid.Children.Add(line, 0, 1);

                return itemGrid;
            });
        }

        /// <summary>
        /// used from event - list item resource
        /// </summary>
        /// <returns></returns>
        private DataTemplate ResourceItemTemplate()
        {
            // Same layout as the lecturer row, but with a 20 left margin and bound to
            // ResourceName.
            return new DataTemplate(() =>
            {
                Grid itemGrid = new Grid
                {
                    Margin = new Thickness(20, 5, 10, 5),
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    BackgroundColor = Color.Transparent
                };

                //first Row --> text
                Label name = new Label
                {
                    StyleId = "appointment_event_resource_popup_item",
                    AutomationId = "appointment_event_resource_popup_item",
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                name.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                name.SetBinding(Label.TextProperty, "ResourceName");

                itemGrid.Children.Add(name, 0, 0);

                return itemGrid;
            });
        }

        /// <summary>
        /// used from event - list item content
        /// </summary>
        /// <returns></returns>
        private DataTemplate ContentItemTemplate()
        {
            // Two auto-height rows stack Content1 over Content2, and each label is cut to one line
            // with a trailing ellipsis.
            return new DataTemplate(() =>
            {
                Grid itemGrid = new Grid
                {
                    Margin = new Thickness(20, 5, 10, 5),
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    BackgroundColor = Color.Transparent
                };

                //first Row --> text
                Label content = new Label
                {
                    StyleId = "appointment_event_resource_popup_item_content1",
                    AutomationId = "appointment_event_resource_popup_item_content1",
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                content.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                content.SetBinding(Label.TextProperty, "Content1");

                Label content2 = new Label
                {
                    StyleId = "appointment_event_resource_popup_item_content2",
                    AutomationId = "appointment_event_resource_popup_item_content2",
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                content2.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                content2.SetBinding(Label.TextProperty, "Content2");

                itemGrid.Children.Add(content, 0, 0);
                itemGrid.Children.Add(content2, 0, 1);

                return itemGrid;
            });
        }


        /// <summary>
        /// used from event - list item notes and hints
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private DataTemplate GetWebViewTemplate(string content)
        {
            // The note text is captured by the closure, so every view this template creates shows
            // the same content.
            return new DataTemplate(() =>
            {
                // LoadFromXaml applies this XAML to a new WebView, setting its ids, transparent
                // background and 400 minimum height. The empty Source is replaced by the HTML
                // source further down.
                string uriString = $"<WebView StyleId=\"appointment_event_hint_popup_content\" AutomationId=\"appointment_event_hint_popup_content\" BackgroundColor=\"Transparent\"" +
                    $" MinimumHeightRequest=\"400\" Source=\"\" />";

                var browser = new WebView().LoadFromXaml(uriString);
                browser.VerticalOptions = LayoutOptions.FillAndExpand;
                browser.HorizontalOptions = LayoutOptions.FillAndExpand;

                // Links starting with "https" are handed to the system launcher, and in-page
                // navigation is cancelled. Any other URL, such as the initial load of the HTML
                // source, is allowed to proceed inside the view.
                browser.Navigating += (s, e) =>
                {
                    if (e.Url.StartsWith("https"))
                    {
                        try
                        {
                            Xamarin.Essentials.Launcher.OpenAsync(new Uri(e.Url));
                        }
                        catch (Exception ex)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        }
                        // Cancel is set even when the launch fails, so an https link never
                        // replaces the note inside the web view.
                        e.Cancel = true;
                    }
                };

                // The HTML frame is chosen from the embedded resources by the OS theme at the
                // moment the view is built. A theme change afterwards does not reload it.
                Assembly assembly = typeof(App).GetTypeInfo().Assembly;
                // timetable events - notice
                Stream stream = App.OSAppTheme == OSAppTheme.Dark ? assembly.GetManifestResourceStream("AppTrainer.Html.Note_dark.html") :
                 assembly.GetManifestResourceStream("AppTrainer.Html.Note_light.html");

                string content1 = string.Empty; ;
                using (var reader = new StreamReader(stream))
                {
                    content1 = reader.ReadToEnd();
                }
                // The resource file is used as a composite format string, and its {0} placeholder
                // receives the note converted to HTML. Any literal braces in that file must be
                // doubled, or string.Format throws a FormatException.
                content1 = string.Format(content1, Helpers.StringHelper.ConvertTextToHtml(content));

                // The BaseUrl comes from the platform's IBaseUrl service, so relative references
                // inside the HTML resolve against that location.
                var htmlSource = new HtmlWebViewSource
                {
                    BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                    Html = content1
                };

                browser.Source = htmlSource;

                // The wrapper adds padding around the web view and gives it the themed primary
                // background.
                StackLayout htmlStack = new StackLayout();
                htmlStack.Padding = new Thickness(15, 10, 20, 10);
                htmlStack.Children.Add(browser);
                htmlStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                return htmlStack;
            });
        }

        /// <summary>
        /// Load event
        /// </summary>
        /// <param name="esid"></param>
        /// <returns></returns>
        private async Task<bool> LoadEvent(Guid esid)
        {
            // newEvent is stored as a side effect. The method returns true only when the loaded
            // event is not null.
            newEvent = await DataUiManager.Instance.LoadEventAsync(esid);
            if(newEvent != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// data
        /// </summary>
        /// <param name="esid"></param>
        /// <returns></returns>
        private async Task LoadData(Guid esid, bool bForceUpdate)
        {
            // The busy indicator stays on while the loads below run and is turned off once the
            // list is filled.
            studentListView.IsBusy = true;

            // All four loads start here and run at the same time. Each gets the event id as a
            // string and the force-update flag.
            Task<bool> studentTask = DataUiManager.Instance.LoadStudentsAsync(esid.ToString(), bForceUpdate);
            Task<bool> contentTask = DataUiManager.Instance.LoadContents(esid.ToString(), bForceUpdate);
            Task<bool> resourceTask = DataUiManager.Instance.LoadResources(esid.ToString(), bForceUpdate);
            Task<bool> lecturerTask = DataUiManager.Instance.LoadLecturers(esid.ToString(), bForceUpdate);

            // WhenAll waits for every load to finish. The bool results are not read, so the page
            // is filled from whatever DataUiManager holds afterwards.
            await Task.WhenAll(studentTask, contentTask, resourceTask, lecturerTask);
            // LoadImage returns at its first await, so the lecturer avatar is filled later,
            // independent of the steps below.
            LoadImage(_currentEvent.LecturerId);

            if(DataUiManager.Instance.Students() != null)
            {
                foreach(Student student in DataUiManager.Instance.Students())
                {
                    // A picture array of length 0 or 1 counts as no picture. For example, a
                    // one-byte array leaves StudentImage unset, and the avatar falls back to what
                    // the row's other bindings give.
                    if (student.StudentProfileImage != null && student.StudentProfileImage.Length != 1 && student.StudentProfileImage.Length != 0)
                    {
                        // The factory creates a new MemoryStream each time the image asks for
                        // data, so the same bytes can be decoded again.
                        student.StudentImage = ImageSource.FromStream((() => new MemoryStream(student.StudentProfileImage)));
                    }
                }
            }

            contentData = DataUiManager.Instance.Contents;
            lecturerData = DataUiManager.Instance.Lecturers();
            resourceData = DataUiManager.Instance.Resources();

            var studentCount = DataUiManager.Instance.StudentsCount();
            // The student section height is 80 plus 75 per student. For example, 3 students give
            // 80 + 3*75 = 305.
            studentsRow.Height = 80 + ((studentCount)*75);

            labelAppointmentType.Text = appointmentType;
            labelSubject.Text = _currentEvent.DescriptionString;
            labelSubsubject.Text = _currentEvent.SubsubjectString;
            lecturerName.Text = _currentEvent.LecturerDisplayname;
            date.Text = _currentEvent.From.ToString("dddd, dd. MMMM yyyy");
            // The localized pattern takes two arguments: the start time and the end time, both
            // formatted by DateFormater.GetTime.
            timespan.Text = string.Format(@AppResources.date_time_from_until_2, DateFormater.GetTime(_currentEvent.From), DateFormater.GetTime(_currentEvent.To));
            room.Text = _currentEvent.RoomDescription;

            // The state text is written only when the API version is at least 2103 and changing
            // events is enabled. Otherwise the label keeps its earlier text.
            if (Helpers.Settings.CurrentApiVersion >= 2103 && DataUiManager.Instance.ChangeEventsOption)
            {
                state.Text = _currentEvent.EventState.Description;
            }
            // The hint label is overwritten only when a lecturer note exists.
            if (!string.IsNullOrEmpty(_currentEvent.NoteLecturer))
            {
                hint.Text = _currentEvent.NoteLecturer;
            }

            // An empty value or a single space counts as missing. If both are missing, "-" is
            // shown. If only Content1 is missing, Content2 moves up, e.g. Content1 " " with
            // Content2 "Algebra" shows "Algebra" in content1 and clears content2.
            if ((string.IsNullOrEmpty(_currentEvent.Content1) || _currentEvent.Content1 == " ") && (string.IsNullOrEmpty(_currentEvent.Content2) || _currentEvent.Content2 == " "))
            {
                content1.Text = "-";
            } else if (string.IsNullOrEmpty(_currentEvent.Content1) || _currentEvent.Content1 == " ")
            {
                content1.Text = _currentEvent.Content2;
                content2.Text = string.Empty;
            } else
            {
                content1.Text = _currentEvent.Content1;
                content2.Text = _currentEvent.Content2;
            }

      

            // ItemsSource is assigned after the student images are prepared, so the rows bind to
            // the filled StudentImage values.
            studentListView.ItemsSource = DataUiManager.Instance.Students();

            studentsCount.Text = $"({studentCount})";
            studentListView.IsBusy = false;
         

            if (DataUiManager.Instance.ShowEventCodeOption)
            {
                // A code is built only for events in the Regular or Scheduled state.
                if (_currentEvent.EventState.Type == EventStateEnum.Regular || _currentEvent.EventState.Type == EventStateEnum.Scheduled)
                {
                    var qrCodeEvent = new QRCodeEvent();
                    qrCodeEvent.eventId = _currentEvent.Key;
                    qrCodeEvent.eventName = _currentEvent.DescriptionString;

                    // The event key and name are serialized as JSON. The same text goes to both
                    // barcode controls and is encoded by QRCoder into PNG bytes kept in
                    // qrCodeByteArray.
                    var qrCodeString = JsonConvert.SerializeObject(qrCodeEvent);
                    qrCode.Text = qrCodeString;
                    qrCodePopup.Text = qrCodeString;
                    QRCodeGenerator qrGenerator = new QRCodeGenerator();
                    // ECC level Q lets a reader recover about a quarter of damaged codewords.
                    // GetGraphic(20) draws each module as 20 pixels.
                    QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrCodeString, QRCodeGenerator.ECCLevel.Q);
                    PngByteQRCode qrCodeImage = new PngByteQRCode(qrCodeData);
                    qrCodeByteArray = qrCodeImage.GetGraphic(20);
                    qrCodeName = $"QRCode_{_currentEvent.Key}.jpg";
                }
            }

            // The scan toolbar item needs all three of these: change events enabled, a Regular or
            // Scheduled state, and API version 2118 or higher. The toolbar is changed through
            // BeginInvokeOnMainThread so the update runs on the UI thread, and clearing first
            // leaves exactly one qrCodeScan entry when LoadData runs again.
            if (DataUiManager.Instance.ChangeEventsOption
                && (_currentEvent.EventState.Type == EventStateEnum.Regular || _currentEvent.EventState.Type == EventStateEnum.Scheduled)
                && Helpers.Settings.CurrentApiVersion >= 2118)
            {
                //Show QR code icon if allowed
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Removes it when coming back from a lecture confirm.
                    ToolbarItems.Clear();
                    // Adds a new one with new values.
                    ToolbarItems.Add(qrCodeScan);
                });
            } else
            {
                // This branch removes every toolbar item, so the scan item disappears when the
                // conditions no longer hold.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Removes it when coming back from a lecture confirm.
                    ToolbarItems.Clear();
                });
            }
        }


        /// <summary>
        /// LoadImage is async void and called without await, so its result is never awaited.
        /// Failures are handled only by the catch block below.
        /// </summary>
        private async void LoadImage(Guid? id)
        {
     
            try
            {
                var imageSource = await DataUiManager.Instance.LoadContactProfileImage(id);
                // This uses the same rule as for students: a length of 0 or 1 means no photo.
                if (imageSource != null && imageSource.Length != 1 && imageSource.Length != 0)
                {
                    // A photo is shown without a border. The initials branch uses a border width
                    // of 1.
                    lecturerImage.BorderWidth = 0;
                    lecturerImage.ContentType = ContentType.Custom;
                    lecturerImage.ImageSource = ImageSource.FromStream((() => new MemoryStream(imageSource)));
                } else
                {
                    lecturerImage.BorderWidth = 1;
                    lecturerImage.ContentType = ContentType.Initials;
                    string initials = string.Empty;
                    // Both names give two letters, e.g. prename "Ab" and surname "Cd" give "AC".
                    // Only one name gives its first letter. With neither name, initials stays
                    // empty.
                    if (!string.IsNullOrEmpty(_currentEvent.LecturerPrename) && !string.IsNullOrEmpty(_currentEvent.LecturerSurname))
                    {
                        lecturerImage.InitialsType = InitialsType.DoubleCharacter;
                        initials = _currentEvent.LecturerPrename.Substring(0, 1) + _currentEvent.LecturerSurname.Substring(0, 1);
                    } else if (!string.IsNullOrEmpty(_currentEvent.LecturerPrename))
                    {
                        lecturerImage.InitialsType = InitialsType.SingleCharacter;
                        initials = _currentEvent.LecturerPrename.Substring(0, 1);
                    } else if (!string.IsNullOrEmpty(_currentEvent.LecturerSurname))
                    {
                        lecturerImage.InitialsType = InitialsType.SingleCharacter;
                        initials = _currentEvent.LecturerSurname.Substring(0, 1);
                    }
                    lecturerImage.SetAppThemeColor(SfAvatarView.InitialsColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
                    lecturerImage.AvatarName = initials;
                }

            }
            catch (Exception)
            {
                // Any exception from loading or setting the avatar leaves it in Custom mode, and
                // no image source is set here.
                lecturerImage.ContentType = ContentType.Custom;
            }
        }
    }
}
