/*
 * Shows a tab with a grouped list of InstructorDate items loaded through DataUiManager, with a
 * header button for creating new dates, pull-to-refresh, manual load-more, swipe actions and
 * several popups. The constructor only builds the UI and starts fetching maxRange. Refresh, which
 * runs on pull, on resume and after a successful delete, resets the window to timeRange months
 * from start and calls LoadInstructorDates. LoadInstructorDates fills a new collection, binds it
 * to the list and reapplies sorting and month grouping. Load-more widens the same window and
 * reloads it from start. The swipe handlers record selectedItem and itemIndex, which Edit, Delete
 * and the delete popup then read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppTrainer.Configuration;
using AppTrainer.Controls;
using AppTrainer.DataController;
using AppTrainer.Elements.Buttons;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages.PopUps;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Views
{
    /// <summary>
    /// Builds its whole UI in code. Keeps the load window (start, end), the paging flags and the
    /// last swiped item in fields that the loaders, swipe handlers, popups and size handler all
    /// read and write.
    /// </summary>
    public class InstructorDateView : TabContentView, IDisposable
    {
        /// <summary>
        /// Index of the item whose swipe last ended, or -1 while a swipe is in progress or before
        /// any swipe. Edit and Delete only act when it is zero or more.
        /// </summary>
        private int itemIndex = -1;
        private SfListView listView;
        private Grid instructorDatesGrid;
        private SfPullToRefresh pullToRefresh;
        /// <summary>
        /// Widths of the date and time columns in each row. These are the portrait phone values;
        /// the size handler switches both to 165 and 125 in landscape or on tablets, then rebuilds
        /// the row template.
        /// </summary>
        private int column1 = Device.RuntimePlatform == "Android" ? 80 : 85;
        private int column2 = Device.RuntimePlatform == "Android" ? 80 : 85;
        private Grid innerGrid1;
        private Grid innerGrid2;
        private Label noEntries;
        /// <summary>
        /// Starts as an empty grid, but SetupView replaces it with instructorDatesGrid. That way
        /// the iOS padding set in the size handler lands on the grid that holds the header and the
        /// list.
        /// </summary>
        private Grid pullableContent = new Grid();
        private SfPopupLayout popupLayoutDelete;
        private SfPopupLayout popupLayoutDate;
        /// <summary>
        /// Item captured when a swipe ends. Edit, the delete popup content and the delete call all
        /// read it, so it reflects the last swiped row, not the last tapped one.
        /// </summary>
        private InstructorDate selectedItem;
        /// <summary>
        /// Last sequence returned by DataUiManager.InstructorDates. It is only replaced when a
        /// range load reports success, so an unsuccessful load redisplays the previous data. It
        /// stays null until the first successful load assigns it.
        /// </summary>
        private IEnumerable<InstructorDate> data;
        /// <summary>
        /// Collection bound to the list. LoadInstructorDates builds a new one on every load instead
        /// of clearing this one.
        /// </summary>
        private ObservableCollection<InstructorDate> instructorDates = new ObservableCollection<InstructorDate>();
        /// <summary>
        /// First day of the month the view was created in. It is readonly, so the window never
        /// moves forward while the view lives, and every load uses it as the lower bound.
        /// </summary>
        private readonly DateTime start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        /// <summary>
        /// Upper bound of the loaded window. Refresh sets it to start plus timeRange months minus
        /// one day, and each load-more pushes it out by the same step.
        /// </summary>
        private DateTime end;
        /// <summary>
        /// Returned by CanLoadMoreItems, so it decides whether the list offers its manual load-more
        /// command.
        /// </summary>
        private bool loadMore = true;
        /// <summary>
        /// Step in months by which the window grows. With start on the 1st of March, 13 months
        /// gives the 1st of April a year later, and minus one day ends the window on the 31st of
        /// March.
        /// </summary>
        private readonly int timeRange = 13;
        /// <summary>
        /// True until the first load-more after a refresh; while it is true, the scroll position is
        /// not restored.
        /// </summary>
        private bool loadFirstTime = true;
        /// <summary>
        /// Period received from DataUiManager, used as a count of weeks (multiplied by 7) for the
        /// load-more limit and in DateNotVisible. It is 0 until SetMaxRange's await first
        /// completes.
        /// </summary>
        private int maxRange;
        private CustomTabbedView _parent;

        /// <summary>
        /// Only hands off to SetupView, which also stores parent.
        /// </summary>
        public InstructorDateView (CustomTabbedView parent)
        {
            SetupView(parent);
        }

        /// <summary>
        /// Builds the visual tree. A two-row grid holds the header with the add button in row 0,
        /// and both the empty-state label and the list in row 1. That grid is wrapped in the
        /// pull-to-refresh control, which becomes Content. No data is loaded here, and the list
        /// starts hidden until a load runs.
        /// </summary>
        private void SetupView(CustomTabbedView parent)
        {
            // Fire-and-forget: SetMaxRange is async void, so the period is fetched in the
            // background and maxRange may still be 0 when the first load finishes.
            SetMaxRange();

            _parent = parent;
            // StyleId and AutomationId carry the same identifier, here and on most elements below.
            StyleId = "instructorDates_view";
            AutomationId = "instructorDates_view";
            Title = AppResources.instructordates;
            // Every color in this view is set with SetAppThemeColor from the light and dark
            // configuration, so it follows the system theme without further code.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            Margin = new Thickness(10, 5, 10, 5);
            // Values that depend on orientation, display height and size category are set in this
            // handler rather than here. That way they are recalculated on every resize, including
            // rotation.
            SizeChanged += InstructorDateView_SizeChanged;

            // Both rows are Auto height. Row 0 holds the header, and row 1 is shared by noEntries
            // and listView.
            instructorDatesGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    }
                },
                BackgroundColor = Color.Transparent
            };

            // Empty-state label, hidden at first. LoadInstructorDates switches its text between
            // the no-dates message and the loading-error message.
            noEntries = new Label()
            {
                Text = AppResources.no_dates,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false
            };

            noEntries.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));

            var gridHeader = new Grid
            {
                StyleId = "instructorDates_gridHeader",
                AutomationId = "instructorDates_gridHeader",
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0, 15, 0, 15)
            };

            gridHeader.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.BackgroundColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.BackgroundColor));

            var addButton = new eSDefaultButton()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = AppResources.instructordate_new,
                CustomLabelMargin = new Thickness(20, 0, 20, 0),
                Command = new Command(() =>
                {
                    // The popup object is not kept; it is given this view, whose public Refresh
                    // and DateNotVisible methods are reachable from it.
                    _ = new CreateInstructorDatePopUp(this);
                })
            };

            // Clears the button's custom margin on iOS only; other platforms keep the button's own
            // default.
            if(Device.RuntimePlatform == Device.iOS)
            {
                addButton.CustomMargin = new Thickness(0, 0, 0, 0);
            }

            gridHeader.Children.Add(addButton, 0, 0);

            // Load-more is manual, so LoadMoreItemsAsync only runs through the list's command when
            // CanLoadMoreItems returns true. Rows can be swiped right to reveal the edit and
            // delete template, 120 units wide at first; the size handler adjusts that width on
            // Android.
            listView = new SfListView()
            {
                StyleId = "instructorDates_listView",
                AutomationId = "instructorDates_listView",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = ItemTemplate(),
                LayoutManager = new GridLayout
                {
                    SpanCount = 1
                },
                Margin = new Thickness(0, 0, 0, 15),
                IsVisible = false,
                AllowSwiping = true,
                SwipeOffset = 120,
                RightSwipeTemplate = RightSwipeTemplate(),
                LoadMoreOption = LoadMoreOption.Manual,
                LoadMoreCommand = new Command<object>(LoadMoreItemsAsync, CanLoadMoreItems),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                GroupHeaderTemplate = GroupHeaderTemplate(),
                AllowGroupExpandCollapse = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            listView.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            // These handlers keep itemIndex and selectedItem in step with the row the user swiped,
            // which Edit and Delete rely on.
            listView.SwipeStarted += ListView_SwipeStarted;
            listView.SwipeEnded += ListView_SwipeEnded;
            listView.Swiping += ListView_Swiping;
            // Tapping a row opens the update popup directly, without going through the swipe
            // state.
            listView.ItemTapped += ListView_ItemTapped;

            // Replaces the placeholder grid, so the size handler pads the same grid that the
            // pull-to-refresh control wraps.
            pullableContent = instructorDatesGrid;
            // The refresh indicator area is 50 by 50 units, and Push moves the content down while
            // the indicator shows.
            pullToRefresh = new SfPullToRefresh
            {
                StyleId = "instructorDates_pullToRefresh",
                AutomationId = "instructorDates_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.Push,
                IsRefreshing = false,
                PullableContent = pullableContent
            };
            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // A pull gesture runs the same Refresh as OnResume and a successful delete.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            instructorDatesGrid.Children.Add(gridHeader, 0, 0);
            instructorDatesGrid.Children.Add(noEntries, 0, 1);
            // noEntries and listView share row 1; LoadInstructorDates toggles their visibility so
            // that only one of them shows.
            instructorDatesGrid.Children.Add(listView, 0, 1);

            // The pull-to-refresh control is the root, so clearing Content in Dispose detaches the
            // whole tree.
            Content = pullToRefresh;
        }

        /// <summary>
        /// Recomputes values that depend on platform, orientation, display height and the size
        /// category reported by IDeviceSettings. It then rebuilds the row template and resizes any
        /// popup already created. Runs on every size change of this view.
        /// </summary>
        private void InstructorDateView_SizeChanged(object sender, EventArgs e)
        {
            // On iOS, landscape on a frameless phone gets 30 units of left padding, and portrait
            // always clears it. Landscape on a tablet or a framed phone leaves whatever padding
            // was already there.
            if (Device.RuntimePlatform == "iOS")
            {
                if(pullableContent != null)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        if (DependencyService.Get<IDeviceSettings>().Frameless())
                        {
                            if (Device.Idiom != TargetIdiom.Tablet)
                            {
                                pullableContent.Padding = new Thickness(30, 0, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        pullableContent.Padding = new Thickness(0, 0, 0, 0);
                    }
                }
            }

            // Only the numeric thresholds of this category are used below, for the swipe width on
            // Android.
            var size = DependencyService.Get<IDeviceSettings>().SizeCategory();
            if (Device.RuntimePlatform == Device.Android)
            {
                // Swipe width grows with the category: up to 3 gives 120, and 4 gives 120 + 20 ×
                // max(0, 1) = 140. Then 5 gives 120 + 20 × 3 = 180, 6 gives 240, 7 gives 300, and
                // 8 or more stay at 300.
                if (size < 4)
                {
                    listView.SwipeOffset = 120;
                }
                else if (size > 3 && size < 8)
                {
                    listView.SwipeOffset = 120 + (20 * Math.Max(3 * (size - 4), 1));
                }
                else
                {
                    listView.SwipeOffset = 300;
                }

                // Android sets 150 units of top margin for the empty-state label when the page
                // height is at most 630, and 200 otherwise.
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
                // Other platforms use 200 up to a page height of 670, 225 between 670 and 800, and
                // 275 above 800.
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

            // The wider columns are used in landscape on any device, and in any orientation on a
            // tablet.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape ||
                Device.Idiom == TargetIdiom.Tablet)
            {
                column1 = 165;
                column2 = 125;
            }
            else
            {
                column1 = Device.RuntimePlatform == Device.Android ? 80 : 85;
                column2 = Device.RuntimePlatform == Device.Android ? 80 : 85;
            }

            // The template lambda reads column1 and column2 each time it builds a row. Assigning a
            // fresh template makes the list build its rows again with the new widths.
            listView.ItemTemplate = ItemTemplate();

            // Only phones resize an existing delete popup: 600 by 250 in landscape and 300 by 200
            // in portrait. Tablets keep the 400 width set in Delete.
            if (popupLayoutDelete != null)
            {
                if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    popupLayoutDelete.PopupView.HeightRequest = 250;
                    popupLayoutDelete.PopupView.WidthRequest = 600;
                }
                else if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    popupLayoutDelete.PopupView.HeightRequest = 200;
                    popupLayoutDelete.PopupView.WidthRequest = 300;
                }
            }

            // Same rule for the out-of-range popup, but with a landscape height of 300 instead of
            // 250.
            if (popupLayoutDate != null)
            {
                if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    popupLayoutDate.PopupView.HeightRequest = 300;
                    popupLayoutDate.PopupView.WidthRequest = 600;
                }
                else if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    popupLayoutDate.PopupView.HeightRequest = 200;
                    popupLayoutDate.PopupView.WidthRequest = 300;
                }
            }
        }

        /// <summary>
        /// Fetches the period stored in maxRange. Any exception is reported to App Center and
        /// leaves maxRange at its previous value. Because the method is async void, callers cannot
        /// await it, and the value may arrive after the load that follows the call.
        /// </summary>
        private async void SetMaxRange()
        {
            try
            {
                maxRange = await DataUiManager.Instance.GetInstructorDatesPeriod();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Ignores a null e. Otherwise the tapped item is cast with as (null for any other type)
        /// and handed to the update popup, with the same argument 1 that Edit uses.
        /// </summary>
        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e == null) { return; }

            InstructorDate instDate = e.ItemData as InstructorDate;
            new UpdateInstructorDatePopUp(this, instDate, 1);
        }

        /// <summary>
        /// Asks DataUiManager to load the start–end window, rereads the items on success, and
        /// copies them into a new collection bound to the list. Sorting and grouping are then
        /// reapplied. Every exception is reported to App Center and swallowed, so callers such as
        /// Refresh always continue.
        /// </summary>
        private async Task LoadInstructorDates(DateTime start, DateTime end, bool bForceUpdate)
        {
            try
            {
                await RefreshInstructorDates(start, end, bForceUpdate);
                // Only when the range load reports success is data reread for start and the list
                // detached from the old collection. An unsuccessful load keeps the previous data.
                if (await RefreshInstructorDates(start, end, bForceUpdate))
                {
                    data = DataUiManager.Instance.InstructorDates(start);
                    listView.ItemsSource = null;
                }

                // A new collection is built instead of clearing the old one, and it is assigned to
                // ItemsSource below.
                instructorDates = new ObservableCollection<InstructorDate>();

                // data stays null until a successful load assigns it, and that case shows the
                // loading-error text. An empty sequence shows the no-dates text instead.
                if (data != null)
                {
                    foreach (InstructorDate item in data.ToList())
                    {
                        instructorDates.Add(item);
                    }

                    // With at least one item the list shows and the label hides; with none, the
                    // reverse.
                    if (instructorDates.Count != 0)
                    {
                        listView.IsVisible = true;
                        noEntries.IsVisible = false;
                    }
                    else
                    {
                        noEntries.Text = AppResources.no_dates;
                        listView.IsVisible = false;
                        noEntries.IsVisible = true;
                    }
                }
                else
                {
                    noEntries.Text = AppResources.ErrorWhileLoading;
                    listView.IsVisible = false;
                    noEntries.IsVisible = true;
                }

                // Bound in every path, including the error path, where the new collection is
                // empty.
                listView.ItemsSource = instructorDates;

                // Clearing before adding keeps exactly one sort descriptor and one group
                // descriptor, although this method runs on every refresh and load-more.
                listView.DataSource.SortDescriptors.Clear();
                listView.DataSource.GroupDescriptors.Clear();

                listView.DataSource.SortDescriptors.Add(SortDescriptor());
                listView.DataSource.GroupDescriptors.Add(GroupDescriptor());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Predicate for LoadMoreCommand; returning loadMore lets the list stop offering load-more
        /// once the loop below turns it off.
        /// </summary>
        private bool CanLoadMoreItems(object arg)
        {
            return loadMore;
        }

        /// <summary>
        /// Extends end by another timeRange step and reloads the whole window from start, not just
        /// the new months. It restores the previous scroll offset, except on the first load after a
        /// refresh, then recomputes loadMore. Exceptions are reported to App Center.
        /// </summary>
        private async void LoadMoreItemsAsync(object obj)
        {
            try
            {
                // IsBusy shows the list's busy state while the reload runs.
                listView.IsBusy = true;
                // Count and scroll offset are taken before the reload, because LoadInstructorDates
                // replaces the bound collection.
                int countBefore = instructorDates.Count();
                double scrolledTo = listView.GetScrollView().ScrollY;
                // The step is applied to the current end. For an end on the 31st of March,
                // AddMonths(13) clamps to the 30th of April a year later, and minus one day gives
                // the 29th of April.
                end = end.AddMonths(timeRange).AddDays(-1);
                await LoadInstructorDates(start, end, true);

                // Returns to the saved offset without animation after the items were replaced.
                if (!loadFirstTime)
                {
                    listView.ScrollTo(scrolledTo, false);
                }

                loadFirstTime = false;
                // Whole months from start to end; the day of the month is ignored.
                var monthDifference = 12 * (end.Year - start.Year) + (end.Month - start.Month);
                // More months are offered while the last load added items, or while the loaded
                // span is still inside maxRange weeks from start. Example: start 1 Jan 2024, end
                // 27 Feb 2026 gives 12 * 2 + (2 - 1) = 25 months, and that is compared with start
                // plus maxRange * 7 days.
                loadMore = countBefore != instructorDates.Count() || DateTime.Compare(start.AddMonths(monthDifference), start.AddDays(maxRange * 7)) <= 0;
                // Cleared only after loadMore is recomputed.
                listView.IsBusy = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Opens the update popup for the item saved at the end of the last swipe. The swipe view
        /// is always closed afterwards, even when no index was recorded.
        /// </summary>
        private void Edit()
        {
            if (itemIndex >= 0)
            {
                new UpdateInstructorDatePopUp(this, selectedItem, 1);
            }
            listView.ResetSwipe(false);
        }

        /// <summary>
        /// Builds and shows a confirmation popup for selectedItem: a one-line title header, content
        /// from GetDeleteTemplate, and a footer with Cancel and OK. Nothing happens when itemIndex
        /// is negative. A new popup is created on every call and stored so the size handler can
        /// resize it.
        /// </summary>
        private void Delete()
        {
            if (itemIndex >= 0)
            {
                popupLayoutDelete = new SfPopupLayout
                {
                    HeightRequest = 200,
                };

                // Tablets get a fixed width of 400; on phones the size handler sets the size, but
                // only on a later size change.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    popupLayoutDelete.PopupView.WidthRequest = 400;
                }

                int size = DependencyService.Get<IDeviceSettings>().SizeCategory();
                // The header grows by 10 units for each category step above 3. Category 5 gives 45
                // + 2 × 10 = 65, while 3 or lower stays at 45.
                popupLayoutDelete.PopupView.HeaderHeight = 45 + (Math.Max((size - 3), 0) * 10);
                popupLayoutDelete.PopupView.ShowFooter = true;
                popupLayoutDelete.PopupView.ShowCloseButton = false;
                popupLayoutDelete.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
                popupLayoutDelete.PopupView.PopupStyle.OverlayOpacity = 0.7;
                popupLayoutDelete.PopupView.AnimationMode = AnimationMode.None;
                popupLayoutDelete.PopupView.AppearanceMode = AppearanceMode.TwoButton;
                var footerTemplate = new DataTemplate(() =>
                {
                    var footerGrid = new Grid
                    {
                        StyleId = "instructorDates_delete_popup_footer",
                        AutomationId = "instructorDates_delete_popup_footer",
                        RowDefinitions =
                        {
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            }
                        }
                    };
                    footerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                    var footerNO = new eSDefaultButton()
                    {
                        Text = AppResources.Cancel,
                        HasBorder = false,
                        Command = new Command(() =>
                        {
                            // Cancel only closes the popup and the swipe view; no data changes.
                            popupLayoutDelete.Dismiss();
                            listView.ResetSwipe(false);
                        })
                    };

                    var footerDelete = new eSDefaultButton()
                    {
                        Text = AppResources.Ok,
                        HasBorder = false,
                        Command = new Command(async () =>
                        {
                            // The popup and the swipe view close before the delete call is
                            // awaited.
                            popupLayoutDelete.Dismiss();
                            listView.ResetSwipe(false);

                            // The Key of the swiped item identifies what is deleted. Only a true
                            // result triggers Refresh, so an unsuccessful delete leaves the list
                            // as it was, with no message shown here.
                            if (await DataUiManager.Instance.DeleteInstructorDate(selectedItem.Key))
                            {
                                await Refresh();
                            }
                        })
                    };

                    // On iOS the custom margins are cleared, leaving a 1-unit top margin on OK
                    // only.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        footerNO.CustomMargin = new Thickness(0);
                        footerDelete.CustomMargin = new Thickness(0, 1, 0, 0);
                    }

                    // Cancel goes in column 0 and OK in column 1.
                    footerGrid.Children.Add(footerNO, 0, 0);
                    footerGrid.Children.Add(footerDelete, 1, 0);

                    return footerGrid;
                });

                popupLayoutDelete.PopupView.FooterTemplate = footerTemplate;

                //Header
                var headerTemplate = new DataTemplate(() =>
                {
                    var headergrid = new Grid
                    {
                        Padding = new Thickness(15, 10, 15, 0),
                        RowDefinitions =
                        {
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            }
                        }
                    };
                    headergrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                    var label = new Label
                    {
                        StyleId = "instructorDates_delete_popup_header",
                        AutomationId = "instructorDates_delete_popup_header",
                        Text = AppResources.instructordate_delete,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                    label.SetAppThemeColor(Label.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                    headergrid.Children.Add(label, 0, 0);

                    return headergrid;
                });

                //Content
                popupLayoutDelete.PopupView.HeaderTemplate = headerTemplate;

                // The template reads selectedItem when the popup builds its content, so it shows
                // the item captured by the last SwipeEnded.
                var contentTemplate = GetDeleteTemplate();

                popupLayoutDelete.PopupView.ContentTemplate = contentTemplate;
                popupLayoutDelete.Show();
            }
        }

        /// <summary>
        /// Template for the delete popup body: an intro line and the item's description. Items not
        /// in a series also get their date, and their time when present. The grid is wrapped in a
        /// ScrollView, so its rows can scroll inside the popup's requested height.
        /// </summary>
        private DataTemplate GetDeleteTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(20, 10, 20, 0),
                    RowDefinitions =
                        {
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            }
                        }
                };
                grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var label = new Label
                {
                    StyleId = "instructorDates_delete_popup_content_intro",
                    AutomationId = "instructorDates_delete_popup_content_intro",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                };
                label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                grid.Children.Add(label, 0, 0);

                var descLabel = new Label
                {
                    StyleId = "instructorDates_delete_popup_content_description",
                    AutomationId = "instructorDates_delete_popup_content_description",
                    Text = selectedItem.DescriptionString,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                descLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                grid.Children.Add(descLabel, 0, 1);

                // Series items get the series intro and no date line. Single items get the plain
                // intro and a third row with their date.
                if (selectedItem.InSeries)
                {
                    label.Text = AppResources.instructordate_delete_series_intro;
                }
                else
                {
                    label.Text = AppResources.instructordate_delete_intro;
                    var dateLabel = new Label
                    {
                        StyleId = "instructorDates_delete_popup_content_date",
                        AutomationId = "instructorDates_delete_popup_content_date",
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    };
                    dateLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                    // The time is appended after a comma only when it is non-empty: Date D and
                    // Time T give "D, T", and an empty Time gives "D".
                    dateLabel.Text = string.IsNullOrEmpty(selectedItem.Time) ? selectedItem.Date : selectedItem.Date + ", " + selectedItem.Time;
                    grid.Children.Add(dateLabel, 0, 2);
                }

                return new ScrollView
                {
                    Content = grid
                };
            });
        }

        /// <summary>
        /// Shows an informational popup when referenceDate is later than now plus maxRange weeks.
        /// Null, or a date on or before that limit, shows nothing. For example, maxRange 4 puts the
        /// limit 28 days from now, so a date 30 days ahead opens the popup.
        /// </summary>
        public void DateNotVisible(DateTime? referenceDate)
        {
            if (referenceDate.HasValue)
            {
                // Compare is negative only when the limit is earlier than referenceDate. The limit
                // is measured from DateTime.Now, not from start, and equals now while maxRange is
                // still 0.
                if (DateTime.Compare(DateTime.Now.AddDays(maxRange * 7), referenceDate.Value) < 0)
                {

                    // A new popup is created on each call and kept in popupLayoutDate, so the size
                    // handler can resize it on phones.
                    popupLayoutDate = new SfPopupLayout();

                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        popupLayoutDate.PopupView.WidthRequest = 400;
                    }

                    int size = DependencyService.Get<IDeviceSettings>().SizeCategory();
                    popupLayoutDate.PopupView.HeaderHeight = 45 + (Math.Max((size - 3), 0) * 10);
                    // Full screen with 200 units of top and bottom padding, no header and no close
                    // button; the OK footer button dismisses it.
                    popupLayoutDate.Padding = new Thickness(20, 200, 20, 200);
                    popupLayoutDate.PopupView.IsFullScreen = true;
                    popupLayoutDate.PopupView.ShowFooter = true;
                    popupLayoutDate.PopupView.ShowHeader = false;
                    popupLayoutDate.PopupView.ShowCloseButton = false;
                    popupLayoutDate.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
                    popupLayoutDate.PopupView.PopupStyle.OverlayOpacity = 0.7;
                    popupLayoutDate.PopupView.AnimationMode = AnimationMode.None;
                    popupLayoutDate.PopupView.AppearanceMode = AppearanceMode.OneButton;
                    //Footer
                    var footerTemplate = new DataTemplate(() =>
                    {
                        var footerGrid = new Grid
                        {
                            StyleId = "instructorDates_delete_popup_footer",
                            AutomationId = "instructorDates_delete_popup_footer",
                            RowDefinitions =
                            {
                                new RowDefinition
                                {
                                    Height = GridLength.Auto
                                }
                            }
                        };
                        footerGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                        var footerOk = new eSDefaultButton
                        {
                            Text = AppResources.Ok,
                            TransparentBackground = true,
                            HasBorder = false,
                            Command = new Command(() =>
                            {
                                popupLayoutDate.Dismiss();
                            })
                        };

                        if (Device.RuntimePlatform == "iOS")
                        {
                            footerOk.CustomMargin = new Thickness(0);
                        }

                        footerGrid.Children.Add(footerOk);

                        return footerGrid;
                    });

                    popupLayoutDate.PopupView.FooterTemplate = footerTemplate;

                    //Content
                    var contentTemplate = new DataTemplate(() =>
                    {
                        var grid = new Grid
                        {
                            BackgroundColor = Color.Transparent,
                            Padding = new Thickness(20, 50, 20, 0)
                        };
                        grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                        var label = new Label
                        {
                            StyleId = "instructorDates_notVisible_popup_content",
                            AutomationId = "instructorDates_notVisible_popup_content",
                            BackgroundColor = Color.Transparent,
                            Text = AppResources.instructordate_not_visible,
                            VerticalOptions = LayoutOptions.Center
                        };
                        label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                        grid.Children.Add(label, 0, 0);
                        return grid;
                    });

                    popupLayoutDate.PopupView.ContentTemplate = contentTemplate;
                    popupLayoutDate.Show();
                }
            }
        }

        /// <summary>
        /// Handler for the pull gesture. Refresh turns the indicator off itself at its end, and any
        /// exception is reported to App Center.
        /// </summary>
        public async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            try
            {
                await Refresh();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Resets the window to its first step and reloads it, then re-enables load-more and scroll
        /// restoration for the next page. It is awaited by the pull handler, OnResume and the
        /// delete popup's OK command.
        /// </summary>
        public async Task Refresh()
        {
            // Showing the indicator here covers refreshes that do not come from a pull, such as
            // resume and delete.
            pullToRefresh.IsRefreshing = true;
            // Starts fetching maxRange again without waiting; the load-more limit uses whatever
            // value has arrived by the time it is next computed.
            SetMaxRange();
            // With start on the 1st of March, end becomes the 31st of March a year later; any
            // months added by load-more are dropped.
            end = start.AddMonths(timeRange).AddDays(-1);
            await LoadInstructorDates(start, end, true);
            // Set after the load, so the list offers load-more again even if the previous window
            // had turned it off.
            loadMore = true;
            loadFirstTime = true;
            pullToRefresh.IsRefreshing = false;
        }

        /// <summary>
        /// Wraps the DataUiManager range load so that any exception becomes false, which
        /// LoadInstructorDates handles like an unsuccessful load. bForceUpdate and the final false
        /// are passed through unchanged.
        /// </summary>
        private async Task<bool> RefreshInstructorDates(DateTime start, DateTime end, bool bForceUpdate)
        {
            try
            {
                return await DataUiManager.Instance.LoadInstructorDatesAsync(start, end, bForceUpdate, false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only for the item at index 1, the event is marked handled once its offset passes 70.
        /// Other items swipe up to SwipeOffset.
        /// </summary>
        private void ListView_Swiping(object sender, SwipingEventArgs e)
        {
            if (e.ItemIndex == 1 && e.SwipeOffSet > 70)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the recorded index when a new swipe begins, so Edit and Delete do nothing until
        /// that swipe ends.
        /// </summary>
        private void ListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            itemIndex = -1;
        }

        /// <summary>
        /// Records the row whose swipe finished. ItemData is cast directly, so an item of another
        /// type would throw here.
        /// </summary>
        private void ListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            itemIndex = e.ItemIndex;
            selectedItem = (InstructorDate)e.ItemData;
        }

        /// <summary>
        /// Runs when innerGrid1's binding context changes. It removes tap recognizers from the edit
        /// grid that holds innerGrid1 and adds one that calls Edit. innerGrid1 is the field that
        /// every run of RightSwipeTemplate overwrites, so it refers to the most recently built edit
        /// grid.
        /// </summary>
        private void EditImage_BindingContextChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < (innerGrid1.Parent as View).GestureRecognizers.Count; i++)
            {
                (innerGrid1.Parent as View).GestureRecognizers.RemoveAt(i);
            }

            (innerGrid1.Parent as View).GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(Edit)
            });
        }

        /// <summary>
        /// Delete-side counterpart, subscribed on deleteImage rather than innerGrid2. It works on
        /// the parent of the innerGrid2 field, the delete grid, and adds a tap recognizer that
        /// calls Delete.
        /// </summary>
        private void DeleteImage_BindingContextChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < (innerGrid2.Parent as View).GestureRecognizers.Count; i++)
            {
                (innerGrid2.Parent as View).GestureRecognizers.RemoveAt(i);
            }
            (innerGrid2.Parent as View).GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(Delete)
            });
        }

        /// <summary>
        /// Rows are sorted ascending by their From property.
        /// </summary>
        private SortDescriptor SortDescriptor()
        {
            var sortDescriptor = new SortDescriptor
            {
                PropertyName = "From",
                Direction = ListSortDirection.Ascending,
            };

            return sortDescriptor;
        }

        /// <summary>
        /// Groups rows by the month and year of From. The key is the month name in the current
        /// culture, a space, then the year, and the group header shows it through its Key binding.
        /// CustomInstructorDateComparer is set as the group comparer.
        /// </summary>
        private GroupDescriptor GroupDescriptor()
        {
            var groupDescriptor = new GroupDescriptor()
            {
                PropertyName = "From",
                KeySelector = (object obj1) =>
                {
                    // The list's source is an InstructorDate collection, so the as cast yields the
                    // item itself.
                    var property = (obj1 as InstructorDate);
                    return property.From.ToString("MMMM ") + property.From.Year.ToString();
                },
                Comparer = new CustomInstructorDateComparer()
            };
            return groupDescriptor;
        }

        /// <summary>
        /// Builds one list row: date, time and description in three columns, a series icon beside
        /// the description when InSeries is true, and a thin separator below. Column widths come
        /// from column1 and column2 at the moment each row is built.
        /// </summary>
        private DataTemplate ItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var mainGrid = new Grid
                {
                    StyleId = "instructorDates_listViewEntry",
                    AutomationId = "instructorDates_listViewEntry",
                    Margin = new Thickness(10, 5, 10, 5),
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    }
                };
                mainGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                var grid = new Grid
                {
                    Padding = new Thickness(0, 7, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            // These widths are read when the row is built, not bound, which is why
                            // the size handler assigns a new template.
                            Width = column1
                        },
                        new ColumnDefinition
                        {
                            Width = column2
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Star
                        }
                    }
                };

                var date = new Label
                {
                    StyleId = "instructorDates_listViewEntry_date",
                    AutomationId = "instructorDates_listViewEntry_date",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };
                date.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // Date, Time and DescriptionString are bound by name and shown as the item
                // supplies them; this template does no formatting.
                date.SetBinding(Label.TextProperty, "Date", BindingMode.Default);

                var time = new Label
                {
                    StyleId = "instructorDates_listViewEntry_time",
                    AutomationId = "instructorDates_listViewEntry_time",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };
                time.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                time.SetBinding(Label.TextProperty, "Time", BindingMode.Default);

                var descGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                       new ColumnDefinition
                       {
                           Width = GridLength.Star
                       },
                       new ColumnDefinition
                       {
                           Width = GridLength.Auto
                       }
                    },
                    Margin = new Thickness(0, 0, 0, 5)
                };

                // One line with tail truncation, so a long description cannot push the series icon
                // out of its Auto column.
                var description = new Label
                {
                    StyleId = "instructorDates_listViewEntry_description",
                    AutomationId = "instructorDates_listViewEntry_description",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                description.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                description.SetBinding(Label.TextProperty, "DescriptionString", BindingMode.Default);

                var inSeriesGrid = new Grid
                {
                    HeightRequest = 16
                };

                var inSeries = new Image
                {
                    StyleId = "instructorDates_listViewEntry_inSeries",
                    AutomationId = "instructorDates_listViewEntry_inSeries",
                    HeightRequest = 16
                };

                // The same icon is used for the light and the dark theme.
                inSeries.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.InSeries_Black.Name, App.AppConfiguration.AppStyle.Icons.InSeries_Black.Name);
                // Visibility is bound on the grid around the icon, so the icon and its 16-unit
                // slot hide together.
                inSeriesGrid.SetBinding(VisualElement.IsVisibleProperty, "InSeries", BindingMode.Default);
                inSeriesGrid.Children.Add(inSeries);

                descGrid.Children.Add(description, 0, 0);
                descGrid.Children.Add(inSeriesGrid, 1, 0);

                grid.Children.Add(date, 0, 0);
                grid.Children.Add(time, 1, 0);
                grid.Children.Add(descGrid, 2, 0);

                mainGrid.Children.Add(grid, 0, 0);

                // A 1-unit separator at 75% opacity sits in row 1 under each entry.
                var separator = new BoxView
                {
                    StyleId = "instructorDates_listViewEntry_separator",
                    AutomationId = "instructorDates_listViewEntry_separator",
                    HeightRequest = 1,
                    Opacity = 0.75,
                    Margin = new Thickness(0, 8, 0, 0)
                };
                separator.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

                mainGrid.Children.Add(separator, 0, 1);

                return mainGrid;
            });
        }

        /// <summary>
        /// Builds the area revealed by a right swipe: an edit cell and a delete cell side by side,
        /// each an icon over a label. Taps are wired up later through the BindingContextChanged
        /// handlers, not here.
        /// </summary>
        private DataTemplate RightSwipeTemplate()
        {
            return new DataTemplate(() =>
            {
                var rightGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 5)
                };

                var editGrid = new Grid
                {
                    StyleId = "instructorDates_listViewEntry_edit",
                    AutomationId = "instructorDates_listViewEntry_edit",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 6, 0, 6)
                };
                editGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Edit.BackgroundColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Edit.BackgroundColor));

                // Stored in the field so that EditImage_BindingContextChanged can reach this
                // grid's parent.
                innerGrid1 = new Grid
                {
                    Padding = new Thickness(2, 0, 2, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    }
                };
                var editText = new Label
                {
                    StyleId = "instructorDates_listViewEntry_edit_label",
                    AutomationId = "instructorDates_listViewEntry_edit_label",
                    Text = AppResources.edit,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                editText.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Edit.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Edit.Color));

                var editImage = new Image
                {
                    StyleId = "instructorDates_listViewEntry_edit_image",
                    AutomationId = "instructorDates_listViewEntry_edit_image",
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 18,
                    WidthRequest = 18
                };
                editImage.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.Edit_White.Name, App.AppConfiguration.AppStyle.Icons.Edit_White.Name);
                // The edit handler is subscribed on innerGrid1 itself.
                innerGrid1.BindingContextChanged += EditImage_BindingContextChanged;
                innerGrid1.Children.Add(editImage, 0, 0);
                innerGrid1.Children.Add(editText, 0, 1);

                editGrid.Children.Add(innerGrid1);

                var deleteGrid = new Grid
                {
                    StyleId = "instructorDates_listViewEntry_delete",
                    AutomationId = "instructorDates_listViewEntry_delete",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(0, 6, 0, 6)
                };
                deleteGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Delete.BackgroundColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Delete.BackgroundColor));
                // Stored in the field so that DeleteImage_BindingContextChanged can reach this
                // grid's parent.
                innerGrid2 = new Grid
                {
                    Padding = new Thickness(2, 0, 2, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    }
                };
                var deleteText = new Label
                {
                    StyleId = "instructorDates_listViewEntry_delete_label",
                    AutomationId = "instructorDates_listViewEntry_delete_label",
                    Text = AppResources.delete,
                    TextColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Delete.Color),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                deleteText.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Delete.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Delete.Color));

                var deleteImage = new Image
                {
                    StyleId = "instructorDates_listViewEntry_delete_image",
                    AutomationId = "instructorDates_listViewEntry_delete_image",
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 18,
                    WidthRequest = 18
                };
                deleteImage.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.Delete_White.Name,
                                          App.AppConfiguration.AppStyle.Icons.Delete_White.Name);
                // On the delete side the handler is subscribed on the image, not on innerGrid2.
                deleteImage.BindingContextChanged += DeleteImage_BindingContextChanged;
                innerGrid2.Children.Add(deleteImage, 0, 0);
                innerGrid2.Children.Add(deleteText, 0, 1);

                deleteGrid.Children.Add(innerGrid2);

                // Edit goes in column 0 and delete in column 1.
                rightGrid.Children.Add(editGrid);
                rightGrid.Children.Add(deleteGrid, 1, 0);

                return rightGrid;
            });
        }

        /// <summary>
        /// Group header: a bold single-line label bound to the group's Key, the month-and-year
        /// string built in GroupDescriptor.
        /// </summary>
        private DataTemplate GroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var headergrid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    }
                };

                var labelName = new Label
                {
                    StyleId = "instructorDates_listView_groupHeader",
                    AutomationId = "instructorDates_listView_groupHeader",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 15, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                labelName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                labelName.SetBinding(Label.TextProperty, "Key", BindingMode.Default);
                headergrid.Children.Add(labelName);

                return headergrid;
            });
        }

        /// <summary>
        /// Disposes the list and detaches the content. Setting instructorDatesGrid to null marks
        /// the view as disposed, so later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (instructorDatesGrid != null)
            {
                listView.Dispose();
                instructorDatesGrid = null;
                Content = null;
            }
        }

        /// <summary>
        /// Reloads the list each time the tab resumes, reporting any exception to App Center.
        /// </summary>
        public override async void OnResume()
        {
            try
            {
                await Refresh();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Does nothing; reloading happens through OnResume, pull-to-refresh and a successful
        /// delete.
        /// </summary>
        public override void RefreshContent()
        {
        }
    }
}
