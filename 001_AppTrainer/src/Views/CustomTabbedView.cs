/*
 * Hosts the app's tab pages in one container: a bindable RealContent property feeds an inner
 * ContentView through a binding, so assigning RealContent swaps the visible page.
 * SwitchContentView and SwitchToCalendarView pick or build the page for a requested type, update
 * the parent page's title and back button, then call the new page's OnResume. Message, settings,
 * update and dashboard pages are cached in fields and reused; the instructor date and unconfirmed
 * events pages are rebuilt on every switch. A thin progress bar overlays the top of the content
 * while a main-thread load counter stays above zero.
 */
using System;
using AppTrainer.CustomControls;
using AppTrainer.Helpers;
using AppTrainer.Pages;
using AppTrainer.VOs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Views
{
    /// <summary>
    ///     The home tabbed masterview
    /// </summary>
    public class CustomTabbedView : ContentView
    {
        /// <summary>
        /// The default is an empty ContentView, which is shown until the constructor switches to
        /// the dashboard.
        /// </summary>
        public static readonly BindableProperty RealContentProperty =
            BindableProperty.Create("RealContent", typeof(View), typeof(CustomTabbedView), new ContentView());

        /// <summary>
        /// Cached page instances, created on first use and reused on later switches.
        /// </summary>
        private View messageView;
        private View updateView;
        private View dashView;
        private View settingsView;
        /// <summary>
        /// These two are replaced with fresh instances on every switch to their type.
        /// </summary>
        private View instructorDateView, participationView;
        private CalendarView calendarView;

        private readonly IndeterminateProgressBar progressBar;
        private readonly MainPage parent;

        /// <summary>
        /// Number of outstanding loads; it is changed only inside main-thread callbacks, so updates
        /// are applied one at a time.
        /// </summary>
        private int loadCount;

        public CustomTabbedView(MainPage parent)
        {
            this.parent = parent;
            var contentView = new ContentView();
            // Binding the inner view's Content to RealContent means setting RealContent replaces
            // the displayed page without rebuilding the surrounding grid.
            contentView.SetBinding(ContentProperty, new Binding
            {
                Path = "RealContent",
                Source = this
            });
            contentView.VerticalOptions = LayoutOptions.FillAndExpand;
            contentView.HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = 0;
            // It sits in the same cell as uiView, so it overlays the top edge of the content; it
            // is 10 units tall on Android and 5 elsewhere.
            progressBar = new IndeterminateProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = 0,
                HeightRequest = Device.RuntimePlatform == Device.Android ? 10 : 5
            };
            // Three rows: the top auto row stays empty, the star row holds the page and the bottom
            // auto row holds the one-unit divider line.
            var uiView = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                }
            };

            var bottomLine = new Grid
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = 0
            };
            // The divider takes separate light and dark mode colors from the app configuration and
            // follows the current system theme.
            bottomLine.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Indicator),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Indicator));
            uiView.Children.Add(contentView, 0, 1);
            uiView.Children.Add(bottomLine, 0, 2);

            // Neither child sets a row or column, so both land in cell 0,0 and the progress bar is
            // drawn over the page grid.
            var contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    uiView,
                    progressBar
                }
            };

            Content = contentGrid;
            // This must run after parent is assigned, because switching writes the parent's title
            // and toggles its back button.
            SwitchContentView(typeof(DashboardView), Localization.AppResources.Dashboard);
        }

        public View RealContent
        {
            get => (View)GetValue(RealContentProperty);
            set => SetValue(RealContentProperty, value);
        }

        /// <summary>
        /// This sets visibility directly and ignores loadCount; a later SubLoadCount that brings
        /// the count to zero or below hides the bar again.
        /// </summary>
        public void ShowLoading(bool show)
        {
            if (progressBar != null)
                progressBar.IsVisible = show;
        }

        /// <summary>
        /// Adds the load count.
        /// </summary>
        /// <param name="count">The count.</param>
        public void AddLoadCount(int count = 1)
        {
            // Work is posted to the main thread so the counter and the bar are touched on the UI
            // thread; for example, two adds and one subtract leave the count at 1 and the bar
            // visible.
            Device.BeginInvokeOnMainThread(() =>
            {
                loadCount += count;
                if (progressBar != null)
                    progressBar.IsVisible = true;
            });
        }

        /// <summary>
        /// Subtracts the load count.
        /// </summary>
        /// <param name="count">The count.</param>
        public void SubLoadCount(int count = 1)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                loadCount -= count;
                // The check is zero or below, so the bar still hides when more loads were
                // subtracted than added; the counter itself is not reset.
                if (loadCount <= 0)
                {
                    if (progressBar != null)
                        progressBar.IsVisible = false;
                }

            });
        }

        private void SetActinBarTitle(string title)
        {
            // The title is shown by a label owned by the parent MainPage, not by this view.
            parent.title.Text = title;
        }

        /// <summary>
        ///     Refreshes the current tab page
        /// </summary>
        public void RefreshCurrentView()
        {
            (RealContent as TabContentView).RefreshContent();
        }

        /// <summary>
        /// Switches to calendar view.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="title">The title.</param>
        /// <param name="appointmentBase">The appointment base.</param>
        public void SwitchToCalendarView(Type type, string title, AppointmentBase appointmentBase)
        {
            // The type of the current page is compared with the requested type, so asking for the
            // page already shown does not rebuild it.
            var currentViewType = RealContent?.GetType();
            if (!type.Equals(currentViewType))
            {
                // Only CalendarView is built here; for any other new type the current page stays,
                // though the title, back button and resume steps still run.
                if (type == typeof(CalendarView))
                {
                    calendarView = new CalendarView(this, appointmentBase);
                    RealContent = calendarView;
                }

                // Failures while toggling the back button are reported to App Center and swallowed
                // so the title and resume steps still run.
                try
                {
                    parent.EnableBackButton(type != typeof(DashboardView));
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
                SetActinBarTitle(title);
                CallOnResume();
            }
            else if (type == typeof(CalendarView))
            {
                CallOnResume();
            }
        }
        /// <summary>
        ///     Switches the content view.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="title">The title.</param>
        public void SwitchContentView(Type type, string title, DateTime? dateTime = null)
        {
            // Any exception during the switch is reported to App Center and swallowed, leaving
            // whatever page was set before it.
            try
            {
                var currentViewType = RealContent?.GetType();

                // The title is set before the type check so that re-selecting the current page
                // still updates the title.
                SetActinBarTitle(title);
                if (!type.Equals(currentViewType))
                {
                    if (type == typeof(MessageView))
                    {
                        if (messageView == null)
                            messageView = new MessageView(this);
                        RealContent = messageView;
                    }
                    else if (type == typeof(CalendarView))
                    {
                        if (calendarView == null)
                        {
                            calendarView = new CalendarView(this, dateTime);
                        }
                        else if (dateTime.HasValue && dateTime != DateTime.MinValue)
                        {
                            calendarView = new CalendarView(this, dateTime);
                        }
                        RealContent = calendarView;
                    }
                    else if (type == typeof(UpdateView))
                    {
                        if (updateView == null)
                            updateView = new UpdateView(this);
                        RealContent = updateView;
                    }
                    else if (type == typeof(SettingsView))
                    {
                        if (settingsView == null)
                            settingsView = new SettingsView(this);
                        RealContent = settingsView;
                    }
                    else if (type == typeof(InstructorDateView))
                    {
                        instructorDateView = new InstructorDateView(this);
                        RealContent = instructorDateView;
                    }
                    else if (type == typeof(UnconfirmedEventsView))
                    {
                        participationView = new UnconfirmedEventsView(this);
                        RealContent = participationView;
                    }
                    else
                    {
                        // Any type not listed above falls back to the dashboard, while the back
                        // button is still enabled based on the requested type.
                        if (dashView == null)
                            dashView = new DashboardView(this);
                        RealContent = dashView;
                    }

                    try
                    {
                        parent.EnableBackButton(type != typeof(DashboardView));
                    }
                    catch (Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                    SetActinBarTitle(title);
                    // The newly shown page is told to resume, so it can refresh itself after
                    // becoming visible.
                    CallOnResume();
                }
                else if (type == typeof(CalendarView))
                {
                    CallOnResume();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        ///     Executes the logic on Resume of portal
        /// </summary>
        public void CallOnResume()
        {
            (RealContent as TabContentView).OnResume();
        }

        /// <summary>
        ///     Goes back from the current tab to the Dashboard
        /// </summary>
        public void OnBackButtonPressed()
        {
            // On the dashboard this does nothing; from any other page it returns to the dashboard
            // with its localized title.
            if (RealContent?.GetType() != typeof(DashboardView))
            {
                SwitchContentView(typeof(DashboardView), Localization.AppResources.Dashboard);
            }
        }
    }
}
