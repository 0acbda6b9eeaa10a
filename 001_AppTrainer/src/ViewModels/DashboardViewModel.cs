using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppTrainer.DataController;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages;
using AppTrainer.Views;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AppTrainer.ViewModels
{
    /// <summary>
    /// Backs the dashboard tiles: unread messages, unconfirmed events, the appointments of the
    /// coming month and the new updates. Each tile shows a wait text while its loading flag is set;
    /// the Update...Panel methods read the current data from DataUiManager and end the loading.
    /// </summary>
    public class DashboardViewModel : BaseViewModel
    {
        /// <summary>
        /// Height of the header label above the calendar list and of the gap between rows.
        /// </summary>
        const double CalendarHeaderHeight = 40;
        const double CalendarItemSpacing = 5;

        readonly CustomTabbedView _parent;

        bool isLoadingMessages;
        bool isLoadingUnconfirmedEvents;
        bool isLoadingAppointments;
        string unreadMessagesCount = "-";
        string unconfirmedEventsCount = "-";
        string newUpdatesCount = "-";
        List<AppointmentBase> calendarDataCollection = new List<AppointmentBase>();

        public DashboardViewModel(CustomTabbedView parent)
        {
            _parent = parent;
            NavigateToDetails = new Command<string>(OnNavigateToDetails);

            // The view subscribes to the other loads; the message tile is only fed from here.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.MessageChanged, (sender, args) =>
            {
                if (args.IsComplete)
                {
                    Device.BeginInvokeOnMainThread(UpdateMessagesPanel);
                }
            });
        }

        public INavigation Navigation { get; set; }

        public ICommand NavigateToDetails { get; }

        /// <summary>
        /// Days back from today that the unconfirmed-events tile covers; the view sets it before
        /// loading.
        /// </summary>
        public int UnconfirmedEventsRangeInDays { get; set; }

        public bool IsLoadingMessages
        {
            get => isLoadingMessages;
            set
            {
                isLoadingMessages = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(UnreadMessages));
            }
        }

        public bool IsLoadingUnconfirmedEvents
        {
            get => isLoadingUnconfirmedEvents;
            set
            {
                isLoadingUnconfirmedEvents = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(UnconfirmedEvents));
            }
        }

        public bool IsLoadingAppointments
        {
            get => isLoadingAppointments;
            set
            {
                isLoadingAppointments = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(NoAppointmentsText));
            }
        }

        public string UnreadMessagesCount
        {
            get => unreadMessagesCount;
            private set
            {
                unreadMessagesCount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(UnreadMessages));
            }
        }

        /// <summary>
        /// One unread message gets the singular text, none the plain tile name, more the plural.
        /// </summary>
        public string UnreadMessages => IsLoadingMessages ? AppResources.NoticeWaiting
            : UnreadMessagesCount == "1" ? AppResources.you_have_a_new_message
            : UnreadMessagesCount == "0" ? AppResources.Messages : AppResources.you_have_new_messages_empty;

        public string UnconfirmedEventsCount
        {
            get => unconfirmedEventsCount;
            private set
            {
                unconfirmedEventsCount = value;
                OnPropertyChanged();
            }
        }

        public string UnconfirmedEvents => IsLoadingUnconfirmedEvents ? AppResources.NoticeWaiting : AppResources.unconfirmed;

        public string NewUpdatesCount
        {
            get => newUpdatesCount;
            private set
            {
                newUpdatesCount = value;
                OnPropertyChanged();
            }
        }

        public string NewUpdates => AppResources.Updates;

        /// <summary>
        /// The appointments still to come in the loaded month, for the calendar list.
        /// </summary>
        public IEnumerable<AppointmentBase> CalendarDataCollection => calendarDataCollection;

        public bool ListViewAppointmentsVisibility => calendarDataCollection.Count != 0;

        public bool NoAppointmentsGridVisibility => calendarDataCollection.Count == 0;

        public string NoAppointmentsText => IsLoadingAppointments ? AppResources.NoticeWaiting : AppResources.no_dates;

        /// <summary>
        /// The list has no header of its own; the tile's label above it names it.
        /// </summary>
        public DataTemplate ListViewHeader => null;

        /// <summary>
        /// Height of one appointment row and of each tile's icon box. It starts at 75 and grows with
        /// the device's text size category, exactly as the dashboard's row template does.
        /// </summary>
        public double ItemHeightRequest
        {
            get
            {
                int height = 75;
                int fontSizeCase = DependencyService.Get<IDeviceSettings>().SizeCategory();
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (fontSizeCase > 4)
                    {
                        height = (int)(height * Math.Pow(1.16, fontSizeCase - 4));
                    }
                }
                else if (fontSizeCase > 7)
                {
                    height = (int)(height * Math.Pow(1.3, Math.Min(fontSizeCase - 7, 3)));
                }
                return height;
            }
        }

        /// <summary>
        /// The calendar row holds the header and one row per appointment, or one row for the empty
        /// text.
        /// </summary>
        public GridLength CalendarRowHeight =>
            new GridLength(CalendarHeaderHeight + Math.Max(calendarDataCollection.Count, 1) * (ItemHeightRequest + CalendarItemSpacing));

        /// <summary>
        /// Reads the unread count DataUiManager computed on its last message load.
        /// </summary>
        public void UpdateMessagesPanel()
        {
            UnreadMessagesCount = string.IsNullOrEmpty(DataUiManager.Instance.MessageCount) ? "0" : DataUiManager.Instance.MessageCount;
            IsLoadingMessages = false;
        }

        /// <summary>
        /// Counts the events of the loaded range that are still unconfirmed. The range starts
        /// UnconfirmedEventsRangeInDays before today, as the view loads it.
        /// </summary>
        public void UpdateUnconfirmedEventsPanel()
        {
            var events = DataUiManager.Instance.UnconfirmedEvents(DateTime.Now.Date.AddDays(-UnconfirmedEventsRangeInDays));
            UnconfirmedEventsCount = (events?.Count(e => e.EventState.Type == EventStateEnum.Unconfirmed) ?? 0).ToString();
            IsLoadingUnconfirmedEvents = false;
        }

        /// <summary>
        /// Takes the appointments loaded from today on, without those already over and those the
        /// calendar leaves out, and resizes the calendar row to fit them. Without loaded data (a
        /// failed load) the last list stays.
        /// </summary>
        public void UpdateCalendarPanel()
        {
            var appointments = DataUiManager.Instance.CalendarAppointments(DateTime.Now);
            if (appointments != null)
            {
                calendarDataCollection = appointments.Where(InCalendar).ToList();
            }
            IsLoadingAppointments = false;

            OnPropertyChanged(nameof(CalendarDataCollection));
            OnPropertyChanged(nameof(ListViewAppointmentsVisibility));
            OnPropertyChanged(nameof(NoAppointmentsGridVisibility));
            OnPropertyChanged(nameof(ItemHeightRequest));
            OnPropertyChanged(nameof(CalendarRowHeight));
        }

        /// <summary>
        /// The calendar's rules (CalendarView): events only with lecturer status 1 and a status
        /// other than 3 or 5, and no training units of type "Praxislernziel".
        /// </summary>
        static bool InCalendar(AppointmentBase appointment)
        {
            if (appointment.Type == AppointmentType.Event)
            {
                var appEvent = (Event)appointment.Data;
                return appEvent.EventStatus != 3 && appEvent.EventStatus != 5 && appEvent.LecturerStatus == 1;
            }
            return appointment.Type != AppointmentType.PracticalTrainingUnit || ((PracticalTrainingUnit)appointment.Data).TypeDescr != "Praxislernziel";
        }

        /// <summary>
        /// Counts the unread entries among the newest updates, the same entries the updates tab
        /// lists.
        /// </summary>
        public async void UpdateUpdatesPanel()
        {
            try
            {
                var entries = await DataUiManager.Instance.GetUserLogEntries();
                NewUpdatesCount = entries.Count(e => !e.IsRead).ToString();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Switches the tabbed view to the tile's tab and highlights its menu entry, as the menu
        /// does. The calendar opens on today.
        /// </summary>
        void OnNavigateToDetails(string target)
        {
            switch (target)
            {
                case "Message":
                    MessagingCenter.Send(Application.Current, AppResources.Messages, true);
                    _parent.SwitchContentView(typeof(MessageView), AppResources.Messages);
                    break;
                case "UnconfirmedEvents":
                    MessagingCenter.Send(Application.Current, AppResources.recent_events, true);
                    _parent.SwitchContentView(typeof(UnconfirmedEventsView), AppResources.recent_events);
                    break;
                case "Update":
                    MessagingCenter.Send(Application.Current, AppResources.Updates, true);
                    _parent.SwitchContentView(typeof(UpdateView), AppResources.Updates);
                    break;
                case "Calendar":
                    MessagingCenter.Send(Application.Current, AppResources.Calendar, true);
                    _parent.SwitchContentView(typeof(CalendarView), AppResources.Calendar, DateTime.Today.Date);
                    break;
            }
        }
    }
}
