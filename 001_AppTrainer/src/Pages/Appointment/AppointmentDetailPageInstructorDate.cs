/*
 * Shows a read-only detail page for one instructor date. The constructor takes the InstructorDate
 * out of the appointment and calls Setup, which sets the page theme and then calls SetContent.
 * SetContent builds a header grid (category and description) and a details grid (date line and
 * time line), fills their labels from the stored InstructorDate, and swaps the result in for a
 * loading indicator. After that, only the iOS size handler changes the layout, adjusting the
 * content padding on each orientation change.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using AppTrainer.Configuration;
using AppTrainer.Controls;
using AppTrainer.DataController;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Syncfusion.DataSource;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Pages.Appointment
{
    public class AppointmentDetailPageInstructorDate : ContentPage
    {
        /// <summary>
        /// Source of every label text. It is assigned only in the constructor, and only when the
        /// appointment matches the InstructorDate type check.
        /// </summary>
        private readonly InstructorDate _currentInstructorDate;
        /// <summary>
        /// Written only by LoadInstructorDate. LoadData reads _currentInstructorDate, not this
        /// field.
        /// </summary>
        private InstructorDate newInstructorDate;
        private readonly string appointmentType;

        #region controls

        private Label labelAppointmentType;
        private Label labelSubject;
        private Label date;
        private Label timespan;
        private Guid instructorDateId;

        #endregion controls
        private Grid mainGrid = new Grid();
        private Grid content = new Grid();
        public AppointmentDetailPageInstructorDate(AppointmentBase appointment)
        {
            StyleId = "appointment_insDate_page";
            AutomationId = "appointment_insDate_page";
            appointmentType = appointment.CategoryString;

            // GetType is compared for equality, so Data must be exactly InstructorDate; a subclass
            // instance fails the check and leaves _currentInstructorDate unset.
            if (appointment.Type == AppointmentType.InstructorDate && appointment.Data.GetType() == typeof(InstructorDate))
            {
                _currentInstructorDate = (InstructorDate)appointment.Data;
            }
            // The Key is read right after the type check, so the constructor expects an
            // InstructorDate appointment here.
            instructorDateId = _currentInstructorDate.Key;
            Setup();
        }
        private void Setup()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            Title = AppResources.details;
            // Both background colours come from the app configuration as hex strings.
            // SetAppThemeColor switches between them when the system light/dark theme changes.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            SetContent();
        }
        private void SetContent()
        {
            // Shown as the page content only until the real layout is assigned a few lines later.
            var loadMoreIndicatorLoading = new Syncfusion.ListView.XForms.LoadMoreIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true
            };
            loadMoreIndicatorLoading.SetAppThemeColor(ActivityIndicator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the indicator is drawn at half size.
                loadMoreIndicatorLoading.Scale = 0.5;
            }
            Content = loadMoreIndicatorLoading;
            // PullableContent must run before LoadData because it creates the label fields that
            // LoadData writes to. Calling LoadData first would find those labels still null.
            content = PullableContent();
            // LoadData is synchronous, so the labels already hold their text when the grid
            // replaces the indicator on the next line.
            LoadData(instructorDateId);
            Content = content;
            SizeChanged += AppointmentDetailPageInstructorDate_SizeChanged;
        }

        private void AppointmentDetailPageInstructorDate_SizeChanged(object sender, EventArgs e)
        {
            // Only iOS changes padding. On other platforms the content keeps the padding it had.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    // Portrait always clears the inset, undoing the 30-unit left padding that an
                    // earlier landscape event may have set.
                    content.Padding = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    // In landscape, only a frameless phone (per the IDeviceSettings dependency
                    // service, excluding tablets) gets a 30-unit left inset. Other landscape
                    // devices keep their current padding unchanged.
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet) //iPhone
                    {
                        content.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
            }
        }

        private Grid PullableContent()
        {
            // Also stored in the mainGrid field. Four auto-height rows are declared, and the
            // header and details fill rows 0 and 1.
            mainGrid = new Grid()
            {
                Margin = new Thickness(10, 10, 10, 10),
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
            };
            mainGrid.Children.Add(GetHeader(), 0, 0);
            mainGrid.Children.Add(GetDetails(), 0, 1);

            return mainGrid;
        }

        private Grid GetHeader()
        {
            var header = new Grid()
            {
                Padding = new Thickness(20, 20, 10, 20),
                ColumnDefinitions =
                {
                    new ColumnDefinition(){ Width=GridLength.Star}
                }
            };
            // The header background uses the InstructorDate appointment colour for each theme,
            // which sets it apart from the neutral details panel below it.
            header.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.InstructorDate.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.InstructorDate.PrimaryColor));

            var subContent = new Grid()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            // The category line is limited to one line with tail truncation, and the subject below
            // it to two lines, so a long description cannot grow the header without bound.
            labelAppointmentType = new Label
            {
                StyleId = "appointment_insDate_appointmentType",
                AutomationId = "appointment_insDate_appointmentType",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(1, 0, 0, 0)
            };
            labelAppointmentType.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            labelSubject = new Label
            {
                StyleId = "appointment_insDate_subject",
                AutomationId = "appointment_insDate_subject",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            labelSubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            subContent.Children.Add(labelAppointmentType, 0, 0);
            subContent.Children.Add(labelSubject, 0, 1);

            header.Children.Add(subContent, 0, 0);

            return header;
        }

        private Grid GetDetails()
        {
            var detailGrid = new Grid() { Margin = new Thickness(0, 5, 0, 0), Padding = new Thickness(20, 15, 10, 15) };
            detailGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            var subContent = new Grid()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            // The date and the time or second-date line are centred in a two-row grid.
            date = new Label
            {
                StyleId = "appointment_insDate_date",
                AutomationId = "appointment_insDate_date",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            date.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // The negative top margin of -6 pulls this line up against the date label above it.
            timespan = new Label
            { 
                StyleId = "appointment_insDate_timespan",
                AutomationId = "appointment_insDate_timespan",
                HorizontalTextAlignment = TextAlignment.Center, 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(0, -6, 0, 0)
            };
            timespan.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            subContent.Children.Add(date, 0, 0);
            subContent.Children.Add(timespan, 0, 1);

            detailGrid.Children.Add(subContent, 0, 0);

            return detailGrid;
        }

        private async Task LoadInstructorDate(Guid esid)
        {
            // ConfigureAwait(true) resumes on the captured context, so any code after the await
            // can still touch UI elements.
            newInstructorDate = await DataUiManager.Instance.LoadInstructorDateAsync(esid).ConfigureAwait(true);
        }

        private void LoadData(Guid esid)
        {
            // The category text comes from the appointment's CategoryString, which the constructor
            // captured.
            labelAppointmentType.Text = appointmentType;
            labelSubject.Text = _currentInstructorDate.DescriptionString;


            // The three branches are checked in order. All-day wins over a span across dates, and
            // a span on one calendar date falls to the final from-until branch.
            if (_currentInstructorDate.IsAllDay)
            {
                // The format names the weekday and month in full, and ToString uses the current
                // culture for those names.
                date.Text = _currentInstructorDate.From.ToString("dddd, dd. MMMM yyyy");

                timespan.Text = AppResources.all_day;
            }
            else if (_currentInstructorDate.From.Date != _currentInstructorDate.To.Date)
            {
                // A multi-day entry with a start time but no end time is shown on its first day
                // only, running from the start time to 23:59, and no second date is shown.
                if (_currentInstructorDate.endTime == null && _currentInstructorDate.startTime != null)
                {
                    date.Text = _currentInstructorDate.From.ToString("dddd, dd. MMMM yyyy");

                    // The resource string date_time_from_until_2 takes two arguments: the start
                    // time and the end-time text.
                    timespan.Text = string.Format(AppResources.date_time_from_until_2,
                                                            DateFormater.GetTime(_currentInstructorDate.From),
                                                            "23:59");
                }
                else
                {
                    // The trailing " -" joins this date to the end date in timespan, which sits
                    // directly below it.
                    date.Text = _currentInstructorDate.From.ToString("dddd, dd. MMMM yyyy -");
                    // The last day shown is the day of the last moment before To. For example, From
                    // on Monday the 3rd and To at 00:00 on Thursday the 6th reads "Monday, 03. … -" over "Wednesday, 05. …".
                    timespan.Text = _currentInstructorDate.To.AddTicks(-1).ToString("dddd, dd. MMMM yyyy");
                }
            }
            else
            {
                // Same calendar date: the time line shows From and To through
                // DateFormater.GetTime. For example, a session at 09:00–10:30 passes the times of
                // 09:00 and 10:30 into the from-until string.
                date.Text = _currentInstructorDate.From.ToString("dddd, dd. MMMM yyyy");

                timespan.Text = string.Format(AppResources.date_time_from_until_2,
                                                        DateFormater.GetTime(_currentInstructorDate.From),
                                                        DateFormater.GetTime(_currentInstructorDate.To));
            }
        }
    }
}
