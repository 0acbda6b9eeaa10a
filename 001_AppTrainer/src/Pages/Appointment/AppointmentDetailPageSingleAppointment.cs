/*
 * Shows the details of one single appointment: a colored header with type, subject and subsubject,
 * a date and time card with an optional room, an institution card that opens a map when an
 * institution is set, and, when the appointment has no participant id, a sorted participant list
 * with a count. The constructor takes the appointment's data and calls Setup, which styles the
 * page and awaits SetContent. SetContent shows a spinner, builds the view tree through
 * PullableContent and the Get* builders, which store their labels in fields, and lets LoadData
 * write text into those fields. Only then does it make the pull-to-refresh control the page
 * content. Pulling to refresh reloads the appointment by its key into newSingleAppointment, swaps
 * it into _currentSingleAppointment and rebuilds everything through SetContent; if nothing comes
 * back, it tells the user and leaves the page.
 */
using System;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using AppTrainer.VOs;
using Syncfusion.XForms.AvatarView;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Syncfusion.SfPullToRefresh.XForms;
using PullToRefreshState = Syncfusion.SfPullToRefresh.XForms.PullToRefreshState;
using TransitionType = Syncfusion.SfPullToRefresh.XForms.TransitionType;
using Microsoft.AppCenter.Crashes;
using AppTrainer.DataController;
using Plugin.Settings;
using AppTrainer.Localization;
using AppTrainer.Interfaces;

namespace AppTrainer.Pages.Appointment
{
    public class AppointmentDetailPageSingleAppointment : ContentPage
    {
        /// <summary>
        /// The appointment that every builder and LoadData reads. The constructor sets it, and it
        /// is replaced only after a refresh has loaded a non-null appointment.
        /// </summary>
        private VOs.SingleAppointment _currentSingleAppointment;
        /// <summary>
        /// Holds the result of LoadAppointment until the refresh handler copies it into
        /// _currentSingleAppointment and resets it to null. A null here after a load means the
        /// appointment was not found.
        /// </summary>
        private VOs.SingleAppointment newSingleAppointment;
        /// <summary>
        /// SetContent creates a new instance on every call, so after a refresh this field points at
        /// the newly built control, not at the one the user pulled.
        /// </summary>
        private SfPullToRefresh pullToRefresh;
        /// <summary>
        /// The label fields below are assigned by the Get* builders and filled in later by
        /// LoadData. PullableContent must therefore run before LoadData, or LoadData would write to
        /// null or stale labels.
        /// </summary>
        private Label labelAppointmentType;
        private Label labelSubject;
        private Label labelSubsubject;
        private Label date;
        private Label timespan;
        private Label room;
        private Label institution;
        private Label studentsCount;
        /// <summary>
        /// Created only inside GetStudents, which runs only when ParticipantId is empty. LoadData
        /// touches it only under the same condition.
        /// </summary>
        private SfListView studentListView;
        /// <summary>
        /// Category text captured once in the constructor and reused on every rebuild, so a refresh
        /// does not change it.
        /// </summary>
        private readonly string appointmentType;
        /// <summary>
        /// Key of the shown appointment. It is fixed at construction and passed to LoadAppointment
        /// on each refresh.
        /// </summary>
        private Guid appointmentId;
        /// <summary>
        /// Row that holds the students card inside the scrollable grid. LoadData sets its height
        /// from the student count.
        /// </summary>
        private RowDefinition studentsRow;
        /// <summary>
        /// These initial grids are replaced in SetContent. PullableContent returns mainGrid, so
        /// after each build pullableContent and mainGrid refer to the same grid.
        /// </summary>
        private Grid mainGrid = new Grid();
        private Grid pullableContent = new Grid();
        

        /// <summary>
        /// Callers must pass an appointment whose Type is SingleAppointment and whose Data is
        /// exactly a VOs.SingleAppointment, because the key is read from the field set by that
        /// check.
        /// </summary>
        public AppointmentDetailPageSingleAppointment(VOs.AppointmentBase appointment)
        {
            StyleId = "appointment_singleAppointment_page";
            AutomationId = "appointment_singleAppointment_page";
            appointmentType = appointment.CategoryString;
            // The check uses GetType() equality, so an instance of a type derived from
            // SingleAppointment does not pass it.
            if (appointment.Type == VOs.AppointmentType.SingleAppointment && appointment.Data.GetType() == typeof(VOs.SingleAppointment))
            {
                _currentSingleAppointment = (VOs.SingleAppointment)appointment.Data;
            }
            appointmentId = _currentSingleAppointment.Key;
            Setup();
            // The page reapplies its side padding on every size change, which includes rotations.
            SizeChanged += AppointmentDetailPageSingleAppointment_SizeChanged;
        }

        /// <summary>
        /// Only iOS is handled. In landscape, a 30-point left inset is applied only on frameless
        /// devices that are not tablets; portrait always resets the inset to 0; landscape on other
        /// devices leaves the padding as it is. The handler reads the pullableContent field when
        /// the event fires, so it acts on the grid that SetContent built most recently.
        /// </summary>
        private void AppointmentDetailPageSingleAppointment_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        pullableContent.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    pullableContent.Padding = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Setup is async void and is started from the constructor. This catch is therefore where
        /// any exception from building or loading the content ends up, and it reports the exception
        /// through App Center Crashes instead of rethrowing it.
        /// </summary>
        async void Setup()
        {
            try
            {
                // An empty title makes a page pushed on top of this one show the back arrow
                // without the title text.
                NavigationPage.SetBackButtonTitle(this, "");
                Title = AppResources.details;
                // The page background follows the system theme: the first color is used in light
                // mode and the second in dark mode.
                this.SetAppThemeColor(BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
                await SetContent();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// The steps run in this order: show the spinner, build the controls, load the data into
        /// them, then swap in the finished view. It is called both on first display and after each
        /// successful refresh.
        /// </summary>
        private async Task SetContent()
        {
            var loadMoreIndicator = new LoadMoreIndicator
            {
                IsRunning = true,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center
            };
            loadMoreIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // The spinner replaces the whole page content while data loads, so the user does not
            // see empty labels.
            Content = loadMoreIndicator;
            // On Android the indicator is drawn at half size. The cast is valid because Content
            // was just set to the indicator.
            if (Device.RuntimePlatform == Device.Android)
            {
                ((LoadMoreIndicator)Content).Scale = .5;
            }
            // This builds new labels and lists and overwrites the fields that LoadData fills in
            // next.
            pullableContent = PullableContent();
            // The control starts in the not-refreshing state and wraps the freshly built grid. The
            // 50 by 50 refresh content area holds the progress ring.
            pullToRefresh = new SfPullToRefresh
            {
                StyleId = "appointment_singleAppointment_pullToRefresh",
                AutomationId = "appointment_singleAppointment_pullToRefresh",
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
            // The handler is attached to each new instance, so every rebuilt control reacts to
            // pulls.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            // LoadData is awaited before Content is swapped, so the pull-to-refresh view appears
            // only with its texts and student list already set.
            await LoadData();
            Content = pullToRefresh;
        }

        /// <summary>
        /// This runs when the user pulls down. It reloads the appointment by key; if it is found,
        /// the handler swaps it in and rebuilds the page, otherwise it tells the user the
        /// appointment is not available and pops the page.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                pullToRefresh.IsRefreshing = true;
                // LoadAppointment stores the loaded appointment in newSingleAppointment and
                // returns true only when that value is non-null.
                var success = await LoadAppointment(appointmentId);
                if (success)
                {
                    // The new data must be in _currentSingleAppointment before SetContent, because
                    // every builder and LoadData read that field.
                    _currentSingleAppointment = newSingleAppointment;
                    newSingleAppointment = null;
                    // The whole view is rebuilt rather than patched, so sections that appear or
                    // disappear, such as room, chevron or students, match the new data.
                    await SetContent();
                    // At this point pullToRefresh already refers to the control that SetContent
                    // just created.
                    pullToRefresh.IsRefreshing = false;
                }
                else
                {
                    pullToRefresh.IsRefreshing = false;
                    await DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
                    // The page closes after the alert, because the appointment it shows can no
                    // longer be loaded.
                    await Navigation.PopAsync(true);
                }
            }
            catch (Exception exception)
            {
                // If an exception is thrown here, the spinner is stopped and the user is told.
                Crashes.TrackError(exception);
                pullToRefresh.IsRefreshing = false;
                await DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
            }
        }
        /// <summary>
        /// Builds a two-row layout: the header is fixed in row 0, and a scroll view in row 1 holds
        /// the details, the institution and, optionally, the students. The header therefore stays
        /// in place while the rest scrolls.
        /// </summary>
        private Grid PullableContent()
        {
            mainGrid = new Grid { BackgroundColor = Color.Transparent};
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var pullableContentGrid = new Grid { BackgroundColor = Color.Transparent};
            pullableContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pullableContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.Children.Add(GetHeader(), 0, 0);
            pullableContentGrid.Children.Add(GetDetails(), 0, 0);
            pullableContentGrid.Children.Add(GetInstitution(), 0, 1);
            //Prüfung, ob jemand eingeloggt ist, z.B. als Coach


            if (String.IsNullOrEmpty(_currentSingleAppointment.ParticipantId))
            {
                studentsRow = new RowDefinition();
                studentsRow.Height = GridLength.Auto;
                pullableContentGrid.RowDefinitions.Add(studentsRow);
                pullableContentGrid.Children.Add(GetStudents(), 0, 2);
            }

            var scrollView = new ScrollView { Content = pullableContentGrid };
            mainGrid.Children.Add(scrollView, 0, 1);

            return mainGrid;
        }

        /// <summary>
        /// Builds the colored top block: row 0 holds the category, row 1 the subject and row 2 the
        /// subsubject. The block's color comes from the configuration for single appointments.
        /// </summary>
        private Grid GetHeader()
        {
            var grid = new Grid() {Padding = new Thickness(20, 20, 10, 20)};
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.SingleAppointment.PrimaryColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.SingleAppointment.PrimaryColor));
            Grid innerGrid = new Grid { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand};
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            
            labelAppointmentType = new Label
            {
                StyleId = "appointment_singleAppointment_appointmentType",
                AutomationId = "appointment_singleAppointment_appointmentType",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(1, 0, 0, 0)
            };
            labelAppointmentType.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // The subject may wrap to two lines before it is truncated with an ellipsis. The other
            // header labels stay on one line.
            labelSubject = new Label
            {
                StyleId = "appointment_singleAppointment_subject",
                AutomationId = "appointment_singleAppointment_subject",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSubject.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // The 20-point top margin sets the subsubject apart from the subject above it.
            labelSubsubject = new Label
            {
                StyleId = "appointment_singleAppointment_subsubject",
                AutomationId = "appointment_singleAppointment_subsubject",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(1, 20, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSubsubject.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            innerGrid.Children.Add(labelAppointmentType, 0, 0);
            innerGrid.Children.Add(labelSubject, 0, 1);
            innerGrid.Children.Add(labelSubsubject, 0, 2);
            grid.Children.Add(innerGrid, 0, 0);

            return grid;
        }

        /// <summary>
        /// Builds the centered date card. Row 0 holds the date line and row 1 the time line; the
        /// separator and room label are added only when a room description exists.
        /// </summary>
        private Grid GetDetails()
        {
            var grid = new Grid() { Padding = new Thickness(20, 15, 10, 15), Margin = new Thickness(0, 5, 0, 0) };
            grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            Grid innerGrid = new Grid { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand};
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            date = new Label
            {
                StyleId = "appointment_singleAppointment_date",
                AutomationId = "appointment_singleAppointment_date",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            date.SetAppThemeColor(Label.TextColorProperty, 
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), 
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // The negative top margin pulls the time line up, closer to the date line.
            timespan = new Label
            {
                StyleId = "appointment_singleAppointment_timespan",
                AutomationId = "appointment_singleAppointment_timespan",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(0, -6, 0, 0)
            };
            timespan.SetAppThemeColor(Label.TextColorProperty, 
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // The bar is 2 points high and inset 100 points on each side. The theme-dependent
            // color set on the next line takes over from the light-mode color given here.
            BoxView seperator = new BoxView { Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), HeightRequest = 2, WidthRequest = 2, Margin = new Thickness(100, 0, 100, 8) };
            seperator.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));
            if (Device.RuntimePlatform == Device.iOS)
            {
                seperator.Margin = new Thickness(100, 0, 100, 8);
            }
            room = new Label
            {
                StyleId = "appointment_singleAppointment_room",
                AutomationId = "appointment_singleAppointment_room",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            room.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), 
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // The room label is pulled up under the separator by 12 points on Android and by 8
            // points on other platforms.
            if (Device.RuntimePlatform == Device.Android)
            {
                room.Margin = new Thickness(0, -12, 0, 0);
            }
            else
            {
                room.Margin = new Thickness(0, -8, 0, 0);
            }

            innerGrid.Children.Add(date, 0, 0);
            innerGrid.Children.Add(timespan, 0, 1);
            // The separator and room label go into rows 2 and 3 only when a room description
            // exists. LoadData still sets room.Text in every case, but without a room the label is
            // not part of the layout.
            if (!String.IsNullOrEmpty(_currentSingleAppointment.RoomDescription))
            {
                innerGrid.Children.Add(seperator, 0, 2);
                innerGrid.Children.Add(room, 0, 3);
            }
            grid.Children.Add(innerGrid, 0, 0);
            return grid;
        }

        /// <summary>
        /// Builds the area card: a header, then the institution name. When an institution
        /// description exists, the card also gets a chevron and a tap action that opens the map.
        /// </summary>
        private Grid GetInstitution()
        {
            var grid = new Grid() { Padding = new Thickness(20, 10, 10, 20), Margin = new Thickness(0, 5, 0, 0) };
            grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            Grid innerGrid = new Grid { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.StartAndExpand};
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var institutionHeader = new Label
            {
                StyleId = "appointment_singleAppointment_institution_header",
                AutomationId = "appointment_singleAppointment_institution_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.Area,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            institutionHeader.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            Grid institutionGrid = new Grid { BackgroundColor = Color.Transparent};
            institutionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            institution = new Label
            {
                StyleId = "appointment_singleAppointment_institution",
                AutomationId = "appointment_singleAppointment_institution",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            institution.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), 
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // The name label sits in the star-width column 0, so it takes the space that the
            // chevron column leaves.
            institutionGrid.Children.Add(institution, 0, 0);
            // Bei Außendienst-Terminen wird keine Institution übergeben
            if (!String.IsNullOrEmpty(_currentSingleAppointment.InstitutionDescription))
            {
                //Pfeil für Navigation soll eingeblendet werden

                institutionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });

                var chevronIcon = new Image
                {
                    StyleId = "appointment_singleAppointment_institution_chevron",
                    AutomationId = "appointment_singleAppointment_institution_chevron",
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = 16,
                    WidthRequest = 16
                };
                chevronIcon.SetOnAppTheme<FileImageSource>(Image.SourceProperty,
                    App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name,
                    App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);
                if (Device.RuntimePlatform == Device.Android)
                {
                    chevronIcon.VerticalOptions = LayoutOptions.Center;
                    chevronIcon.Margin = new Thickness(0, 2, 0, 0);
                }
                else
                {
                    chevronIcon.VerticalOptions = LayoutOptions.Center;
                    chevronIcon.Margin = new Thickness(0, 0, 0, 0);
                }
                institutionGrid.Children.Add(institution, 0, 0);
                institutionGrid.Children.Add(chevronIcon, 1, 0);

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // The lambda reads _currentSingleAppointment when the tap happens, not when the
                // card is built. The whole card grid is the tap target, and PushAsync is not
                // awaited.
                tapGesture.Tapped += (sender, args) =>
                {
                    Navigation.PushAsync(new Pages.Events.MapContentPage(_currentSingleAppointment.InstitutionId.ToString(), _currentSingleAppointment.InstitutionDescription));
                };
                grid.GestureRecognizers.Add(tapGesture);
            }
            innerGrid.Children.Add(institutionHeader, 0, 0);
            innerGrid.Children.Add(institutionGrid, 0, 1);
            grid.Children.Add(innerGrid, 0, 0);    
            return grid;
        }
        /// <summary>
        /// Builds the participants card: a header row with the title and a count label, and the
        /// list of students below it.
        /// </summary>
        private Grid GetStudents()
        {
            var grid = new Grid() { Padding = new Thickness(20, 10, 10, 20), Margin = new Thickness(0, 5, 0, 0) };
            grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            Grid insideGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            insideGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            insideGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid studentGrid = new Grid { };
            // Both columns are Auto, so the count label sits directly after the header text, for
            // example "Participants (3)".
            studentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            studentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            studentGrid.BackgroundColor = Color.Transparent;
            var studentHeader = new Label
            {
                StyleId = "appointment_singleAppointment_students_header",
                AutomationId = "appointment_singleAppointment_students_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.participant,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            studentHeader.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            studentsCount = new Label
            {
                StyleId = "appointment_singleAppointment_students_header_count",
                AutomationId = "appointment_singleAppointment_students_header_count",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            studentsCount.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), 
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            //ListView
            studentListView = new SfListView
            {
                StyleId = "appointment_singleAppointment_students_list",
                AutomationId = "appointment_singleAppointment_students_list",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = StudentItemTemplate(),
                LayoutManager = new GridLayout { SpanCount = 1 },
                Margin = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.Transparent,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None,
                GroupHeaderTemplate = GroupHeaderTemplate(),
                AllowGroupExpandCollapse = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The list is sorted by the string name "StudentName". The item type must have a
            // property with exactly that name, which the item template also binds to.
            studentListView.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor
            {
                PropertyName = "StudentName",
                Direction = Syncfusion.DataSource.ListSortDirection.Ascending
            });
            studentGrid.Children.Add(studentHeader, 0, 0);
            studentGrid.Children.Add(studentsCount, 1, 0);
            insideGrid.Children.Add(studentGrid, 0, 0);
            insideGrid.Children.Add(studentListView, 0, 1);
            grid.Children.Add(insideGrid, 0, 0);

            return grid;
        }

        /// <summary>
        /// The group header template binds its label to the group's Key.
        /// </summary>
        private DataTemplate GroupHeaderTemplate()
        {
            var template = new Xamarin.Forms.DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.BackgroundColor = Color.Transparent;
                grid.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.HorizontalOptions = LayoutOptions.StartAndExpand;

                Label label = new Label()
                {
                    StyleId = "appointment_singleAppointment_groupheader",
                    AutomationId = "appointment_singleAppointment_groupheader",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                label.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), 
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                label.SetBinding(Label.TextProperty, new Binding("Key"));

                grid.Children.Add(label);
                return grid;
            });
            return template;
        }
        /// <summary>
        /// The item template shows a 50-point round avatar, with a corner radius of half its size,
        /// next to the student's name, and a 1-point separator row below. It binds to InitialsType,
        /// Initials, StudentImage, AvatarContentType and StudentName, so list items must expose
        /// these properties.
        /// </summary>
        private DataTemplate StudentItemTemplate()
        {
            var template = new Xamarin.Forms.DataTemplate(() =>
            {
                Grid grid = new Grid() { Margin = new Thickness(0, 5, 5, 5) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = 1 });
                grid.BackgroundColor = Color.Transparent;
                Grid innerGrid = new Grid();
                // The first column is 55 points wide: the 50-point avatar plus its 5-point left
                // margin. The name column is fixed at 250 points.
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 55 });
                innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 250});
                innerGrid.BackgroundColor = Color.Transparent;

                var studentImage = new SfAvatarView
                {
                    StyleId = "appointment_singleAppointment_students_image",
                    AutomationId = "appointment_singleAppointment_students_image",
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = null,
                    BackgroundColor = Color.Transparent,
                    BorderWidth = 1,
                    CornerRadius = 25
                };
                studentImage.SetAppThemeColor(SfAvatarView.InitialsColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                studentImage.SetAppThemeColor(
                    Syncfusion.XForms.Border.SfBorder.BorderColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                studentImage.SetBinding(SfAvatarView.InitialsTypeProperty, new Binding("InitialsType"));
                studentImage.SetBinding(SfAvatarView.AvatarNameProperty, new Binding("Initials"));
                studentImage.SetBinding(SfAvatarView.ImageSourceProperty, new Binding("StudentImage"));
                studentImage.SetBinding(SfAvatarView.ContentTypeProperty, new Binding("AvatarContentType"));

                var studentName = new Label
                {
                    StyleId = "appointment_singleAppointment_student_name",
                    AutomationId = "appointment_singleAppointment_student_name",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(10, 0, 0, 0),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                studentName.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), 
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                studentName.SetBinding(Label.TextProperty, new Binding("StudentName"));

                innerGrid.Children.Add(studentImage, 0, 0);
                innerGrid.Children.Add(studentName, 1, 0);
                grid.Children.Add(innerGrid, 0, 0);
                // The separator goes into row 1, which was defined with a fixed height of 1, so it
                // draws a thin line under each student.
                BoxView seperator = new BoxView { WidthRequest = 400, HeightRequest = 1, Margin = new Thickness(5, 0, 5, 0) };
                seperator.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Light), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Light));
                grid.Children.Add(seperator, 0, 1);
                return grid;
            });
            return template;
        }
        /// <summary>
        /// Fetches the appointment by key through DataUiManager and stores it in
        /// newSingleAppointment for the refresh handler. It returns true only for a non-null
        /// result.
        /// </summary>
        private async Task<bool> LoadAppointment(Guid esid)
        {
            newSingleAppointment = await DataUiManager.Instance.LoadSingleAppointmentAsync(esid);
            if(newSingleAppointment != null) 
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the current appointment into the labels built by PullableContent. When there is
        /// no participant id, it first loads the students, converts their profile images and sizes
        /// the students row, then it sets the header, the date and time, the room and the
        /// institution.
        /// </summary>
        private async Task LoadData()
        {
            labelAppointmentType.Text = appointmentType;
            if (String.IsNullOrEmpty(_currentSingleAppointment.ParticipantId))
            {
                // The list shows its busy state while the students load, and it is cleared after
                // ItemsSource is set.
                studentListView.IsBusy = true;
                //Termindaten holen, um die Anzahl der Teilnehmer auszugeben
                await DataUiManager.Instance.LoadStudentsSingleAppointment(_currentSingleAppointment.Key.ToString());
                var students = DataUiManager.Instance.StudentsSingleAppointment();
                if (students != null)
                {
                    foreach (var value in students)
                    {
                        // Only byte arrays with at least 2 bytes become images; null, empty and
                        // 1-byte arrays leave StudentImage unset. The factory lambda creates a new
                        // MemoryStream each time the image source asks for a stream.
                        if (value.StudentProfileImage != null && value.StudentProfileImage.Length != 1 && value.StudentProfileImage.Length != 0)
                        {
                            value.StudentImage = ImageSource.FromStream(() =>
                                new System.IO.MemoryStream(value.StudentProfileImage));
                        }
                    }
                }
                int count = DataUiManager.Instance.StudentsSingleAppointmentCount();
                // The row height grows linearly with the count: 80 points for header and padding
                // plus 75 per student. For example, 3 students give 80 + 225 = 305 points, and 0
                // students give 80.
                studentsRow.Height = 80 + (75 * count);
                studentListView.ItemsSource = DataUiManager.Instance.StudentsSingleAppointment();
                // The count is shown in parentheses after the header, for example "(3)".
                studentsCount.Text = $"({count})";
                studentListView.IsBusy = false;
            }
                
            labelSubject.Text = _currentSingleAppointment.DescriptionString;
            labelSubsubject.Text = _currentSingleAppointment.SubsubjectString;
            //SingleAppointment
            if (_currentSingleAppointment.From == _currentSingleAppointment.To)
            {
                // The long weekday and month names come from the current culture's formatting of
                // the pattern.
                date.Text = _currentSingleAppointment.From.ToString("dddd, dd. MMMM yyyy");
                timespan.Text = AppResources.all_day;
            }
            else if (_currentSingleAppointment.From.Date == _currentSingleAppointment.To.Date)
            {
                // Gleicher Tag (von - bis)
                date.Text = _currentSingleAppointment.From.ToString("dddd, dd. MMMM yyyy");
                // For a start and end on the same day, for example 09:00 to 11:30, the time line
                // fills the localized from-until format with the two times from
                // DateFormater.GetTime.
                timespan.Text = String.Format(AppResources.date_time_from_until_2,
                    DateFormater.GetTime(_currentSingleAppointment.From),
                    DateFormater.GetTime(_currentSingleAppointment.To));
            }
            else if (DateFormater.GetTime(_currentSingleAppointment.From) == "00:00" &&
                     DateFormater.GetTime(_currentSingleAppointment.To) == "00:00")
            {
                //verschiedene Tage (von - bis), ohne Uhrzeit
                date.Text = _currentSingleAppointment.From.ToString("dddd, dd. MMMM yyyy -");
                timespan.Text = _currentSingleAppointment.To.ToString("dddd, dd. MMMM yyyy");
            }
            else
            {
                //verschiedene Tage (von - bis), mit Uhrzeit
                date.Text = _currentSingleAppointment.From.ToString("dddd, dd. MMMM yyyy ") +
                            DateFormater.GetTime(_currentSingleAppointment.From) + " " + AppResources.timesuffix +
                            " -";
                timespan.Text = _currentSingleAppointment.To.ToString("dddd, dd. MMMM yyyy ") +
                                DateFormater.GetTime(_currentSingleAppointment.To) + " " + AppResources.timesuffix;
            }

            room.Text = _currentSingleAppointment.RoomDescription;
            if (!String.IsNullOrEmpty(_currentSingleAppointment.InstitutionDescription))
            {
                institution.Text = _currentSingleAppointment.InstitutionDescription;
            }
            else
            {
                // A dash stands in for the institution name when none is set. This is the same
                // case in which GetInstitution adds no chevron or tap action.
                institution.Text = "-";
            }
        }
    }
}
