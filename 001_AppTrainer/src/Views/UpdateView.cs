/*
 * Shows a tab listing user log entries from the Akavache UserAccount cache, newest first and
 * capped at 50, in a single-column Syncfusion list, with a centered placeholder label when there
 * are none. RefreshUpdates fills the shared data field from the cache. LoadUpdates copies that
 * snapshot into the updates list bound to the list view and decides which of the two overlapping
 * controls is visible. OnResume reloads the list, then rewrites every cached entry with IsRead set
 * and flushes. Tapping an entry routes by its type either to an appointment detail page or to
 * another tab of the parent view, and size changes reposition the placeholder by platform and
 * orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using AppTrainer.Configuration;
using AppTrainer.DataController;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages.Appointment;
using AppTrainer.VOs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Views
{
    /// <summary>
    /// Tab content hosted inside a CustomTabbedView; Dispose releases the list view and clears the
    /// content.
    /// </summary>
    public class UpdateView : TabContentView, IDisposable
    {
        /// <summary>
        /// Container whose SwitchContentView is used by the tap handler to jump to the calendar,
        /// message and instructor-date tabs.
        /// </summary>
        readonly CustomTabbedView _parent;

        /// <summary>
        /// Root layout; Dispose sets it to null, and its null check there makes a second Dispose
        /// call skip the teardown.
        /// </summary>
        Grid updatesGrid;

        readonly SfPullToRefresh pullToRefresh;
        readonly SfListView listView;
        readonly Label noEntries;

        /// <summary>
        /// Latest snapshot written by RefreshUpdates: at most 50 entries, newest first. It stays
        /// null until a refresh succeeds, and LoadUpdates tolerates that by binding an empty list.
        /// </summary>
        List<UserLogEntry> data;

        /// <summary>
        /// The one list instance bound as ItemsSource; LoadUpdates clears and refills this same
        /// object instead of creating a new one.
        /// </summary>
        readonly List<UserLogEntry> updates = new List<UserLogEntry>();

        public UpdateView(CustomTabbedView parent)
        {
            StyleId = "update_page";
            AutomationId = "update_page";
            Title = AppResources.Updates;
            BackgroundColor = Color.Transparent;

            SizeChanged += UpdateView_SizeChanged;
            // Subscribed per instance to the UpdatesChanged message published by DataUiManager;
            // the handler only refreshes the data snapshot.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "UpdatesChanged",
                OnUpdatesChanged);

            _parent = parent;

            Margin = new Thickness(10, 5, 10, 10);

            // One auto-height row; the list and the placeholder both go into cell (0,0).
            updatesGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto,
                    },
                },
                BackgroundColor = Color.Transparent
            };

            // Placeholder shown by LoadUpdates when there are zero entries; its vertical position
            // comes from the top margin set in UpdateView_SizeChanged.
            noEntries = new Label
            {
                StyleId = "update_page_no_entries",
                AutomationId = "update_page_no_entries",
                Text = AppResources.no_updates,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false
            };

            // Each entry is drawn with a CardCell in one column, with height fitted to content; it
            // stays hidden until LoadUpdates finds at least one entry.
            listView = new SfListView
            {
                StyleId = "update_page_listView",
                AutomationId = "update_page_listView",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = new DataTemplate(typeof(CardCell)),
                LayoutManager = new GridLayout
                {
                    SpanCount = 1
                },

                Margin = new Thickness(0, 0, 0, 15),
                BackgroundColor = Color.Transparent,
                AllowSwiping = false,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                AllowGroupExpandCollapse = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };


            listView.ItemTapped += ListView_ItemTapped;


            // Both controls share the same cell and overlap, so only their IsVisible flags decide
            // which one the user sees.
            updatesGrid.Children.Add(listView, 0, 0);
            updatesGrid.Children.Add(noEntries, 0, 0);

            Content = updatesGrid;
        }

        /// <summary>
        /// Loads messages and then calendar appointments before rebuilding the list; any exception
        /// goes to AppCenter crash tracking so it does not escape the async void.
        /// </summary>
        async void InitRefresh()
        {
            try
            {
                await DataUiManager.Instance.LoadMessages(true, false);
                // The range runs from today's date to DateTime.MaxValue moved back twelve months,
                // that is, the last instant of December 9998.
                await DataUiManager.Instance.LoadCalendarAppointmentsAsync(DateTime.Now.Date, DateTime.MaxValue.AddMonths(-12), true,
                    false);
                await LoadUpdates();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Recomputes the outer margin and the placeholder's top margin on every size change. Only
        /// iOS and Android are handled; other platforms keep the margins set in the constructor.
        /// </summary>
        void UpdateView_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                {
                    // In iOS portrait, frameless phones get a 40-unit left margin. Other portrait
                    // devices keep whatever outer margin they last had, including one set by a
                    // previous landscape pass.
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        Margin = new Thickness(40, 5, 10, 5);
                    }

                    noEntries.Margin = new Thickness(0, 100, 0, 0);
                }
                else
                {
                    Margin = new Thickness(10, 5, 10, 5);
                    
                    // In iOS landscape the placeholder's top margin grows with page height. For
                    // example, a height of 700 is above 670 and not above 800, so it gets 275.
                    // Heights up to 670 get 225, and heights above 800 get 325.
                    if (Application.Current.MainPage.Height <= 670)
                    {
                        noEntries.Margin = new Thickness(0, 225, 0, 0);
                    }
                    else if (Application.Current.MainPage.Height > 800)
                    {
                        noEntries.Margin = new Thickness(0, 325, 0, 0);
                    }
                    else
                    {
                        noEntries.Margin = new Thickness(0, 275, 0, 0);
                    }
                }
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                {
                    noEntries.Margin = new Thickness(0, 100, 0, 0);
                }
                else
                {
                    // In Android landscape, page heights up to 630 give a top margin of 200, and
                    // every larger height gives 250.
                    if (Application.Current.MainPage.Height <= 630)
                    {
                        noEntries.Margin = new Thickness(0, 200, 0, 0);
                    }
                    else if (Application.Current.MainPage.Height <= 670)
                    {
                        noEntries.Margin = new Thickness(0, 250, 0, 0);
                    }
                    else
                    {
                        noEntries.Margin = new Thickness(0, 250, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the snapshot, copies it into updates, rebinds the list, resets the sort and
        /// toggles visibility. It returns false only when this method itself throws. A failed
        /// RefreshUpdates leaves data as it was, so the previous snapshot is bound again.
        /// </summary>
        private async Task<bool> LoadUpdates()
        {
            try
            {
                var result = await RefreshUpdates();
                updates.Clear();

                if (data != null)
                {
                    foreach (UserLogEntry entry in data)
                    {
                        updates.Add(entry);
                    }
                }

                // ItemsSource is reassigned on every load, so the data source picks up the
                // refilled list.
                listView.ItemsSource = updates;

                // Cleared before adding so repeated loads do not stack duplicate Created sort
                // descriptors.
                listView.DataSource.SortDescriptors.Clear();
                listView.DataSource.SortDescriptors.Add(this.SortDescriptor());

                // Exactly one of the two overlapping controls is made visible.
                if (updates.Count != 0)
                {
                    listView.IsVisible = true;
                    noEntries.IsVisible = false;
                }
                else
                {
                    listView.IsVisible = false;
                    noEntries.IsVisible = true;
                }

                return true;
            }
            catch (Exception error)
            {
                return false;
            }
        }

        /// <summary>
        /// Sorts on Created descending, matching the order RefreshUpdates uses, so the newest
        /// entries stay on top after the data source applies its own sorting.
        /// </summary>
        private SortDescriptor SortDescriptor()
        {
            SortDescriptor created = new SortDescriptor()
            {
                PropertyName = "Created",
                Direction = ListSortDirection.Descending
            };

            return created;
        }

        /// <summary>
        /// Reads every cached UserLogEntry, orders them by Created descending and keeps the first
        /// 50 in data. For example, 120 cached entries leave the 50 most recent, and 12 leave all
        /// 12. It returns false when reading throws, and data is then left unchanged.
        /// </summary>
        private async Task<bool> RefreshUpdates()
        {
            try
            {
                var tempData = await BlobCache.UserAccount.GetAllObjects<UserLogEntry>();

                var orderedList = tempData.OrderByDescending(x => x.Created).ToList();
                if (orderedList.Count >= 0)
                {
                    data = orderedList.Take(50).ToList();
                    return true;
                }

                return false;
            }
            catch (Exception error)
            {
                return false;
            }
        }

        /// <summary>
        /// Handles the UpdatesChanged message by refreshing data only. The visible list changes at
        /// the next LoadUpdates, because ItemsSource is the separate updates list.
        /// </summary>
        private async void OnUpdatesChanged(object sender, DataReceivedEventArgs args)
        {
            try
            {
                await RefreshUpdates();
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
            }
        }

        /// <summary>
        /// Routes a tapped entry by Type and ignores rows whose Action is Deleted. For appointment,
        /// single-appointment and event entries with an Anchor, the handler pushes a detail page.
        /// Without an Anchor, it switches to the calendar tab at AnchorDate. Any exception is
        /// swallowed, so a failed tap does nothing.
        /// </summary>
        async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                // The pattern match filters out null events, null item data and items that are not
                // UserLogEntry.
                if (e?.ItemData is UserLogEntry row)
                {
                    if (row?.Action != UserLogEntryAction.Deleted)
                    {
                        switch (row?.Type)
                        {
                            case UserLogEntryType.PracticalTrainingUnit:
                            {
                                if (row.Anchor != null)
                                {
                                    if (row?.Action != UserLogEntryAction.Deleted)
                                    {
                                        // Anchor is used as the cache key of the stored
                                        // appointment log entry. A null result pushes nothing, and
                                        // a lookup failure ends in the outer catch without
                                        // navigating.
                                        var entry = await BlobCache.UserAccount.GetObject<PersistAppointmentLogEntry>(row.Anchor);
                                        if (entry != null)
                                        {
                                            await Navigation.PushAsync(new AppointmentDetailPagePracticalTrainingUnit(entry.Appointment));
                                        }
                                    }
                                    else
                                    {
                                        if (row.AnchorDate != DateTime.MinValue)
                                        {
                                            // A message named after the calendar title is
                                            // published first, then the parent switches to the
                                            // calendar tab and passes AnchorDate.
                                            MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
                                            _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar,
                                                row.AnchorDate);
                                        }
                                    }
                                }
                                else
                                {
                                    // DateTime.MinValue serves as the no-date marker, so entries
                                    // without a date cause no navigation at all.
                                    if (row.AnchorDate != DateTime.MinValue)
                                    {
                                        MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
                                        _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar,
                                            row.AnchorDate);
                                    }
                                }

                                break;
                            }
                            case UserLogEntryType.SingleAppointment:
                            {
                                if (row.Anchor != null)
                                {
                                    if (row?.Action != UserLogEntryAction.Deleted)
                                    {
                                        var entry = await BlobCache.UserAccount.GetObject<PersistAppointmentLogEntry>(row.Anchor);
                                        if (entry != null)
                                        {
                                            // Same flow as the training unit case, but the detail
                                            // page is built for a single appointment.
                                            await Navigation.PushAsync(new AppointmentDetailPageSingleAppointment(entry.Appointment));
                                        }
                                    }
                                    else
                                    {
                                        if (row.AnchorDate != DateTime.MinValue)
                                        {
                                            MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
                                            _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar,
                                                row.AnchorDate);
                                        }
                                    }
                                }
                                else
                                {
                                    if (row.AnchorDate != DateTime.MinValue)
                                    {
                                        MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
                                        _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar,
                                            row.AnchorDate);
                                    }
                                }

                                break;
                            }
                            case UserLogEntryType.Event:
                            {
                                if (row.Anchor != null)
                                {
                                    if (row?.Action != UserLogEntryAction.Deleted)
                                    {
                                        var entry = await BlobCache.UserAccount.GetObject<PersistAppointmentLogEntry>(row.Anchor);
                                        if (entry != null)
                                        {
                                            // Event entries open their detail page with an extra
                                            // true argument, which the other detail pages do not
                                            // take.
                                            await Navigation.PushAsync(new AppointmentDetailPageEvent(entry.Appointment, true));
                                        }
                                    }
                                    else
                                    {
                                        if (row.AnchorDate != DateTime.MinValue)
                                        {
                                            MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
                                            _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar,
                                                row.AnchorDate);
                                        }
                                    }
                                }
                                else
                                {
                                    if (row.AnchorDate != DateTime.MinValue)
                                    {
                                        MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
                                        _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar,
                                            row.AnchorDate);
                                    }
                                }

                                break;
                            }
                            case UserLogEntryType.Message:
                            {
                                // Message entries need no anchor; they always publish the Messages
                                // notification and switch to the message tab.
                                MessagingCenter.Send(Application.Current, AppResources.Messages, true);
                                _parent.SwitchContentView(typeof(MessageView), AppResources.Messages);
                                break;
                            }
                            case UserLogEntryType.InstructorDate:
                            {
                                // Every path in this case ends on the instructor-dates tab. The
                                // notification is published first when Anchor is null, and on the
                                // Deleted branch.
                                if (row.Anchor != null)
                                {
                                    if (row?.Action != UserLogEntryAction.Deleted)
                                    {
                                        _parent.SwitchContentView(typeof(InstructorDateView), AppResources.instructordates);
                                    }
                                    else
                                    {
                                        MessagingCenter.Send(Application.Current, AppResources.instructordates, true);
                                        _parent.SwitchContentView(typeof(InstructorDateView), AppResources.instructordates);
                                    }
                                }
                                else
                                {
                                    MessagingCenter.Send(Application.Current, AppResources.instructordates, true);
                                    _parent.SwitchContentView(typeof(InstructorDateView), AppResources.instructordates);
                                }

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // ignored
            }
        }

        /// <summary>
        /// Intentionally empty: this view reloads its content in OnResume instead.
        /// </summary>
        public override void RefreshContent()
        {
        }

        /// <summary>
        /// Loads the list first, then marks every cached entry as read by deleting all UserLogEntry
        /// objects and reinserting each one, and finally flushes the cache. Because the list is
        /// bound before the rewrite, the entries shown now keep the IsRead values they had before
        /// this resume.
        /// </summary>
        public override async void OnResume()
        {
            try
            {
                await LoadUpdates();

                // Entries must be read before InvalidateAllObjects runs, since that call removes
                // them; swapping these two lines would leave nothing to reinsert.
                var allUpdates = await BlobCache.UserAccount.GetAllObjects<UserLogEntry>();
                await BlobCache.UserAccount.InvalidateAllObjects<UserLogEntry>();

                if (allUpdates != null)
                {
                    foreach (var update in allUpdates)
                    {
                        update.IsRead = true;
                        // Each entry is stored under a new key from KeyHelper.InsecureRandom, so
                        // its earlier key no longer exists and the entries are found again only
                        // through GetAllObjects.
                        await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), update);
                    }
                }

                // Flush pushes the invalidation and the reinserts to persistent storage before the
                // method finishes.
                await BlobCache.UserAccount.Flush();
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
            }
        }

        /// <summary>
        /// Clears all cached UserLogEntry objects, then disposes the list view and drops the grid
        /// and page content so the tab holds no controls afterwards.
        /// </summary>
        public void Dispose()
        {
            BlobCache.UserAccount.InvalidateAllObjects<UserLogEntry>();

            if (updatesGrid != null)
            {
                listView.Dispose();
                updatesGrid = null;
                Content = null;
            }
        }
    }
}
