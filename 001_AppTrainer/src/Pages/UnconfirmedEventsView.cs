/*
 * Shows a tab page listing unconfirmed events, newest first and grouped under month headers, with
 * pull-to-refresh and a manual load-more that reaches further into the past. The first layout
 * pass, a pull gesture and OnResume all go through Refresh, which resets the window to the last
 * three months before the fixed end date. Refresh passes that window to LoadUnconfirmedEvents,
 * which asks the data manager to load it, reads the events back and rebuilds the list's
 * collection, sorting and grouping. LoadMoreItemsAsync moves the shared start field three months
 * earlier per call and uses maxRange to decide when to stop offering more. Size changes recompute
 * padding, the empty-text margin and the column widths, then rebuild the item template.
 */
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.GridCommon.ScrollAxis;
using Syncfusion.ListView.XForms.Control;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppTrainer.VOs;
using AppTrainer.Views;
using Microsoft.AppCenter.Crashes;

namespace AppTrainer.Pages
{
    /// <summary>
    /// Tab content that owns the list, its empty-state label and the pull-to-refresh wrapper, and
    /// keeps the date window and paging flags between calls.
    /// </summary>
    public class UnconfirmedEventsView : TabContentView, IDisposable
    {
        SfListView listView;
        Grid unconfirmedEventsGrid;
        SfPullToRefresh pullToRefresh;
        /// <summary>
        /// Replaced in SetupView by the grid holding the list, so padding set on it in the size
        /// handler lands on that grid.
        /// </summary>
        private Grid pullableContent = new Grid();
        Label noEntries;
        /// <summary>
        /// Widths in device units for the date and time columns of each row; the size handler
        /// overwrites them and the item template reads them each time it builds a row.
        /// </summary>
        private int column1 = Device.RuntimePlatform == Device.Android ? 80 : 85;
        private int column2 = Device.RuntimePlatform == Device.Android ? 50 : 55;
        /// <summary>
        /// Last event sequence read from the data manager; kept across loads so a failed reload
        /// still shows the previous result.
        /// </summary>
        private IEnumerable<Event> data;
        private ObservableCollection<Event> unconfirmedEvents = new ObservableCollection<Event>();
        /// <summary>
        /// Oldest date of the current window; Refresh sets it and each load-more moves it three
        /// months earlier.
        /// </summary>
        private DateTime start;
        /// <summary>
        /// Set once when the view is created to the midnight after that day, so every window ends
        /// at the close of the creation day and later refreshes reuse it.
        /// </summary>
        readonly DateTime end = DateTime.Now.Date.AddDays(1);
        /// <summary>
        /// Read by CanLoadMoreItems; Refresh sets it back to true and LoadMoreItemsAsync clears it
        /// when paging stops finding events.
        /// </summary>
        bool loadMore = true;
        /// <summary>
        /// Months the window grows by, both for the first window and for each load-more step.
        /// </summary>
        readonly int timeRange = 3;
        /// <summary>
        /// Number of weeks (it is multiplied by 7 into days) beyond which an empty load-more ends
        /// paging; fetched without waiting, so it stays 0 until the first fetch finishes.
        /// </summary>
        private int maxRange;
        /// <summary>
        /// True until the first load-more after a refresh has run; that first call does not restore
        /// the scroll position.
        /// </summary>
        private bool loadFirstTime = true;

        public UnconfirmedEventsView(CustomTabbedView parent)
        {
            // The parent argument is not stored; all setup happens in SetupView.
            SetupView();
        }

        void SetupView()
        {
            // Starts the maxRange fetch and returns before it finishes, since SetMaxRange is async
            // void.
            SetMaxRange();

            StyleId = "unconfirmed_events_view";
            AutomationId = "unconfirmed_events_view";

            Title = Localization.AppResources.recent_events;
            // View background color
            this.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            Margin = new Thickness(10, 5, 10, 5);
            // Subscribed before the children exist; the handler uses listView and noEntries, which
            // are assigned further down in this method.
            SizeChanged += UnconfirmedEventsView_SizeChanged;

            unconfirmedEventsGrid = new Grid()
            {
                RowDefinitions = { new RowDefinition() { Height = GridLength.Auto } },
                BackgroundColor = Color.Transparent
            };

            // Hidden until a load finds no events or fails; LoadUnconfirmedEvents then sets its
            // text to "no dates" or an error message.
            noEntries = new Label()
            {
                Text = Localization.AppResources.no_dates,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false
            };

            // noEntries text color
            noEntries.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));

            // Starts hidden and is shown only once a load returns at least one event. Load-more is
            // manual and goes through a command whose CanExecute reads the loadMore flag, and
            // grouping headers cannot be collapsed.
            listView = new SfListView()
            {
                StyleId = "unconfirmedEvents_listView",
                AutomationId = "unconfirmedEvents_listView",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = ItemTemplate(),
                LayoutManager = new GridLayout()
                {
                    SpanCount = 1
                },
                Margin = new Thickness(0, 0, 0, 15),
                IsVisible = false,
                AllowSwiping = false,
                LoadMoreOption = LoadMoreOption.Manual,
                LoadMoreCommand = new Command<object>(LoadMoreItemsAsync, CanLoadMoreItems),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.SingleDeselect,
                GroupHeaderTemplate = GroupHeaderTemplate(),
                AllowGroupExpandCollapse = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // listView background color
            listView.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Tapping a row opens its detail page; the tap event also arrives in SingleDeselect
            // mode.
            listView.ItemTapped += ListView_ItemTapped;

            // The grid becomes the pullable content, so the pull gesture wraps both the list and
            // the empty label.
            pullableContent = unconfirmedEventsGrid;
            pullToRefresh = new SfPullToRefresh()
            {
                StyleId = "unconfirmedEvents_pullToRefresh",
                AutomationId = "unconfirmedEvents_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.SlideOnTop,
                IsRefreshing = false,
                PullableContent = pullableContent
            };

            // pullToRefresh loading spinner color
            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // A pull forces a reload from the data layer rather than a cached answer.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            // The label and the list share cell (0,0); the load logic keeps exactly one of them
            // visible, so they never overlap on screen.
            unconfirmedEventsGrid.Children.Add(noEntries, 0, 0);
            unconfirmedEventsGrid.Children.Add(listView, 0, 0);

            // The first data load waits for the first layout pass, so the list has a size when its
            // items are set.
            LayoutChanged += UnconfirmedEventsView_LayoutChanged;
            Content = pullToRefresh;
        }

        /// <summary>
        /// Handles the first layout pass only, loading without forcing an update. The data layer is
        /// given the chance to answer from its cache.
        /// </summary>
        private async void UnconfirmedEventsView_LayoutChanged(object sender, EventArgs e)
        {
            // Unsubscribes before awaiting, so later layout passes do not start more loads while
            // this one runs.
            LayoutChanged -= UnconfirmedEventsView_LayoutChanged;
            try
            {
                // false lets the data layer answer from its cache on this first load; pull and
                // resume pass true.
                await Refresh(false);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Adapts the layout to the current size and orientation and rebuilds the row template so
        /// rows use the new column widths.
        /// </summary>
        private void UnconfirmedEventsView_SizeChanged(object sender, EventArgs e)
        {
            // On iOS in landscape, only frameless phones get a 30-unit left inset; landscape on
            // other iOS devices keeps whatever padding was there, and portrait clears it.
            if (Device.RuntimePlatform == Device.iOS && pullableContent != null)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<Interfaces.IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        pullableContent.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    pullableContent.Padding = new Thickness(0, 0, 0, 0);
                }
            }

            // Pushes the empty-state text down by a top margin chosen from the main page height:
            // on Android 150 up to height 630 and 200 above; elsewhere 200 up to 670, 225 from 671
            // to 800 and 275 above 800.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (Application.Current.MainPage.Height <= 630)
                {
                    noEntries.Margin = new Thickness(0, 150, 0, 0);
                }
                else if (Application.Current.MainPage.Height <= 670)
                {
                    noEntries.Margin = new Thickness(0, 200, 0, 0);
                }
                else
                {
                    noEntries.Margin = new Thickness(0, 200, 0, 0);
                }
            }
            else
            {
                if (Application.Current.MainPage.Height <= 670)
                {
                    noEntries.Margin = new Thickness(0, 200, 0, 0);
                }
                else if (Application.Current.MainPage.Height > 800)
                {
                    noEntries.Margin = new Thickness(0, 275, 0, 0);
                }
                else
                {
                    noEntries.Margin = new Thickness(0, 225, 0, 0);
                }
            }

            // Landscape or tablet gives wide columns of 165 and 125; otherwise the platform
            // defaults from the field initialisers come back.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape || Device.Idiom == TargetIdiom.Tablet)
            {
                column1 = 165;
                column2 = 125;
            }
            else
            {
                column1 = Device.RuntimePlatform == Device.Android ? 80 : 85;
                column2 = Device.RuntimePlatform == Device.Android ? 50 : 55;
            }

            // Assigns a fresh template so rows built from now on read the column widths just
            // stored.
            listView.ItemTemplate = ItemTemplate();
        }

        /// <summary>
        /// Fetches the period used by the load-more cutoff; errors are reported to App Center and
        /// maxRange keeps its previous value.
        /// </summary>
        private async void SetMaxRange()
        {
            try
            {
                maxRange = await DataController.DataUiManager.Instance.GetUnconfirmedEventsPeriod();
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // A tapped item that is not an Event becomes null here and is passed on to the detail
            // page as null.
            var EventData = e.ItemData as Event;
            Navigation.PushAsync(new Pages.Appointment.AppointmentDetailPageEvent(this, EventData, false));
        }

        /// <summary>
        /// Loads events for the window from start to end and rebuilds what the list shows. When the
        /// data manager reports a successful load, the events are read back from start onward;
        /// otherwise the previous data is shown again. Null data shows the error text, an empty
        /// result shows "no dates", and any other result shows the list.
        /// </summary>
        private async Task LoadUnconfirmedEvents(DateTime start, DateTime end, bool bForceUpdate)
        {
            try
            {
                await RefreshUnconfirmedEvents(start, end, bForceUpdate);
                // Only a true result replaces data; false, including the false returned for a
                // thrown exception, leaves the previous sequence in place.
                if (await RefreshUnconfirmedEvents(start, end, bForceUpdate) == true)
                {
                    data = DataController.DataUiManager.Instance.UnconfirmedEvents(start);
                    // Detaches the old collection before data is rebuilt; the new collection is
                    // attached further down.
                    listView.ItemsSource = null;
                }
                // A new collection each time, so items from an earlier window are never kept
                // twice.
                unconfirmedEvents = new ObservableCollection<Event>();
                if (data != null)
                {
                    foreach (var t in (data.ToList()))
                    {
                        unconfirmedEvents.Add(t);
                    }
                    if (unconfirmedEvents.Count != 0)
                    {
                        listView.IsVisible = true;
                        noEntries.IsVisible = false;
                    }
                    else
                    {
                        noEntries.Text = Localization.AppResources.no_dates;
                        listView.IsVisible = false;
                        noEntries.IsVisible = true;
                    }
                }
                else
                {
                    noEntries.Text = Localization.AppResources.ErrorWhileLoading;
                    listView.IsVisible = false;
                    noEntries.IsVisible = true;
                }
                // Once a new collection is attached, the sort and group descriptors are cleared
                // and added again; clearing first stops duplicates piling up over repeated loads.
                listView.ItemsSource = unconfirmedEvents;
                listView.DataSource.SortDescriptors.Clear();
                listView.DataSource.GroupDescriptors.Clear();
                listView.DataSource.SortDescriptors.Add(SortDescriptor());
                listView.DataSource.GroupDescriptors.Add(GroupDescriptor());
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// CanExecute for the load-more command, so the list offers loading more only while
        /// loadMore is true.
        /// </summary>
        bool CanLoadMoreItems(object arg)
        {
            return loadMore;
        }

        /// <summary>
        /// Extends the window three months further back and reloads with a forced update, restoring
        /// the scroll offset after every call but the first one after a refresh. Paging stops when
        /// a step adds no events and the window is longer than maxRange weeks.
        /// </summary>
        async void LoadMoreItemsAsync(object obj)
        {
            try
            {
                listView.IsBusy = true;

                // Count before loading, compared afterwards to see whether this step found
                // anything new.
                int countBefore = unconfirmedEvents.Count();
                // Read before the reload, because replacing ItemsSource resets the list's scroll
                // offset.
                double scrolledTo = listView.GetScrollView().ScrollY;

                // Mutates the shared start, so each call reaches three months further than the one
                // before.
                start = start.AddMonths(-timeRange);
                await LoadUnconfirmedEvents(start, end, true);

                if (!loadFirstTime)
                {
                    listView.ScrollTo(scrolledTo, false);
                }
                loadFirstTime = false;

                // Whole months from start to end, counted by calendar month only. After one
                // load-more step the window is 6 months, so this is 6.
                int monthsBetween = 12 * (end.Year - start.Year) + end.Month - start.Month;
                // Example with maxRange 20: start plus 6 months is about 181 days, start plus 140
                // days is earlier, so if the count did not change loadMore becomes false. If the
                // count grew, loadMore stays true whatever the window length.
                loadMore = countBefore == unconfirmedEvents.Count() && DateTime.Compare(start.AddMonths(monthsBetween), start.AddDays(maxRange * 7)) > 0 ? false : true;

                // Not reached when an exception is thrown, so IsBusy then stays true until a later
                // call resets it.
                listView.IsBusy = false;
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Handler for the pull gesture; reloads with a forced update and reports errors to App
        /// Center.
        /// </summary>
        public async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            try
            {
                await Refresh(true);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Resets the window to the three months before end, reloads it, and then resets the paging
        /// flags so load-more starts again from that window. The spinner is shown for the whole
        /// call, and the maxRange fetch started here is not awaited.
        /// </summary>
        public async Task Refresh(bool forceUpdate)
        {
            pullToRefresh.IsRefreshing = true;

            SetMaxRange();

            // Derived from end, so every refresh throws away any range that load-more had added.
            start = end.AddMonths(-timeRange);
            await LoadUnconfirmedEvents(start, end, forceUpdate);

            loadMore = true;
            // Set after the load so the next load-more is treated as the first one and does not
            // scroll.
            loadFirstTime = true;
            pullToRefresh.IsRefreshing = false;
        }

        /// <summary>
        /// Wraps the data manager load; any exception becomes false, which the caller reads as
        /// "keep the previous data".
        /// </summary>
        private async Task<bool> RefreshUnconfirmedEvents(DateTime start, DateTime end, bool bForceUpdate)
        {
            try
            {
                return await DataController.DataUiManager.Instance.LoadUnconfirmedEventsAsync(start, end, bForceUpdate, false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Newest events first, ordered by their From value.
        /// </summary>
        private SortDescriptor SortDescriptor()
        {
            return new SortDescriptor
            {
                PropertyName = "From",
                Direction = Syncfusion.DataSource.ListSortDirection.Descending
            };
        }

        /// <summary>
        /// Groups by the month and year of From; the key is the month name, a space and the
        /// four-digit year, and the custom comparer decides the order of the groups.
        /// </summary>
        private GroupDescriptor GroupDescriptor()
        {
            return new GroupDescriptor
            {
                PropertyName = "From",
                KeySelector = (object obj) =>
                {
                    var item = obj as Event;
                    // Assumes every item is an Event; an item of another type would make this line
                    // throw.
                    return item.From.ToString("MMMM ") + item.From.Year.ToString();
                },
                Comparer = new Helpers.CustomUnconfirmedEventComparer()
            };
        }

        /// <summary>
        /// Builds one row per event: date and time in the fixed-width columns, then the description
        /// (at most two lines) with a chevron, and a thin separator under the row.
        /// </summary>
        private DataTemplate ItemTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid entry = new Grid()
                {
                    StyleId = "unconfirmedEvents_listViewEntry",
                    AutomationId = "unconfirmedEvents_listViewEntry",
                    Margin = new Thickness(10, 5, 10, 5),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition {Height = GridLength.Auto}
                    }
                };

                // listViewEntry background color
                entry.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // Column widths come from column1 and column2 when each row is created, which is
                // why the size handler rebuilds the template.
                Grid row1 = new Grid()
                {
                    Padding = new Thickness(0, 7, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = column1 },
                        new ColumnDefinition {Width = column2 },
                        new ColumnDefinition {Width = GridLength.Star }
                    }
                };

                Label date = new Label()
                {
                    StyleId = "unconfirmedEvents_listViewEntry_date",
                    AutomationId = "unconfirmedEvents_listViewEntry_date",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };

                // listViewEntry_date text color
                date.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // Bound to the Date property of the Event in the row's binding context.
                date.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Date",
                    Mode = BindingMode.Default
                });

                Label time = new Label()
                {
                    StyleId = "unconfirmedEvents_listViewEntry_time",
                    AutomationId = "unconfirmedEvents_listViewEntry_time",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };

                // listViewEntry_time text color
                time.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                time.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Time",
                    Mode = BindingMode.Default
                });

                Grid row2 = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = GridLength.Star },
                        new ColumnDefinition{ Width = GridLength.Auto }
                    },
                    Margin = new Thickness(0, 0, 0, 5)
                };

                Label descriptionStr = new Label()
                {
                    StyleId = "unconfirmedEvents_listViewEntry_description",
                    AutomationId = "unconfirmedEvents_listViewEntry_description",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                // listViewEntry_description text color
                descriptionStr.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                descriptionStr.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "DescriptionString",
                    Mode = BindingMode.Default
                });

                // The chevron is wrapped in its own grid, held at 16 units high, in the auto-width
                // column to the right of the description.
                Grid arrowGrid = new Grid()
                {
                    HeightRequest = 16
                };
                Image arrow = new Image()
                {
                    StyleId = "unconfirmedEvents_listViewEntry_chevron",
                    AutomationId = "unconfirmedEvents_listViewEntry_chevron",
                    HeightRequest = 16
                };
                // The same icon name is given for light and dark themes.
                arrow.SetOnAppTheme<FileImageSource>(Image.SourceProperty,
                    App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name,
                    App.AppConfiguration.AppStyle.Icons.ChevronRight_Grey.Name);
                arrowGrid.Children.Add(arrow);

                row2.Children.Add(descriptionStr, 0, 0);
                row2.Children.Add(arrowGrid, 1, 0);

                row1.Children.Add(date, 0, 0);
                row1.Children.Add(time, 1, 0);
                // The description row sits inside the third, star-sized column of the first row,
                // taking the width left after date and time.
                row1.Children.Add(row2, 2, 0);

                entry.Children.Add(row1, 0, 0);

                BoxView separator = new BoxView()
                {
                    StyleId = "unconfirmedEvents_listViewEntry_separator",
                    AutomationId = "unconfirmedEvents_listViewEntry_separator",
                    HeightRequest = 1,
                    Opacity = 0.75,
                    Margin = new Thickness(0, 8, 0, 0)
                };

                // listViewEntry_separator background color
                separator.SetAppThemeColor(BoxView.ColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

                // The separator goes in the second row, below the content.
                entry.Children.Add(separator, 0, 1);

                return entry;
            });
        }

        /// <summary>
        /// Header for each month group, bound to the group's Key, which is the month-and-year
        /// string built in GroupDescriptor.
        /// </summary>
        private DataTemplate GroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid groupHeader = new Grid()
                {
                    RowDefinitions = { new RowDefinition() { Height = GridLength.Auto } },
                    BackgroundColor = Color.Transparent
                };
                Label header = new Label()
                {
                    StyleId = "unconfirmedEvents_listView_groupHeader",
                    AutomationId = "unconfirmedEvents_listView_groupHeader",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 15, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                // groupHeader text color
                header.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                header.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Key",
                    Mode = BindingMode.Default
                });

                groupHeader.Children.Add(header);

                return groupHeader;
            });
        }

        /// <summary>
        /// Disposes the list and drops the content; the null check on the grid makes a second call
        /// do nothing.
        /// </summary>
        public void Dispose()
        {
            if (unconfirmedEventsGrid != null)
            {
                listView.Dispose();
                unconfirmedEventsGrid = null;
                Content = null;
            }
        }

        /// <summary>
        /// Forces a reload from the data layer whenever the tab resumes; errors are reported to App
        /// Center.
        /// </summary>
        public async override void OnResume()
        {
            try
            {
                await Refresh(true);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// This view has no content refresh of its own; data reloads go through Refresh.
        /// </summary>
        public override void RefreshContent()
        {
            return;
        }
    }
}
