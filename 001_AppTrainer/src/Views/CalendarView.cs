/*
 * Shows a month calendar with an inline agenda for the selected day, a header with arrow icons and
 * a month label, all inside a pull-to-refresh container. Each month change stores the first and
 * last visible dates, turns on the spinner and asks DataUiManager to load that range. Loaded data
 * does not come back from that call: it arrives through the "CalendarAppointmentsChanged" message.
 * OnCalendarAppointmentsChanged then filters the appointments into a fresh event collection and
 * records the days covered by instructor dates, which the month-cell handler tints. The first
 * month change also clears the calendar cache before loading, and size changes recompute header,
 * agenda and icon geometry per platform and orientation.
 */
using AppTrainer.Controls;
using AppTrainer.DataController;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Pages.Appointment;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Views
{
    /// <summary>
    /// Tab content that owns the calendar and the message subscription; Dispose releases both, so
    /// the owner has to call it when the tab is dropped.
    /// </summary>
    public class CalendarView : TabContentView, IDisposable
    {
        SfCalendar calendar;
        SfPullToRefresh pullToRefresh;
        /// <summary>
        /// Rebuilt from scratch on every completed load and then assigned as the calendar's
        /// DataSource; MonthChanged also reassigns it when it receives a null sender or null
        /// arguments.
        /// </summary>
        CalendarEventCollection dataCollection;

        /// <summary>
        /// Stays true until the first MonthChanged load finishes; it is handed to
        /// RefreshAppointments so the calendar cache is cleared on that first load only.
        /// </summary>
        bool firstLoad = true;

        /// <summary>
        /// Last appointment set read for minVisibleDate; a null result switches the empty-agenda
        /// text to the loading-error message.
        /// </summary>
        IEnumerable<AppointmentBase> data;

        /// <summary>
        /// First and last visible dates, written only in MonthChanged and read by pull-to-refresh
        /// and by the message handler; until the first month change they hold default(DateTime),
        /// which is DateTime.MinValue.
        /// </summary>
        DateTime minVisibleDate;
        DateTime maxVisibleDate;

        MonthViewSettings monthViewSettings;

        /// <summary>
        /// Days covered by instructor dates, cleared and refilled on each completed load;
        /// overlapping appointments can add the same day twice, which only means the cell is tinted
        /// twice.
        /// </summary>
        readonly List<DateTime> black_dates = new List<DateTime>();

        /// <summary>
        /// Initial month-cell height; on non-Android portrait layouts SizeChanged writes 50
        /// straight into the settings instead.
        /// </summary>
        int dayHeight = 50;

        Label monthLabel;
        /// <summary>
        /// One shared label used as the empty-agenda placeholder; its text is set only when a load
        /// completes.
        /// </summary>
        Label noAppointmentsLabel;

        /// <summary>
        /// Kept as fields so SizeChanged can move them; GetHeaderGrid creates them, and it runs
        /// inside SetupView before the SizeChanged handler is attached.
        /// </summary>
        Image leftIcon;
        Image rightIcon;

        /// <summary>
        /// showDay is forwarded to SetupView.
        /// </summary>
        public CalendarView(CustomTabbedView parent, DateTime? showDay = null)
        {
            SetupView(parent, showDay);
        }

        /// <summary>
        /// Opens the view at the appointment's From value; appointmentBase is dereferenced at once,
        /// so it must not be null.
        /// </summary>
        public CalendarView(CustomTabbedView parent, AppointmentBase appointmentBase)
        {
            SetupView(parent, appointmentBase.From);
        }

        /// <summary>
        /// Both overrides are empty: reloading happens only through month changes and
        /// pull-to-refresh.
        /// </summary>
        public override void OnResume() { }
        public override void RefreshContent() { }

        /// <summary>
        /// Builds the whole view in dependency order: month settings and inline template, then the
        /// header, then the calendar, the pull-to-refresh wrapper, the event hooks and finally
        /// Content.
        /// </summary>
        private void SetupView(CustomTabbedView parent, DateTime? showDay = null)
        {
            // Identifiers that UI automation uses to find this page.
            StyleId = "calendar_page";
            AutomationId = "calendar_page";

            Title = Localization.AppResources.Calendar;

            // Each SetAppThemeColor call takes a light and a dark value, both parsed from hex
            // strings in the app configuration, and applies whichever matches the OS theme.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Margin = new Thickness(10, 5, 10, 20);

            // Pages pushed from this tab show a back button with no title text.
            NavigationPage.SetBackButtonTitle(this, "");

            // Text stays empty until the first completed load, which sets either the no-dates text
            // or the loading-error text.
            noAppointmentsLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            };

            noAppointmentsLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel1), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel1));

            // Circular selection, single-day cell grid, transparent borders and no today border;
            // DayHeight starts from the dayHeight field.
            monthViewSettings = new MonthViewSettings
            {
                SelectionShape = SelectionShape.Circle,
                DayHeaderFormat = "EEEEE",
                DayFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                DayHeaderFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                DayHeight = dayHeight,
                TodayBorderColor = Xamarin.Forms.Color.Transparent,
                CellGridOptions = CellGridOptions.SingleDayCell,
                BorderColor = Color.Transparent
            };

            // Theme-dependent colors for month backgrounds, day headers, selection, today and the
            // inline agenda, each with a light and a dark variant.
            monthViewSettings.SetAppThemeColor(MonthViewSettings.PreviousMonthBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.CurrentMonthBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.CurrentMonthBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.CurrentMonthTextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel1), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel1));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.SelectedDayTextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.DateSelectionColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Selection), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Selection));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.DayHeaderBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.DayHeaderTextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.TodayTextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.TodaySelectionTextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.AgendaSelectedDateColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.InlineBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            monthViewSettings.SetAppThemeColor(MonthViewSettings.TodaySelectionBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Selection), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Selection));

            // Built once and used to produce one layout per agenda row.
            DataTemplate itemTemplate = GetInlineItemTemplate();

            monthViewSettings.InlineItemTemplate = itemTemplate;

            // Single selection starting at today, vertical month navigation, hidden leading and
            // trailing days, an agenda shown inline below the month, at most 6 event indicators
            // per cell, and the locale supplied by the platform ILocale service.
            calendar = new SfCalendar
            {
                FirstDayofWeek = 1,
                ViewMode = ViewMode.MonthView,
                MaximumEventIndicatorCount = 6,
                NavigationDirection = NavigationDirection.Vertical,
                ShowLeadingAndTrailingDays = false,
                Locale = DependencyService.Get<ILocale>().GetCurrentCultureInfo(),
                MonthViewSettings = monthViewSettings,
                ShowInlineEvents = true,
                InlineViewMode = InlineViewMode.Agenda,
                SelectedDate = DateTime.Today.Date,
                SelectionMode = Syncfusion.SfCalendar.XForms.SelectionMode.SingleSelection,
                HeaderView = GetHeaderGrid()
            };

            calendar.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var scrollView = new ScrollView
            {
                Content = calendar,
            };

            // The calendar is the pullable content; in landscape SizeChanged swaps it for a
            // ScrollView wrapping the calendar, so pulling keeps working while the enlarged
            // calendar can scroll.
            pullToRefresh = new SfPullToRefresh
            {
                StyleId = "calendar_pullToRefresh",
                AutomationId = "calendar_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.SlideOnTop,
                IsRefreshing = false,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                PullableContent = calendar
            };

            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // Pulling reloads the currently visible range with a forced update.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            // Only messages sent by a DataUiManager with this name reach the handler; the
            // subscription is removed in Dispose.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "CalendarAppointmentsChanged", OnCalendarAppointmentsChanged);

            // MonthChanged drives loading, SelectionChanged keeps the selected date in sync, the
            // tap handler opens detail pages, and the two load hooks tint cells and fill an empty
            // agenda.
            calendar.MonthChanged += Calendar_MonthChanged;
            calendar.SelectionChanged += Calendar_SelectionChanged;
            calendar.InlineItemTapped += Calendar_InlineItemTappedAsync;
            calendar.OnMonthCellLoaded += Calendar_OnMonthCellLoaded;
            calendar.OnInlineLoaded += Calendar_OnInlineLoaded;

            // SizeChanged fires on rotation and on layout changes, so every geometry value below
            // is recomputed each time.
            SizeChanged += CalendarView_SizeChanged;

            Content = pullToRefresh;
        }

        /// <summary>
        /// Recomputes the container, header height, agenda height, calendar height and arrow
        /// margins from the platform, orientation, idiom, page height and device size category.
        /// Later assignments inside a branch overwrite earlier ones, so the desktop checks at the
        /// end of each branch win. For example, an Android landscape phone with page height 1000
        /// gets HeightRequest 900 and AgendaViewHeight 540, while a page height of 600 gets
        /// HeightRequest 800 and AgendaViewHeight 480.
        /// </summary>
        private void CalendarView_SizeChanged(object sender, EventArgs e)
        {
            // Landscape wraps the calendar in a new ScrollView so a calendar taller than the
            // screen can scroll; portrait puts the calendar back as the direct pullable content.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                // The swap is queued on the main thread, so it runs after the synchronous size
                // settings below.
                Device.BeginInvokeOnMainThread(() =>
                {
                    pullToRefresh.PullableContent = new ScrollView { Content = calendar };
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    pullToRefresh.PullableContent = calendar;
                });
            }

            // Android branch; every other platform takes the else branch further down.
            if (Device.RuntimePlatform == "Android")
            {
                // A size category below 4 gets a 65-high header; 4 and above gets 80.
                if (DependencyService.Get<IDeviceSettings>().SizeCategory() < 4)
                {
                    calendar.HeaderHeight = 65;
                }
                else
                {
                    calendar.HeaderHeight = 80;
                }

                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // Above 800 the calendar fills the page minus 100; otherwise it is fixed at
                    // 800, taller than the page, and the landscape ScrollView handles the
                    // overflow. In both cases the agenda gets 60 percent of the calendar height.
                    if(Application.Current.MainPage.Height > 800) 
                    {
                        calendar.HeightRequest = Application.Current.MainPage.Height - 100;
                        calendar.AgendaViewHeight = 0.6 * calendar.HeightRequest;
                    }
                    else
                    {
                        calendar.HeightRequest = 800;
                        calendar.AgendaViewHeight = 0.6 * calendar.HeightRequest;
                    }

                    // On desktop the agenda is sized from the page instead, e.g. page height 700
                    // gives 455.
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        calendar.AgendaViewHeight = 0.65 * Application.Current.MainPage.Height;
                    }

                    // Horizontal inset of the arrows from the header edges; the tops stay at 21
                    // and 23 to line up with the month label's top margin of 20.
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        leftIcon.Margin = new Thickness(55, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 55, 0);
                    }
                    else
                    {
                        leftIcon.Margin = new Thickness(35, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 35, 0);
                    }
                }
                else
                {
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        leftIcon.Margin = new Thickness(30, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 30, 0);
                    }
                    else
                    {
                        leftIcon.Margin = new Thickness(15, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 15, 0);
                    }


                    // -1 clears any fixed height left over from landscape, so the calendar sizes
                    // itself again.
                    calendar.HeightRequest = -1;
                    // With density below 3 the agenda takes 60 percent of the page above 800 and
                    // 40 percent otherwise (page 700 gives 280); with density 3 or more it always
                    // takes 60 percent.
                    if (DeviceDisplay.MainDisplayInfo.Density < 3)
                    {
                        if (Application.Current.MainPage.Height > 800)
                        {
                            calendar.AgendaViewHeight = 0.6 * Application.Current.MainPage.Height;
                        }
                        else
                        {
                            calendar.AgendaViewHeight = 0.4 * Application.Current.MainPage.Height;
                        }
                    }
                    else
                    {
                        calendar.AgendaViewHeight = 0.6 * Application.Current.MainPage.Height;
                    }

                    // Desktop overrides the density-based value with half the page height.
                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        calendar.AgendaViewHeight = 0.5 * Application.Current.MainPage.Height;
                    }
                }
            }
            else
            {
                // Non-Android landscape arrow insets: 70 for frameless desktop, 80 for other
                // desktop, 50 for anything else.
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if(Device.Idiom == TargetIdiom.Desktop && DependencyService.Get<IDeviceSettings>().Frameless())
                    {
                        leftIcon.Margin = new Thickness(70, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 70, 0);
                    }
                    else if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        leftIcon.Margin = new Thickness(80, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 80, 0);
                    }
                    else
                    {
                        leftIcon.Margin = new Thickness(50, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 50, 0);
                    }

                    // Here the agenda is sized from the page height, since this branch never sets
                    // HeightRequest.
                    if (Application.Current.MainPage.Height > 800)
                    {
                        // For example, page height 900 gives 360 and page height 700 gives 350;
                        // desktop then replaces either value with 45 percent.
                        calendar.AgendaViewHeight = 0.4 * Application.Current.MainPage.Height;
                    }
                    else
                    {
                        calendar.AgendaViewHeight = 0.5 * Application.Current.MainPage.Height;
                    }

                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        calendar.AgendaViewHeight = 0.45 * Application.Current.MainPage.Height;
                    }
                }
                else
                {
                    // Non-Android portrait arrow insets: 45 for frameless desktop, 60 for other
                    // desktop, 15 otherwise, matching the default set in GetHeaderGrid.
                    if (Device.Idiom == TargetIdiom.Desktop && DependencyService.Get<IDeviceSettings>().Frameless())
                    {
                        leftIcon.Margin = new Thickness(45, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 45, 0);
                    }
                    else if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        leftIcon.Margin = new Thickness(60, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 60, 0);
                    }
                    else
                    {
                        leftIcon.Margin = new Thickness(15, 21, 0, 0);
                        rightIcon.Margin = new Thickness(0, 23, 15, 0);
                    }

                    // Portrait agenda heights come in fixed bands: up to 670 gives 275, 671 to 800
                    // gives 325 and above 800 gives 400; desktop then replaces these with half the
                    // page height.
                    calendar.HeightRequest = -1;
                    if(Application.Current.MainPage.Height <= 670)
                    {
                        calendar.AgendaViewHeight = 275;
                    }
                    else if(Application.Current.MainPage.Height > 800)
                    {
                        calendar.AgendaViewHeight = 400;
                    }
                    else
                    {
                        calendar.AgendaViewHeight = 325;
                    }

                    if (Device.Idiom == TargetIdiom.Desktop)
                    {
                        calendar.AgendaViewHeight = 0.5 * Application.Current.MainPage.Height;
                    }
                }

                // A size category below 7 gets a 55-high header, otherwise 60; in both cases
                // portrait resets the day height to 50, while landscape keeps whatever value it
                // had.
                if (DependencyService.Get<IDeviceSettings>().SizeCategory() < 7)
                {
                    calendar.HeaderHeight = 55;
                    if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                        calendar.MonthViewSettings.DayHeight = 50;
                }
                else
                {
                    calendar.HeaderHeight = 60;
                    if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                        calendar.MonthViewSettings.DayHeight = 50;
                }
            }
            // Runs after the platform branch, so on iOS it adds to the non-Android settings.
            // Frameless non-desktop landscape gets a 40 left margin, portrait restores the
            // constructor margin, and any other landscape case keeps the current margin.
            if(Device.RuntimePlatform == "iOS")
            {
                if(DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Desktop)
                    {
                        Margin = new Thickness(40, 5, 10, 20);
                    }
                }
                else
                {
                    Margin = new Thickness(10, 5, 10, 20);
                }
            }
        }

        /// <summary>
        /// When the selected day has no appointments, the agenda shows a themed grid with the
        /// shared placeholder label instead of an empty list; when there are appointments, the grid
        /// built here is not used.
        /// </summary>
        private void Calendar_OnInlineLoaded(object sender, InlineEventArgs e)
        {
            var view = new Grid { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            view.SetAppThemeColor(Grid.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            view.Children.Add(noAppointmentsLabel, 0, 0);

            if (e.Appointments.Count == 0)
            {
                e.View = view;
            }
        }

        /// <summary>
        /// async void event handler: the try block keeps exceptions from escaping, and the spinner
        /// is reset on both paths.
        /// </summary>
        async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            try
            {
                pullToRefresh.IsRefreshing = true;
                // Reuses the range stored by the last month change and forces an update; the bool
                // result is ignored, because RefreshAppointments already turns its own failures
                // into false.
                await RefreshAppointments(minVisibleDate, maxVisibleDate, true);
                pullToRefresh.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                // If the refresh throws, the spinner is stopped here.
                Crashes.TrackError(ex);
                pullToRefresh.IsRefreshing = false;
            }

        }

        /// <summary>
        /// Scans black_dates for every loaded cell and uses the theme's cell color on any match.
        /// The theme is read once here, through App.OSAppTheme, so tinted cells only change theme
        /// when they are loaded again.
        /// </summary>
        private void Calendar_OnMonthCellLoaded(object sender, MonthCellLoadedEventArgs e)
        {
            for (int i = 0; i < black_dates.Count; i++)
            {
                if (e.Date.Date == black_dates[i].Date)
                {
                    e.BackgroundColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Cell) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Cell);
                }
            }
        }

        /// <summary>
        /// Opens the detail page that matches the tapped appointment's type. Taps on items that are
        /// not an AppointmentBase, or that have none of the four handled types, do nothing.
        /// </summary>
        private void Calendar_InlineItemTappedAsync(object sender, InlineItemTappedEventArgs e)
        {
            if (!(e.InlineEvent is AppointmentBase appointmentBase))
                return;

            if(appointmentBase.Type == AppointmentType.Event)
            {
                // The push is not awaited, so the handler returns right away.
                Navigation.PushAsync(new AppointmentDetailPageEvent(appointmentBase, false));
            }
            if (appointmentBase.Type == AppointmentType.InstructorDate)
            {
                Navigation.PushAsync(new AppointmentDetailPageInstructorDate(appointmentBase));

            }
            if (appointmentBase.Type == AppointmentType.PracticalTrainingUnit)
            {
                Navigation.PushAsync(new AppointmentDetailPagePracticalTrainingUnit(appointmentBase));
            }
            if (appointmentBase.Type == AppointmentType.SingleAppointment)
            {
                Navigation.PushAsync(new AppointmentDetailPageSingleAppointment(appointmentBase));
            }
        }

        void RightHandleAction(object sender, EventArgs e)
        {
            // Moves one month forward, which raises MonthChanged and loads the new range.
            calendar.Forward();
        }

        /// <summary>
        /// Calendar left arrow Hnd
        /// </summary>
        void LeftHandleAction(object sender, EventArgs e)
        {
            // Moves one month back, which raises MonthChanged and loads the new range.
            calendar.Backward();
        }

        /// <summary>
        /// Calendar selection changed event.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Calendar_SelectionChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs e)
        {
            // Sets SelectedDate to the first newly added date, or to the default value when none
            // was added; the assignment is queued on the main thread after the event returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                calendar.SelectedDate = e.DateAdded.FirstOrDefault();
            });
        }

        /// <summary>
        /// Calendar month changed event.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Calendar_MonthChanged(object sender, Syncfusion.SfCalendar.XForms.MonthChangedEventArgs e)
        {
            // Stores the new visible range, updates the header text and loads appointments with
            // the spinner showing; the first call also clears the calendar cache through
            // firstLoad.
            try
            {
                if (sender != null && e != null)
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The first and last entries of VisibleDates bound the range, so the
                            // list must not be empty.
                            minVisibleDate = e.VisibleDates[0].Date;
                            maxVisibleDate = e.VisibleDates[e.VisibleDates.Count - 1].Date;
                            // Full month name and four-digit year in the current culture, taken
                            // from the first visible date.
                            monthLabel.Text = e.VisibleDates[0].Date.ToString($"MMMM yyyy");

                            pullToRefresh.IsRefreshing = true;
                            // No forced update here, so a cached range can be reused; only
                            // pull-to-refresh forces.
                            await RefreshAppointments(minVisibleDate, maxVisibleDate, false, firstLoad);
                            pullToRefresh.IsRefreshing = false;
                            // Cleared only after the awaited load, so later month changes skip the
                            // cache clear.
                            if (firstLoad)
                            {
                                firstLoad = false;
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                else
                {
                    // With a null sender or null arguments, no range can be read, so the calendar
                    // just gets the last built collection back.
                    calendar.DataSource = dataCollection;
                }

            }
            catch (Exception excevent)
            {
                Crashes.TrackError(excevent);
            }
        }

        /// <summary>
        /// Clears the calendar cache when firstLoad is set, then asks DataUiManager to load start
        /// to end. Appointments are not returned here: they arrive later through the message
        /// handler. Returns true once the load call finishes and false on any exception, which is
        /// dropped without being tracked.
        /// </summary>
        private async Task<Boolean> RefreshAppointments(DateTime start, DateTime end, bool bForceUpdate, bool firstLoad = false)
        {
            try
            {
                if (firstLoad)
                {
                    await DataManagerComp.Instance.ClearCacheCalendar();
                }
                await DataUiManager.Instance.LoadCalendarAppointmentsAsync(start, end, bForceUpdate);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reacts only to complete loads, then rebuilds the event collection and black_dates on the
        /// main thread.
        /// </summary>
        private void OnCalendarAppointmentsChanged(DataUiManager dataUiManager, DataReceivedEventArgs dataReceivedEventArgs)
        {
            try
            {
                if (dataReceivedEventArgs.IsComplete)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The appointment set is looked up by minVisibleDate alone.
                        data = DataUiManager.Instance.CalendarAppointments(minVisibleDate);
                        dataCollection = new CalendarEventCollection();
                        black_dates.Clear();

                        if (data != null)
                        {
                            // Reached even when the set is empty, so an empty month shows the
                            // no-dates text.
                            noAppointmentsLabel.Text = Localization.AppResources.no_dates;

                            // Sorted by StartTime and copied into a list, so the collection and
                            // black_dates follow chronological order.
                            foreach (AppointmentBase appointment in data.OrderBy(o => o.StartTime).ToList())
                            {
                                
                                if (appointment.Type == AppointmentType.InstructorDate)
                                {
                                    // Single-day or all-day instructor dates mark only their From
                                    // day, so an all-day entry spanning several days marks just
                                    // the first. Otherwise every day from From through EndTime is
                                    // marked, both ends included: From at 14:00 and EndTime at
                                    // 09:00 two days later gives daysBetween 2, and i = 0, 1, 2
                                    // marks three days.
                                    if (appointment.From.Date == appointment.To.Date || (appointment.IsAllDay))
                                    {
                                        black_dates.Add(appointment.From.Date);
                                    }
                                    else
                                    {
                                        int daysBetween = (appointment.EndTime.Date - appointment.From.Date).Days;
                                        for (int i = 0; i <= daysBetween; i++)
                                        {
                                            black_dates.Add(appointment.From.Date.AddDays(i));
                                        }
                                    }

                                    // Instructor dates always go into the collection, whichever
                                    // branch marked their days.
                                    dataCollection.Add(appointment);
                                }
                                else if (appointment.Type == AppointmentType.PracticalTrainingUnit)
                                {
                                    // Data is cast to PracticalTrainingUnit; units whose TypeDescr
                                    // equals this exact string are left out of the calendar.
                                    if (((PracticalTrainingUnit)appointment.Data).TypeDescr != "Praxislernziel")
                                    {
                                        dataCollection.Add(appointment);
                                    }
                                }
                                else if (appointment.Type == AppointmentType.Event)
                                {
                                    // Events are shown only when EventStatus is neither 3 nor 5
                                    // and LecturerStatus is 1.
                                    Event appEvent = (Event)appointment.Data;
                                    if (appEvent.EventStatus != 3 && appEvent.EventStatus != 5 && appEvent.LecturerStatus == 1)
                                    {
                                        dataCollection.Add(appointment);
                                    }
                                }
                                else
                                {
                                    // Every remaining type, such as single appointments, goes in
                                    // without filtering.
                                    dataCollection.Add(appointment);
                                }
                            }
                        }
                        else
                        {
                            // A null set means the data could not be provided; the collection
                            // stays empty, so the calendar shows no events next to the error text.
                            noAppointmentsLabel.Text = Localization.AppResources.ErrorWhileLoading;
                        }

                        // DataSource is replaced before Refresh, so the reloaded cells are tinted
                        // by OnMonthCellLoaded using the new black_dates.
                        calendar.DataSource = dataCollection;
                        calendar.Refresh();
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Header layout: auto-width left arrow, star-width month label and auto-width right arrow
        /// in one auto-height row; the arrows start with the default inset of 15 that SizeChanged
        /// later adjusts.
        /// </summary>
        private Grid GetHeaderGrid()
        {
            Grid rootView = new Grid
            {
                StyleId = "calendar_header",
                AutomationId = "calendar_header"
            };

            rootView.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            rootView.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            rootView.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            rootView.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            rootView.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            leftIcon = new Image
            {
                StyleId = "calendar_header_leftIcon",
                AutomationId = "calendar_header_leftIcon",
                WidthRequest = 24,
                HeightRequest = 24,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 21, 0, 0)
            };

            // The same icon name is given for light and dark themes.
            leftIcon.SetOnAppTheme(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronLeft_Black.Name, App.AppConfiguration.AppStyle.Icons.ChevronLeft_Black.Name);

            rightIcon = new Image
            {
                StyleId = "calendar_header_rightIcon",
                AutomationId = "calendar_header_rightIcon",
                WidthRequest = 24,
                HeightRequest = 24,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 23, 15, 0)

            };

            rightIcon.SetOnAppTheme(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name, App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name);

            // Tapping an arrow calls Backward or Forward on the calendar, which raises
            // MonthChanged.
            var leftGestureRecognizer = new TapGestureRecognizer();
            var rightGestureRecognizer = new TapGestureRecognizer();

            leftIcon.GestureRecognizers.Add(leftGestureRecognizer);
            rightIcon.GestureRecognizers.Add(rightGestureRecognizer);

            leftGestureRecognizer.Tapped += LeftHandleAction;
            rightGestureRecognizer.Tapped += RightHandleAction;

            // Empty until the first MonthChanged writes the month and year.
            monthLabel = new Label
            {
                StyleId = "calendar_header_monthLabel",
                AutomationId = "calendar_header_monthLabel",
                Text = "",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            monthLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            rootView.Children.Add(leftIcon, 0, 0);
            rootView.Children.Add(monthLabel, 1, 0);
            rootView.Children.Add(rightIcon, 2, 0);

            return rootView;
        }

        /// <summary>
        /// Each agenda row has three columns: a date and time column 105 wide on Android and 115
        /// elsewhere, a 3-wide bar colored by CategoryColor, and a star-width subject column.
        /// Bindings use the property names DateString, CategoryString, Subject, Subsubject and
        /// CategoryColor on the row's item, resolved at runtime, so renaming those properties
        /// leaves the fields blank without a compile error.
        /// </summary>
        private DataTemplate GetInlineItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemLayout = new Grid
                {
                    StyleId = "calendar_agenda_item",
                    AutomationId = "calendar_agenda_item",
                    Margin = new Thickness(0, 0, 0, 10)
                };
                itemLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                if (Device.RuntimePlatform == "Android")
                {
                    itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 105 });
                }
                else
                {
                    itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 115 });
                }
                itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 3 });
                itemLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var dateTimeLayout = new Grid { Margin = new Thickness(2, 2, 0, 2) };
                dateTimeLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Auto) });
                dateTimeLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Auto) });



                var timeLabel = new Label
                {
                    StyleId = "calendar_agenda_item_time",
                    AutomationId = "calendar_agenda_item_time",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                timeLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                timeLabel.SetBinding(Label.TextProperty, "DateString");

                var categoryLabel = new Label
                {
                    StyleId = "calendar_agenda_item_category",
                    AutomationId = "calendar_agenda_item_category",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 0.8,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 3, 0, 0),

                };

                categoryLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel1), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel1));
                categoryLabel.SetBinding(Label.TextProperty, "CategoryString");



                dateTimeLayout.Children.Add(timeLabel, 0, 0);
                dateTimeLayout.Children.Add(categoryLabel, 0, 1);

                var indicatorLayout = new Grid()
                {
                    StyleId = "calendar_agenda_item_bar",
                    AutomationId = "calendar_agenda_item_bar",
                    Margin = new Thickness(0, 3, 0, 3)
                };

                indicatorLayout.SetBinding(BackgroundColorProperty, "CategoryColor");

                var subjectLayout = new Grid { Margin = new Thickness(0, 2, 5, 2) };
                subjectLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Auto) });
                subjectLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Auto) });

                var subjectLabel = new Label
                {
                    StyleId = "calendar_agenda_item_subject",
                    AutomationId = "calendar_agenda_item_subject",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                subjectLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                subjectLabel.SetBinding(Label.TextProperty, "Subject");

                var subsubjectLabel = new Label
                {
                    StyleId = "calendar_agenda_item_subsubject",
                    AutomationId = "calendar_agenda_item_subsubject",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                subsubjectLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                subsubjectLabel.SetBinding(Label.TextProperty, "Subsubject");

                // On Android desktop, negative top margins pull the second line of each column up
                // under the first.
                if (Device.Idiom == TargetIdiom.Desktop && Device.RuntimePlatform == "Android")
                {
                    categoryLabel.Margin = new Thickness(0, -3, 0, 0);
                    dateTimeLayout.Margin = new Thickness(2, 0, 0, 0);
                    subsubjectLabel.Margin = new Thickness(0, -8, 0, 0);
                    subjectLayout.Margin = new Thickness(0, 0, 5, 0);
                }

                subjectLayout.Children.Add(subjectLabel, 0, 0);
                subjectLayout.Children.Add(subsubjectLabel, 0, 1);

                itemLayout.Children.Add(dateTimeLayout, 0, 0);
                itemLayout.Children.Add(indicatorLayout, 1, 0);
                itemLayout.Children.Add(subjectLayout, 2, 0);

                return itemLayout;
            });
        }

        /// <summary>
        /// The null check makes repeated calls harmless: the first call disposes the calendar,
        /// removes the message subscription and clears Content, and later calls find calendar null
        /// and do nothing.
        /// </summary>
        public void Dispose()
        {
            if(calendar != null)
            {
                calendar.Dispose();
                MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, "CalendarAppointmentsChanged");
                calendar = null;
                Content = null;
            }
        }

    }
}
