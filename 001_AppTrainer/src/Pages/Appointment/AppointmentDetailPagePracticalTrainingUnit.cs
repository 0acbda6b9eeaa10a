/*
 * Shows the details of one practical training unit appointment: a colored header with type,
 * subject, course and student avatar, then cards for date and time, facility, an optional field,
 * mark and points, and the assessment. The constructor takes the unit out of the appointment,
 * keeps its key and calls Setup, which themes the page and calls SetContent. SetContent builds the
 * whole control tree through PullableContent and the Get* builders, which store their value labels
 * in fields, and then LoadData writes the unit's values into those labels. Pulling down reloads
 * the unit by its key through DataUiManager, swaps it in and rebuilds everything; if nothing comes
 * back, the page shows an alert and closes. A non-empty assessment also gets a tap-to-open popup
 * that renders the full text as HTML in a WebView, and size changes adjust the padding and the
 * popup size.
 */
using AppTrainer.Elements.Buttons;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.AvatarView;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.PopupLayout;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppTrainer.DataController;

namespace AppTrainer.Pages.Appointment
{
    public class AppointmentDetailPagePracticalTrainingUnit : ContentPage
    {
        /// <summary>
        /// The unit currently shown. Every builder and LoadData read it, and the refresh handler
        /// replaces it with the reloaded unit.
        /// </summary>
        private PracticalTrainingUnit _currentPtu;
        /// <summary>
        /// Holds the result of LoadPtu until the refresh handler moves it into _currentPtu and sets
        /// it back to null.
        /// </summary>
        private PracticalTrainingUnit newPtu;
        /// <summary>
        /// Recreated by every SetContent call, so it refers to the instance that is currently the
        /// page content.
        /// </summary>
        private SfPullToRefresh pullToRefresh;
        /// <summary>
        /// Created only by GetAssessment, and only when the assessment text is non-empty. This is
        /// why the size handler checks it for null.
        /// </summary>
        private SfPopupLayout popupLayout;
        /// <summary>
        /// This label and the other value labels below are created by the Get* builders and filled
        /// by LoadData. Each rebuild replaces them with new instances.
        /// </summary>
        private Label labelAppointmentType;
        private Label labelSubject;
        private Label labelSubsubject;
        private Label studentName;
        private Label date;
        private Label timespan;
        private Label facility;
        private Label field;
        private Label mark;
        private Label points;
        private Label assessment;
        private SfAvatarView studentImage;
        private readonly string appointmentType;
        /// <summary>
        /// Both grids start as empty placeholders. PullableContent replaces mainGrid, and
        /// SetContent stores its result in pullableContent, which the size handler pads.
        /// </summary>
        private Grid mainGrid = new Grid();
        private Grid pullableContent = new Grid();
        /// <summary>
        /// Key of the unit, fixed at construction. It is used for every refresh, even after
        /// _currentPtu has been swapped.
        /// </summary>
        private Guid ptuId;

        /// <summary>
        /// Precondition: the appointment must be of type PracticalTrainingUnit, and its Data must
        /// be non-null and exactly a PracticalTrainingUnit. Otherwise _currentPtu stays null when
        /// its Key is read below.
        /// </summary>
        public AppointmentDetailPagePracticalTrainingUnit(AppointmentBase appointment)
        {
            // StyleId and AutomationId give UI automation a stable identifier for the page. The
            // controls below follow the same pattern.
            StyleId = "appointment_ptu_page";
            AutomationId = "appointment_ptu_page";
            appointmentType = appointment.CategoryString;
            // The comparison uses the exact runtime type, so Data of a subclass of
            // PracticalTrainingUnit is not taken.
            if (appointment.Type == AppointmentType.PracticalTrainingUnit && appointment.Data.GetType() == typeof(PracticalTrainingUnit))
            {
                _currentPtu = (PracticalTrainingUnit)appointment.Data;
            }

            ptuId = _currentPtu.Key;
            Setup();

            // Runs on every size change, rotation included, so the padding and the popup size
            // follow the current orientation.
            SizeChanged += AppointmentDetailPagePracticalTrainingUnit_SizeChanged;
        }

        /// <summary>
        /// On iOS, a landscape phone whose IDeviceSettings reports Frameless gets a 30-unit left
        /// inset on the content, and portrait resets the inset to zero. Landscape on a tablet or on
        /// a framed phone leaves the padding as it was. On phones, the assessment popup is resized
        /// to 600 wide by 300 high in landscape and 300 wide by 400 high in portrait. Tablets keep
        /// the 400 by 400 size set when the popup was built.
        /// </summary>
        private void AppointmentDetailPagePracticalTrainingUnit_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if(DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        pullableContent.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    pullableContent.Padding = new Thickness(0, 0, 0, 0);
                }
            }

            // Skipped when the unit has no assessment, because then no popup was created.
            if(popupLayout != null)
            {
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 300;
                        popupLayout.PopupView.WidthRequest = 600;
                    }
                }
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 400;
                        popupLayout.PopupView.WidthRequest = 300;
                    }
                }
            }
        }

        //------------- setup content --------------------//
        private void Setup()
        {
            // Errors during building are reported with Crashes.TrackError and swallowed. The page
            // then keeps whatever content was set before the failure, which may be the loading
            // indicator.
            try
            {
                // An empty title here removes this page's title from the back button of pages
                // pushed on top of it.
                NavigationPage.SetBackButtonTitle(this, "");
                this.Title = AppResources.details;

                // Light and dark colors come from the app configuration. SetAppThemeColor switches
                // between them when the system theme changes, here and on every control below.
                this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

                SetContent();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Builds a fresh control tree on each call. It shows a loading indicator, builds the
        /// layout, wraps it in a new pull-to-refresh control, fills the labels and only then
        /// replaces the indicator with the finished control.
        /// </summary>
        private void SetContent()
        {
            // loader
            LoadMoreIndicator indicator = new LoadMoreIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true
            };
            indicator.SetAppThemeColor(ActivityIndicator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            if (Device.RuntimePlatform == "Android")
            {
                // Android draws the indicator at half scale; other platforms keep full size.
                indicator.Scale = .5;
            }

            this.Content = indicator;

            // Must run before LoadData, because the builders create the label fields that LoadData
            // writes to.
            pullableContent = PullableContent();
            pullToRefresh = new SfPullToRefresh
            {
                StyleId = "appointment_ptu_pullToRefresh",
                AutomationId = "appointment_ptu_pullToRefresh",

                Margin = new Thickness(10, 10, 10, 10),
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.SlideOnTop,
                IsRefreshing = false,
                PullableContent = pullableContent
            };

            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), 
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // Each rebuild creates a new control, so the handler is attached to that new instance
            // here.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            // Fills the labels created above from _currentPtu. Without this call every value would
            // stay empty.
            LoadData();

            this.Content = pullToRefresh;
        }

        /// <summary>
        /// An async void event handler, so nothing awaits it and its exceptions are caught here. On
        /// success it rebuilds the page around the reloaded unit. When the load returns null, it
        /// tells the user that the appointment is not available and pops the page.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            try
            {
                pullToRefresh.IsRefreshing = true;
                // Always reloads by the key captured in the constructor, so a refresh never
                // changes which unit the page shows.
                bool loaded = await LoadPtu(ptuId);
                if (loaded)
                {

                    // Update Content
                    _currentPtu = newPtu;
                    // Cleared so that newPtu only carries a value between LoadPtu and this swap.
                    newPtu = null;
                    // SetContent replaces pullToRefresh with a new control, so the IsRefreshing
                    // reset below acts on the new instance, not on the one that started the
                    // refresh.
                    SetContent();

                    LoadData();

                    pullToRefresh.IsRefreshing = false;
                }
                else
                {
                    pullToRefresh.IsRefreshing = false;
                    await this.DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
                    // Animated pop back to the previous page, since there is no unit left to
                    // display.
                    await this.Navigation.PopAsync(true);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // Stops the spinner after a failure so it does not keep spinning.
                pullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Returns the page body and also assigns it to mainGrid. Row 0 holds the header, which
        /// stays fixed. Row 1 holds a ScrollView around a five-row grid: date and time, facility,
        /// field, mark and points side by side, and the assessment.
        /// </summary>
        private Grid PullableContent()
        {

            mainGrid = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var fieldRowHeight = GridLength.Auto;
            // With no Field, the row gets an absolute height of 0 and no card is placed in it.
            // Rows 3 and 4 keep their indices while the gap disappears.
            if (string.IsNullOrEmpty(_currentPtu.Field))
            {
                fieldRowHeight = 0;
            }
            else
            {
                fieldRowHeight = GridLength.Auto;
            }

            Grid grid = new Grid
            {
                BackgroundColor = Color.Transparent
            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = fieldRowHeight });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // The header goes straight into mainGrid rather than into the scrolled grid, so it
            // stays visible while the details scroll.
            mainGrid.Children.Add(GetHeader(),0,0);
            grid.Children.Add(GetDetails(), 0, 0);
            grid.Children.Add(GetFacility(), 0, 1);
            if (!string.IsNullOrEmpty(_currentPtu.Field))
            {
                grid.Children.Add(GetField(), 0, 2);
            }
            Grid markPointsGrid = new Grid();
            // Two equal star columns split the width evenly between the mark card and the points
            // card.
            markPointsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width =new GridLength(1,GridUnitType.Star) });
            markPointsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            markPointsGrid.Children.Add(GetMark(), 0, 0);
            markPointsGrid.Children.Add(GetPoints(), 1, 0);
            grid.Children.Add(markPointsGrid, 0, 3);
            grid.Children.Add(GetAssessment(), 0, 4);

            // Only the inner grid scrolls, so a long page can scroll beneath the fixed header.
            ScrollView appointmentContainer = new ScrollView
            {
                Content = grid
            };
            mainGrid.Children.Add(appointmentContainer, 0, 1);

            return mainGrid;
        }

        /// <summary>
        /// Builds the colored header with a 3:1 column split: type, subject and course text on the
        /// left, and the student avatar and name on the right. It assigns the label and avatar
        /// fields that LoadData and LoadImage fill later.
        /// </summary>
        private Grid GetHeader()
        {
            Grid mainHeaderGrid = new Grid
            {
                Padding = new Thickness(20, 20, 10, 20),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            // Uses the configured primary color for practical training units rather than a
            // standard background color.
            mainHeaderGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.PracticalTrainingUnit.PrimaryColor),
                                            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.PracticalTrainingUnit.PrimaryColor));

            //LEFT SIDE
            //LEFT GRID
            Grid leftHeaderGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            //TYPE
            labelAppointmentType = new Label
            {
                StyleId = "appointment_ptu_appointmentType",
                AutomationId = "appointment_ptu_appointmentType",

                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(1,0,0,0)
            };

            labelAppointmentType.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                                                                           Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            //SUBJECT
            labelSubject = new Label
            {
                StyleId = "appointment_ptu_subject",
                AutomationId = "appointment_ptu_subject",

                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                                                                   Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            //SUBSUBJECT
            labelSubsubject = new Label
            {
                StyleId = "appointment_ptu_subsubject",
                AutomationId = "appointment_ptu_subsubject",

                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(1, 20, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSubsubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                                                                   Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // Row 1 is a star row, so the subject takes the space left between the one-line type
            // above and the course line below.
            leftHeaderGrid.Children.Add(labelAppointmentType, 0, 0);
            leftHeaderGrid.Children.Add(labelSubject, 0, 1);
            leftHeaderGrid.Children.Add(labelSubsubject, 0, 2);


            //RIGHT SIDE
            //RIGHT GRID
            Grid rightHeaderGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // A 50 by 50 view with corner radius 25, half its side, so it is drawn as a circle. It
            // keeps its 1-unit border until LoadImage shows a photo.
            studentImage = new SfAvatarView()
            {
                StyleId = "appointment_ptu_studentImage",
                AutomationId = "appointment_ptu_studentImage",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,

                BorderWidth = 1,
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25
            };

            studentImage.SetAppThemeColor(SfBorder.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                                                                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            studentName = new Label
            {
                StyleId = "appointment_ptu_studentName",
                AutomationId = "appointment_ptu_studentName",

                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            studentName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                                                                  Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));


            // The avatar sits above the name, which is centered and may wrap to two lines before
            // truncating.
            rightHeaderGrid.Children.Add(studentImage, 0, 0);
            rightHeaderGrid.Children.Add(studentName, 0, 1);

            //ADD TO MAIN GRID
            mainHeaderGrid.Children.Add(leftHeaderGrid, 0, 0);
            mainHeaderGrid.Children.Add(rightHeaderGrid, 1, 0);


            return mainHeaderGrid;
        }

        /// <summary>
        /// Builds a centered card with the date on one line and the time span on the next. The -6
        /// top margin on the time label pulls the two lines closer together.
        /// </summary>
        private Grid GetDetails()
        {
            //BACKGROUND
            Grid immutableGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(20, 15, 10, 15)
            };

            immutableGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                           Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            //DATETIME INNER GRID
            Grid detailsGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            //DATE
            date = new Label
            {
                StyleId = "appointment_ptu_date",
                AutomationId = "appointment_ptu_date",

                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            date.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), 
                                                           Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            //TIMESPAN
            timespan = new Label
            {
                StyleId = "appointment_ptu_timespan",
                AutomationId = "appointment_ptu_timespan",

                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(0, -6, 0, 0)
            };

            timespan.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                               Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // LoadData writes the date into row 0 and the from/until text or the all-day text into
            // row 1.
            detailsGrid.Children.Add(date, 0, 0);
            detailsGrid.Children.Add(timespan, 0, 1);

            //ADD TO MAIN GRID
            immutableGrid.Children.Add(detailsGrid, 0, 0);

            return immutableGrid;
        }

        /// <summary>
        /// Builds a card with a fixed application-area heading over a one-line facility value.
        /// LoadData fills the value and falls back to "-".
        /// </summary>
        private Grid GetFacility()
        {
            Grid timespanGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(20, 10, 10, 20)
            };

            timespanGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                          Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


            Grid innerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The heading text is fixed at build time from the localized resources; only the value
            // label below changes with the data.
            Label headerLabel = new Label
            {
                StyleId = "appointment_ptu_facility_header",
                AutomationId = "appointment_facility_header",

                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.application_area,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                                  Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            facility = new Label
            {
                StyleId = "appointment_ptu_facility",
                AutomationId = "appointment_facility",

                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
                
            };
            facility.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                               Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            innerGrid.Children.Add(headerLabel, 0, 0);
            innerGrid.Children.Add(facility, 0, 1);

            //ADD TO MAIN GRID
            timespanGrid.Children.Add(innerGrid, 0, 0);

            return timespanGrid;
        }

        /// <summary>
        /// Same layout as the facility card, but for the optional field. PullableContent calls it
        /// only when Field is non-empty, so the field label exists only in that case, which matches
        /// the check in LoadData.
        /// </summary>
        private Grid GetField()
        {
            Grid timespanGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(20, 10, 10, 20)
            };

            timespanGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                          Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid innerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label headerLabel = new Label
            {
                StyleId = "appointment_ptu_field_header",
                AutomationId = "appointment_ptu_field_header",

                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.field,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };


            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                                  Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            field = new Label
            {
                StyleId = "appointment_ptu_field",
                AutomationId = "appointment_ptu_field",

                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            field.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            innerGrid.Children.Add(headerLabel, 0, 0);
            innerGrid.Children.Add(field, 0, 1);

            //ADD TO MAIN GRID
            timespanGrid.Children.Add(innerGrid, 0, 0);

            return timespanGrid;
        }

        /// <summary>
        /// Builds the left half of the mark and points row. Its 5-unit right margin forms the gap
        /// between the two cards, because GetPoints has no margin. The value label uses the Title
        /// size.
        /// </summary>
        private Grid GetMark()
        {
            Grid subjectGrid = new Grid
            {
                Margin = new Thickness(0, 0, 5, 0),
                Padding = new Thickness(0, 10, 0, 20)
            };

            subjectGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                         Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


            Grid innerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label headerLabel = new Label
            {
                StyleId = "appointment_ptu_mark_header",
                AutomationId = "appointment_mark_header",

                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.mark,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                                  Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            mark = new Label
            {
                StyleId = "appointment_ptu_mark",
                AutomationId = "appointment_ptu_mark",

                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
            };
            mark.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                           Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            innerGrid.Children.Add(headerLabel, 0, 0);
            innerGrid.Children.Add(mark, 0, 1);

            //ADD TO MAIN GRID
            subjectGrid.Children.Add(innerGrid, 0, 0);

            return subjectGrid;
        }

        /// <summary>
        /// Builds the right half of the row, with the same structure as GetMark but showing the
        /// points value.
        /// </summary>
        private Grid GetPoints()
        {
            Grid subjectGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 10, 0, 20)
            };

            subjectGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                         Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


            Grid innerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label headerLabel = new Label
            {
                StyleId = "appointment_ptu_points_header",
                AutomationId = "appointment_ptu_points_header",

                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.points,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                                  Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            points = new Label
            {
                StyleId = "appointment_ptu_points",
                AutomationId = "appointment_ptu_points",

                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
            };
            points.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                             Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            innerGrid.Children.Add(headerLabel, 0, 0);
            innerGrid.Children.Add(points, 0, 1);

            //ADD TO MAIN GRID
            subjectGrid.Children.Add(innerGrid, 0, 0);

            return subjectGrid;
        }

        /// <summary>
        /// Builds the assessment card: a heading plus a preview of up to two lines. Only when the
        /// assessment text is non-empty does it add a chevron column, create popupLayout with a
        /// header and a WebView content template, and make the whole card tappable to open the
        /// popup. Otherwise the card shows only the preview, which LoadData sets to "-".
        /// </summary>
        private Grid GetAssessment()
        {
            //BACKGROUND
            Grid immutableGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(20, 10, 10, 20)
            };

            immutableGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                           Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid detailsGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label headerLabel = new Label
            {
                StyleId = "appointment_ptu_assessment_header",
                AutomationId = "appointment_ptu_assessment_header",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.assessment,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation

            };



            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                                  Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Starts with one star column for the preview. A fixed 20-wide column for the chevron
            // is added only when there is text to open.
            Grid assessmentGrid = new Grid
            {
                ColumnDefinitions =
                {
                   new ColumnDefinition{Width=GridLength.Star}
                },
                BackgroundColor = Color.Transparent
            };

            assessment = new Label
            {
                StyleId = "appointment_ptu_assessment",
                AutomationId = "appointment_ptu_assessment",

                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation

            };

            assessment.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                                 Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // The preview label is always present, whether or not the popup is created.
            assessmentGrid.Children.Add(assessment, 0, 0);

            if (!string.IsNullOrEmpty(_currentPtu.Assessment))
            {

                // Adding the 20-unit column here narrows the preview's star column by the same
                // amount.
                assessmentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                Image chevron = new Image
                {
                    StyleId = "appointment_ptu_assessment_chevron",
                    AutomationId = "appointment_ptu_assessment_chevron",
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = 16,
                    WidthRequest = 16
                };

                // The same icon is used for the light and the dark theme.
                chevron.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name, App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);

                // Android moves the chevron down by 2 units; other platforms use no margin.
                if (Device.RuntimePlatform == "Android")
                {
                    chevron.VerticalOptions = LayoutOptions.Center;
                    chevron.Margin = new Thickness(0, 2, 0, 0);
                }
                else
                {
                    chevron.VerticalOptions = LayoutOptions.Center;
                    chevron.Margin = new Thickness(0, 0, 0, 0);
                }
                assessmentGrid.Children.Add(chevron, 1, 0);
                //Popup

                popupLayout = new SfPopupLayout();

                // Phones get their width from the size handler on the next size change. Tablets
                // are fixed at 400 by 400 here.
                popupLayout.PopupView.HeightRequest = 400;
                if(Device.Idiom == TargetIdiom.Tablet)
                {
                    popupLayout.PopupView.WidthRequest = 400;
                }

                int contentSizeLevel = DependencyService.Get<IDeviceSettings>().SizeCategory();
                // The header grows by 10 units for each content size level above 3. Level 3 or
                // below gives 45, and level 5 gives 45 + 2 * 10 = 65.
                popupLayout.PopupView.HeaderHeight = 45 + (Math.Max((contentSizeLevel - 3), 0) * 10);

                // The footer and the built-in close button are off, because the header template
                // supplies its own close button.
                popupLayout.PopupView.ShowFooter = false;
                popupLayout.PopupView.ShowHeader = true;
                popupLayout.PopupView.ShowCloseButton = false;

                popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), 
                                                                                                   Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
                popupLayout.PopupView.PopupStyle.OverlayOpacity = 0.7;
                // With no animation and an overlay at 0.7 opacity, the popup appears at once over
                // a dimmed page.
                popupLayout.PopupView.AnimationMode = AnimationMode.None;

                //POPUP HEADER
                DataTemplate popupContentHeader = new DataTemplate(() =>
                {
                    // Root panel to hold the root view
                    Grid root = new Grid
                    {
                        Padding = new Thickness(15, 0, 5, 0),
                        Margin = new Thickness(0, 0, 0, 0),

                        ColumnDefinitions ={
                          new ColumnDefinition{Width = GridLength.Star },
                          new ColumnDefinition{Width = GridLength.Auto }
                        }
                    };

                    root.SetAppThemeColor(Grid.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), 
                                                                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                    Label popupHeaderLabel = new Label
                    {
                        StyleId = "appointment_ptu_assessment_popup_header",
                        AutomationId = "appointment_ptu_assessment_popup_header",

                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Margin = new Thickness(0, 15, 10, 0),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center,
                        Text = AppResources.assessment
                    };
                    popupHeaderLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                                          Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                    // iOS uses a 13-unit top margin and no right margin, instead of 15 and 10.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        popupHeaderLabel.Margin = new Thickness(0, 13, 0, 0);
                    }


                    eSCloseButton closeButton = new eSCloseButton
                    {
                        Command = new Command(() =>
                        {
                            // Reads the field at tap time, so it dismisses whichever popup
                            // popupLayout refers to at that moment.
                            popupLayout.Dismiss();
                        }),
                        Margin = new Thickness(0,5,0,0)
                    };

                    root.Children.Add(popupHeaderLabel, 0, 0);
                    root.Children.Add(closeButton, 1, 0);

                    return root;
                });
                popupLayout.PopupView.HeaderTemplate = popupContentHeader;

                //POPUP CONTENT
                DataTemplate popupContentTemplate = GetWebViewTemplate(_currentPtu.Assessment);

                // The assessment string is passed in now and captured by the template, so a later
                // change to _currentPtu only shows in the popup after a rebuild.
                popupLayout.PopupView.ContentTemplate = popupContentTemplate;

                //ADD TAP GESTURE
                TapGestureRecognizer ptuAssessment = new TapGestureRecognizer();
                // Tapping anywhere on the card opens the popup.
                ptuAssessment.Tapped += (object sender, EventArgs args) =>
                {
                    popupLayout.Show(false);
                };
                immutableGrid.GestureRecognizers.Add(ptuAssessment);
            }


            detailsGrid.Children.Add(headerLabel, 0, 0);
            detailsGrid.Children.Add(assessmentGrid, 0, 1);            

            //ADD TO MAIN GRID
            immutableGrid.Children.Add(detailsGrid, 0, 0);

            return immutableGrid;
        }

        /// <summary>
        /// Returns a template whose factory builds a new WebView each time it runs. The factory
        /// loads a themed HTML shell from the embedded resources, inserts the converted assessment
        /// text and places the view inside a padded stack.
        /// </summary>
        private DataTemplate GetWebViewTemplate(string content)
        {
            DataTemplate WebViewTemplate = new DataTemplate(() =>
            {
                // Despite its name this string is XAML, not HTML. LoadFromXaml applies these
                // attributes to the new WebView, including the automation ids and a minimum height
                // of 400.
                string myHtml = @"<WebView StyleId=""appointment_ptu_assessment_popup_content"" AutomationId=""appointment_ptu_assessment_popup_content"" BackgroundColor=""Transparent"" MinimumHeightRequest=""400"" Source="""" />";

                WebView browser = new WebView().LoadFromXaml(myHtml) as WebView;
                browser.VerticalOptions = LayoutOptions.FillAndExpand;
                browser.HorizontalOptions = LayoutOptions.FillAndExpand;

                // Navigation to a URL starting with "https" is sent to the system launcher and
                // cancelled inside the WebView; any other navigation goes ahead. The prefix check
                // is case-sensitive.
                browser.Navigating += (s, e) =>
                {
                    if (e.Url.StartsWith("https"))
                    {
                        try
                        {
                            // OpenAsync is not awaited, so this catch only sees exceptions thrown
                            // before its task is returned.
                            Launcher.OpenAsync(new Uri(e.Url));
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                        e.Cancel = true;
                    }
                };

                var assembly = typeof(App).GetTypeInfo().Assembly;

                // The theme is read when the template runs, so opening the popup after a theme
                // change picks the matching file. If the named resource is missing, the stream is
                // null and the StreamReader constructor throws ArgumentNullException.
                var stream = App.OSAppTheme == OSAppTheme.Dark ? assembly.GetManifestResourceStream("AppTrainer.Html.Note_dark.html") : assembly.GetManifestResourceStream("AppTrainer.Html.Note_light.html");

                string text = string.Empty;
                using (var reader = new System.IO.StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
                // The resource is used as a composite format string. The converted text replaces
                // {0}, so any literal braces in the file must be doubled, or string.Format throws
                // FormatException.
                text = string.Format(text, StringHelper.ConvertTextToHtml(content));

                // BaseUrl comes from the platform's IBaseUrl service, so relative references in
                // the HTML resolve against it.
                var htmlSource = new HtmlWebViewSource
                {
                    BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                    Html = text
                };

                browser.Source = htmlSource;

                // The stack adds padding and the themed background around the WebView, which fills
                // the stack.
                StackLayout popuContentStack = new StackLayout
                {
                    Padding = new Thickness(15, 10, 20, 10)
                };
                popuContentStack.Children.Add(browser);
                popuContentStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                                     Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                return popuContentStack;
            });

            return WebViewTemplate;
        }

        //------------- Data --------------------//
        private async void LoadImage(Guid? id)
        {
            // An async void method, so LoadData continues at once and the avatar updates when the
            // bytes arrive. A result longer than one byte is shown as the photo. Otherwise the
            // avatar shows initials built from the unit's student names, and any exception leaves
            // it in Custom mode.
            try
            {
                //load student image
                var imageStudent = await DataUiManager.Instance.LoadContactProfileImage(id);

                if (imageStudent != null && imageStudent.Length > 1)
                {
                    // A photo hides the 1-unit border drawn around the empty avatar.
                    studentImage.BorderWidth = 0;
                    studentImage.ContentType = ContentType.Custom;
                    // The factory opens a new MemoryStream over the same bytes each time the image
                    // source is read.
                    studentImage.ImageSource = ImageSource.FromStream(() => new MemoryStream(imageStudent));
                }
                else
                {
                    studentImage.ContentType = ContentType.Default;
                    string initials = string.Empty;
                    // Both names give two initials: a prename starting with M and a surname
                    // starting with K give "MK". One name gives a single initial. With neither,
                    // the view switches to Custom with no image and empty initials.
                    if (!string.IsNullOrEmpty(_currentPtu.StudentPrename) && !string.IsNullOrEmpty(_currentPtu.StudentSurname))
                    {
                        studentImage.InitialsType = InitialsType.DoubleCharacter;
                        initials = _currentPtu.StudentPrename.Substring(0, 1) + _currentPtu.StudentSurname.Substring(0, 1);
                    }
                    else if (!string.IsNullOrEmpty(_currentPtu.StudentPrename))
                    {
                        studentImage.InitialsType = InitialsType.SingleCharacter;
                        initials = _currentPtu.StudentPrename.Substring(0, 1);
                    }
                    else if (!string.IsNullOrEmpty(_currentPtu.StudentSurname))
                    {
                        studentImage.InitialsType = InitialsType.SingleCharacter;
                        initials = _currentPtu.StudentSurname.Substring(0, 1);
                    }
                    else
                        studentImage.ContentType = ContentType.Custom;
                     
                    studentImage.SetAppThemeColor(SfAvatarView.InitialsColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                                                                                      Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

                    // Clearing FontFamily makes the initials use the view's default font.
                    studentImage.FontFamily = null;
                    studentImage.AvatarName = initials;
                }
            }
            catch (Exception)
            {

                // Any failure in loading or decoding leaves the avatar in Custom mode, without
                // initials.
                studentImage.ContentType = ContentType.Custom;
            }
        }

        /// <summary>
        /// Stores the fetched unit in newPtu for the refresh handler and returns true when a unit
        /// came back, false when the result was null.
        /// </summary>
        private async Task<bool> LoadPtu(Guid esid)
        {
            newPtu = await DataUiManager.Instance.LoadPracticalTrainingUnitAsync(esid);
            if (newPtu != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Writes _currentPtu into the labels the builders created, so it must run after
        /// PullableContent. It also starts the avatar load, which finishes asynchronously.
        /// </summary>
        private void LoadData()
        {
            LoadImage(_currentPtu.StudentId);

            labelAppointmentType.Text = _currentPtu.TypeDescription;
            labelSubject.Text = _currentPtu.DescriptionString;
            labelSubsubject.Text = _currentPtu.CourseDescription;

            studentName.Text = _currentPtu.StudentName;

            // The format gives the full weekday, a two-digit day followed by a period, the full
            // month name and a four-digit year, with names taken from the current culture.
            date.Text = _currentPtu.From.ToString("dddd, dd. MMMM yyyy");
            // All-day units show a single localized text. Otherwise both times are formatted by
            // DateFormater and inserted into the localized date_time_from_until_2 format string.
            timespan.Text = _currentPtu.IsAllDay ? AppResources.all_day : string.Format(AppResources.date_time_from_until_2, 
                                                                                        DateFormater.GetTime(_currentPtu.From), 
                                                                                        DateFormater.GetTime(_currentPtu.To));

            // An empty facility shows "-" so the card never appears blank.
            if (!string.IsNullOrEmpty(_currentPtu.FacilityDescription))
            {
                facility.Text = _currentPtu.FacilityDescription;
            }
            else
                facility.Text = "-";

            // There is no else branch: without a Field the label was never created and its row has
            // zero height.
            if (!string.IsNullOrEmpty(_currentPtu.Field))
            {
                field.Text = _currentPtu.Field;
            }

            // The check is made on the string form, so any Mark whose ToString returns an empty
            // string is shown as "-".
            if (!string.IsNullOrEmpty(_currentPtu.Mark.ToString()))
            {
                mark.Text = _currentPtu.Mark.ToString();
            }
            else
                mark.Text = "-";

            // Same rule as for the mark: an empty string form of Points shows "-".
            if (!string.IsNullOrEmpty(_currentPtu.Points.ToString()))
            {
                points.Text = _currentPtu.Points.ToString();
            }
            else
                points.Text = "-";

            // The text is truncated to two lines here. The full text is in the popup, which
            // GetAssessment creates under the same non-empty condition.
            if (!string.IsNullOrEmpty(_currentPtu.Assessment))
            {
                assessment.Text = _currentPtu.Assessment;
            }
            else
                assessment.Text = "-";
        }
    }
}
