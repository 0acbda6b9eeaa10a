/*
 * Keeps the UI-side cache of trainer data and passes the remaining requests on to
 * DataManagerComp.Instance. Most Load methods take an observable from DataManagerComp and
 * subscribe to it. Each emitted batch is merged into a dictionary keyed by the range's from string
 * and into a running list, then announced through MessagingCenter with IsComplete false. The error
 * and completion handlers usually send the same message with IsComplete true. Readers such as
 * CalendarAppointments look a batch up again by the ISO 8601 string of a date. The Send, Change
 * and Delete wrappers mostly turn exceptions into false, null, 0 or a fixed code, and ClearData
 * drops the session's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using AppTrainer.Core.DataControllerCore;
using AppTrainer.VOs;
using CarouselView.FormsPlugin.Abstractions;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppTrainer.DataController
{
    /// <summary>
    /// A single shared instance, reached through Instance, holds all cached state, so data loaded
    /// for one page is visible to every other caller of Instance.
    /// </summary>
    public class DataUiManager
    {
        private static DataUiManager _instance;

        /// <summary>
        /// Calendar batches keyed by the from string of the load that fetched them. Each value is
        /// the batch exactly as received and is replaced whole when a load with the same from
        /// string delivers again.
        /// </summary>
        private Dictionary<string, IEnumerable<AppointmentBase>> _calendarAppointmentsDictionary;
        /// <summary>
        /// Running union of every calendar batch with one entry per Key. A reloaded item takes the
        /// place of the cached item with the same Key and moves to the end.
        /// </summary>
        private List<AppointmentBase> _calendarAppointmentsList;
        /// <summary>
        /// Same layout for instructor dates. The dictionary also serves as the lock for
        /// InstructorDates and for the background merge in LoadInstructorDates.
        /// </summary>
        private Dictionary<string, IEnumerable<InstructorDate>> _instructorDatesDictionary;
        private List<InstructorDate> _instructorDatesList;
        /// <summary>
        /// Same layout for unconfirmed events, filled by LoadUnconfirmedEvents and read by
        /// UnconfirmedEvents.
        /// </summary>
        private Dictionary<string, IEnumerable<Event>> _unconfirmedEventsDictionary;
        private List<Event> _unconfirmedEventsList;
        /// <summary>
        /// Contents of the last event passed to LoadContents. The Contents property hands out this
        /// same list instance rather than a copy.
        /// </summary>
        private List<Content> _contentsList;
        /// <summary>
        /// Each of these lists holds the last batch for the event or appointment given to its Load
        /// method. Their getters return the list itself, so a later load changes what a caller
        /// already holds.
        /// </summary>
        private readonly List<Resource> _resourcesList;
        private readonly List<Student> _studentsList;
        private readonly List<StudentSingleAppointment> _studentsSingleAppointmentList;
        private readonly List<Lecturer> _lecturerList;

        /// <summary>
        /// Message names for MessagingCenter. Subscribers listen with the same string and
        /// DataUiManager as the sender type, and receive DataReceivedEventArgs as the payload.
        /// </summary>
        public const string MessageChanged = "MessageChanged";
        public const string ContactChanged = "ContactChanged";
        public const string ContactImageChanged = "ContactImageChanged";
        public const string ProfileImageChanged = "ProfileImageChanged";
        public const string InstructorDatesChanged = "InstructorDatesChanged";
        public const string CalendarAppointmentsChanged = "CalendarAppointmentsChanged";
        public const string UnconfirmedEventsChanged = "UnconfirmedEventsChanged";
        public const string UpdatesChanged = "UpdatesChanged";
        public const string DetailEventChanged = "DetailEventChanged";
        public const string CalendarAppointmentsDetailEventChanged = "CalendarAppointmentsDetailEventChanged";
        public const string NextEventChanged = "NextEventChanged";
        public const string NextInstructorDateChanged = "NextInstructorDateChanged";
        public const string NextSingleAppointmentChanged = "NextSingleAppointmentChanged";
        public const string NextPracticalTrainingUnitChanged = "NextPracticalTrainingUnitChanged";
        public const string FacilityChanged = "FacilityChanged";

        /// <summary>
        /// Of the four Next properties, this class only assigns NextEvent, which ClearData resets
        /// to null.
        /// </summary>
        public AppointmentBase NextEvent { get; set; }

        public AppointmentBase NextInstructorDate { get; set; }

        public AppointmentBase NextSingleAppointment { get; set; }

        public AppointmentBase NextPracticalTrainingUnit { get; set; }

        /// <summary>
        /// Unread count as text, set for each message batch. ClearData resets it to "0".
        /// </summary>
        public string MessageCount { get; set; }

        /// <summary>
        /// Newest-first messages from the last batch, or null after a null batch or after
        /// ClearData.
        /// </summary>
        public IEnumerable<Message> Messages { get; set; }

        public Event AppointmentDetailEvent { get; private set; }

        public Contact Contact { get; private set; }

        /// <summary>
        /// PushBehavior and the three Option flags are filled by their Load...Async methods. Each
        /// of those methods falls back to false when its lookup throws.
        /// </summary>
        public bool PushBehavior { get; private set; }

        /// <summary>
        /// Bytes from the last profile-image batch, or null when that batch was null.
        /// </summary>
        public byte[] ProfileImage { get; private set; }

        public bool ChangeEventsOption { get; private set; }

        public bool InstructorCategoryOption { get; private set; }

        public bool ShowEventCodeOption { get; private set; }

        public const string NewNotification = "NewNotification";

        #region Singleton Stuff
        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards. The
        /// constructor is private, so this property is the only way to obtain it.
        /// </summary>
        public static DataUiManager Instance => _instance ?? (_instance = new DataUiManager());

        #endregion

        #region Constructor
        /// <summary>
        /// Starts every cache empty, so readers find no entry before the first load instead of
        /// meeting a null collection.
        /// </summary>
        private DataUiManager()
        {
            _calendarAppointmentsDictionary = new Dictionary<string, IEnumerable<AppointmentBase>>();
            _calendarAppointmentsList = new List<AppointmentBase>();
            _instructorDatesDictionary = new Dictionary<string, IEnumerable<InstructorDate>>();
            _instructorDatesList = new List<InstructorDate>();
            _unconfirmedEventsDictionary = new Dictionary<string, IEnumerable<Event>>();
            _unconfirmedEventsList = new List<Event>();
            _contentsList = new List<Content>();
            _resourcesList = new List<Resource>();
            _studentsList = new List<Student>();
            _lecturerList = new List<Lecturer>();
            _studentsSingleAppointmentList = new List<StudentSingleAppointment>();
        }
        #endregion

        #region Calendar Appointments
        /// <summary>
        /// Returns the cached calendar batch for the day of date, minus timed appointments that had
        /// already ended by date. Returns null when no batch is cached under that day's key.
        /// </summary>
        public IEnumerable<AppointmentBase> CalendarAppointments(DateTime date)
        {
            try
            {
                lock (_calendarAppointmentsDictionary)
                {
                    // The key is the ISO 8601 string of midnight of date. It matches only a batch
                    // whose from string was produced the same way for that midnight, as
                    // LoadCalendarAppointmentsAsync does when its start is that day's midnight.
                    string appointmentKey = DateFormater.ToIso8601String(date.Date);

                    if (_calendarAppointmentsDictionary.TryGetValue(appointmentKey, out var calendarAppointments))
                    {
                        // Filtering works on a copy, so the cached batch keeps ended appointments
                        // for a later call made with an earlier time.
                        var retAppointments =
                            calendarAppointments.ToList();

                        var appsToRem = new List<AppointmentBase>();

                        // Entfernen falls nicht aktuell
                        foreach (var appointment in retAppointments)
                        {
                            // An appointment is dropped when its end plus one minute is at or
                            // before date and it is neither all-day nor zero-length. With date
                            // 10:00, one ending 09:59 gives 10:00 and is dropped. One ending
                            // 09:59:30 gives 10:00:30 and stays. An appointment whose From equals
                            // its To is always kept.
                            if ((appointment.To.AddMinutes(1) <= date) && (!appointment.IsAllDay) && (appointment.To != appointment.From))
                            {
                                appsToRem.Add(appointment);
                            }
                        }

                        // Removal runs in a second loop because removing from retAppointments
                        // while the first foreach enumerates it would throw.
                        foreach (var appointment in appsToRem)
                        {
                            retAppointments.Remove(appointment);
                        }

                        return retAppointments;
                    }

                    // No batch for that day yet gives null, not an empty list, so callers must
                    // check before enumerating.
                    return null;
                }
            }
            catch (Exception e)
            {
              Crashes.TrackError(e);
            }

            // Reached only after an exception. The whole calendar cache is then replaced by an
            // empty one, so every other cached day must be loaded again, and the caller gets
            // null.
            _calendarAppointmentsDictionary = new Dictionary<string, IEnumerable<AppointmentBase>>();
            return null;
        }
        #endregion

        #region InstructorDates
        /// <summary>
        /// Looks up instructor dates under the ISO 8601 string of date exactly as given. Unlike the
        /// calendar and unconfirmed lookups it does not cut date to midnight, so the caller must
        /// pass the same moment that was used as from when loading. The batch is returned
        /// unfiltered, or null when absent.
        /// </summary>
        public IEnumerable<InstructorDate> InstructorDates(DateTime date)
        {
            try
            {
                lock (_instructorDatesDictionary)
                {
                    string instructorDateKey = DateFormater.ToIso8601String(date);
                    _instructorDatesDictionary.TryGetValue(instructorDateKey, out var instructorDates);

                    return instructorDates;
                }
            }
            catch (Exception e)
            {
              Crashes.TrackError(e);
            }

            // On an exception the instructor-date cache is swapped for an empty dictionary and
            // null is returned, so every later read misses until the next load.
            _instructorDatesDictionary = new Dictionary<string, IEnumerable<InstructorDate>>();
            return null;
        }
        #endregion

        #region Case5351
        /// <summary>
        /// Returns the cached unconfirmed events for the day of date, keyed like the calendar by
        /// that day's midnight string, or null when that day has no batch. The batch is not
        /// filtered by time.
        /// </summary>
        public IEnumerable<Event> UnconfirmedEvents(DateTime date)
        {
            try
            {
                lock (_unconfirmedEventsDictionary)
                {
                    string unconfirmedKey = DateFormater.ToIso8601String(date.Date);
                    _unconfirmedEventsDictionary.TryGetValue(unconfirmedKey, out var unconfirmedEvents);

                    return unconfirmedEvents;
                }
            }
            catch (Exception e)
            {
              Crashes.TrackError(e);
            }

            _unconfirmedEventsDictionary = new Dictionary<string, IEnumerable<Event>>();
            return null;
        }
        #endregion

        #region Contents

        /// <summary>
        /// Setting this replaces the list that LoadContents clears and refills, so a list assigned
        /// here is emptied by the next content batch.
        /// </summary>
        public List<Content> Contents
        {
            get { return _contentsList; }
            set { _contentsList = value; }
        }

        #endregion

        #region Resources
        /// <summary>
        /// Returns the live resource list, which LoadResources empties and refills in place.
        /// </summary>
        public IEnumerable<Resource> Resources()
        {
            return _resourcesList;
        }

        #endregion

        #region Students
        /// <summary>
        /// The counts read the same live lists, so they change whenever a later load refills them.
        /// </summary>
        public int StudentsCount()
        {
            return _studentsList.Count();
        }

        public IEnumerable<Student> Students()
        {
            return _studentsList;
        }

        public int StudentsSingleAppointmentCount()
        {
            return _studentsSingleAppointmentList.Count();
        }

        public IEnumerable<StudentSingleAppointment> StudentsSingleAppointment()
        {
            return _studentsSingleAppointmentList;
        }
        #endregion

        #region Lecturers
        public IEnumerable<Lecturer> Lecturers()
        {
            return _lecturerList;
        }

        #endregion

        #region UserLog
        /// <summary>
        /// Reads every UserLogEntry in the user-account blob cache and sorts them newest Created
        /// first. Returns at most the first 50, or an empty list when none are stored.
        /// </summary>
        public async Task<List<UserLogEntry>> GetUserLogEntries()
        {
            var userLogList = (await BlobCache.UserAccount.GetAllObjects<UserLogEntry>()).OrderByDescending(x => x.Created).ToList();

            return userLogList.Count > 0 ? userLogList.Take(50).ToList() : new List<UserLogEntry>();
        }
        #endregion

        #region Messages

        /// <summary>
        /// For each non-null batch this starts persisting the message log in the background,
        /// updates MessageCount and Messages, and sends MessageChanged and UpdatesChanged. It
        /// returns true once the awaited feed ends, or at once when there is no feed. Errors raised
        /// at the await are rethrown to the caller.
        /// </summary>
        public async Task<bool> LoadMessages(bool forceUpdate = false, bool isPushRequest = false)
        {
            try
            {
                // GetMessages hands back the observable directly, whereas the calendar,
                // instructor-date and unconfirmed feeds come from awaited calls.
                var observable = DataManagerComp.Instance.GetMessages(forceUpdate);

                if (observable != null)
                {
                    // Subscribe returns at once. The handlers below run for each batch, error or
                    // completion the feed produces.
                    observable.Subscribe(data =>
                    {
                        if (data != null)
                        {
                            var source = new CancellationTokenSource();
                            // The log check runs on a pool thread and is not awaited, so the UI
                            // update below does not wait for it. Its failures are only tracked.
                            Task.Run(async () =>
                              {
                                  try
                                  {
                                      await DataManagerComp.Instance.CheckPersistMessageLog(data, isPushRequest)
                                          .ConfigureAwait(false);
                                  }
                                  catch (OperationCanceledException e)
                                  {
                                    Crashes.TrackError(e);
                                  }
                                  catch (Exception e)
                                  {
                                    Crashes.TrackError(e);
                                  }
                              }, source.Token);

                                // Unread means IsRead equals false. For example, three messages
                                // with one unread give "1".
                                MessageCount = data.Count(e => e.IsRead == false).ToString() ?? "";

                                // OrderByDescending is deferred, so Messages and the sent Data
                                // hold a query that sorts data by ChangeDate each time it is
                                // enumerated.
                                var messages = data.OrderByDescending(m => m.ChangeDate);
                                Messages = messages;

                                // IsComplete false marks a batch that more may follow. The error
                                // and completion handlers send IsComplete true.
                                MessagingCenter.Send(this, MessageChanged, new DataReceivedEventArgs { IsComplete = false, Data = messages });
                                MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs());
                            }
                        else
                            Messages = null;
                    },
                        e =>
                        {
                            // The error is not passed on: subscribers get the same IsComplete true
                            // message as on normal completion.
                            MessagingCenter.Send(this, MessageChanged, new DataReceivedEventArgs { IsComplete = true });
                            MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs());
                        },
                        () =>
                        {
                            MessagingCenter.Send(this, MessageChanged, new DataReceivedEventArgs { IsComplete = true });
                            MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs());
                        });
                    // Awaiting an observable waits for the sequence to end and yields its last
                    // value. An error in the sequence is thrown here.
                    await observable;
                }

                return true;

            }
            catch (Exception e)
            {
                // Exceptions are rethrown unchanged, so callers of the Load methods must handle
                // failures themselves, unlike callers of the wrapper methods further down.
                throw;
            }
        }
        #endregion

        #region CalendarAppointments
        /// <summary>
        /// Converts both bounds to ISO 8601 strings. The start string becomes the cache key that
        /// CalendarAppointments reads.
        /// </summary>
        public async Task<bool> LoadCalendarAppointmentsAsync(DateTime start, DateTime end, bool forceUpdate, bool isPushRequest = false)
        {
            return await LoadCalendarAppointments(DateFormater.ToIso8601String(start), DateFormater.ToIso8601String(end), forceUpdate, isPushRequest);
        }

        /// <summary>
        /// For each non-null batch this persists the appointment log in the background, merges the
        /// batch into both caches and colours each item. It then sends CalendarAppointmentsChanged
        /// and UpdatesChanged with IsComplete false. Only from is used as the cache key; to reaches
        /// only the data source and the log check.
        /// </summary>
        public async Task<bool> LoadCalendarAppointments(string from, string to, bool forceUpdate, bool isPushRequest = false)
        {
            try
            {
                var observable = await DataManagerComp.Instance.GetCalendarAppointments(from, to, forceUpdate);

                if (observable != null)
                {
                    observable.Subscribe(data =>
                    {
                        if (data != null)
                        {
                            var source = new CancellationTokenSource();
                            Task.Run(async () =>
                              {
                                  try
                                  {
                                    
                                      // Both range strings go along so the log check knows which
                                      // range the batch covers.
                                      await DataManagerComp.Instance.CheckPersistAppointmentLog(data, from, to, isPushRequest);
                                      
                                  }
                                  catch (OperationCanceledException e)
                                  {
                                    Crashes.TrackError(e);
                                  }
                                  catch (Exception e)
                                  {
                                    Crashes.TrackError(e);
                                  }
                              }, source.Token);

                            // Merge failures are tracked and swallowed, so the notifications below
                            // are sent even if the caches were only partly updated.
                            try
                            {
                                if (_calendarAppointmentsList != null)
                                {
                                    foreach (var item in data)
                                    {
                                        if (item != null)
                                        {
                                            // Matching is by Key, not by reference: a cached item
                                            // with the same Key is removed and the new item
                                            // appended. For example, list [A(key 1)] and batch
                                            // [A'(key 1), B(key 2)] become [A'] after the loop and
                                            // [A', B] after the AddRange.
                                            var appointment = _calendarAppointmentsList.Where(t => t.Key == item.Key).FirstOrDefault();

                                            if (appointment != null)
                                            {
                                                item.Color = Color.Red;

                                                _calendarAppointmentsList.Remove(appointment);
                                                _calendarAppointmentsList.Add(item);
                                            }

                                            // The colour that stays on each item comes from here:
                                            // its CategoryColor, or transparent when Type is None.
                                            if (item.Type != AppointmentType.None)
                                            {
                                                item.Color = item.CategoryColor;
                                            }
                                            else
                                            {
                                                item.Color = Color.Transparent;
                                            }
                                            
                                        }
                                    }

                                    // The whole batch replaces any earlier batch stored under the
                                    // same from string. Items of that earlier batch remain in the
                                    // running list.
                                    _calendarAppointmentsDictionary[from] = data;
                                    // Except uses the items' default equality comparer. It leaves
                                    // out items already in the list, including those just swapped
                                    // in, and collapses repeats within data.
                                    _calendarAppointmentsList.AddRange(data.Except(_calendarAppointmentsList));
                                }

                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e);
                            }

                            // Data carries the raw batch, not the merged list.
                            MessagingCenter.Send(this, CalendarAppointmentsChanged, new DataReceivedEventArgs { IsComplete = false, Data = data });
                            MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs{IsComplete = false});
                        }
                    },
                    e =>
                    {
                        MessagingCenter.Send(this, CalendarAppointmentsChanged, new DataReceivedEventArgs { IsComplete = true });
                        MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs { IsComplete = true });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, CalendarAppointmentsChanged, new DataReceivedEventArgs { IsComplete = true });
                        MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs { IsComplete = true });
                    });

                    await observable;
                }

                return true;

            }
            catch (Exception e)
            {
                throw;
            }
        }
        #endregion

        #region Case5351
        /// <summary>
        /// Same conversion as the calendar wrapper. The start string becomes the key that
        /// UnconfirmedEvents reads.
        /// </summary>
        public async Task<bool> LoadUnconfirmedEventsAsync(DateTime start, DateTime end, bool forceUpdate, bool isPushRequest = false)
        {
            return await LoadUnconfirmedEvents(DateFormater.ToIso8601String(start), DateFormater.ToIso8601String(end), forceUpdate, isPushRequest);
        }

        /// <summary>
        /// Works like the calendar load, but without a background log check, without colouring and
        /// without UpdatesChanged. Only UnconfirmedEventsChanged is sent.
        /// </summary>
        public async Task<bool> LoadUnconfirmedEvents(string from, string to, bool forceUpdate, bool isPushRequest = false)
        {
            try
            {
                var observable = await DataManagerComp.Instance.GetUnconfirmedEvents(from, to, forceUpdate);

                if (observable != null)
                {
                    observable.Subscribe(data =>
                    {
                        if (data != null)
                        {
                            try
                            {
                                foreach (var item in data)
                                {
                                    if (item != null)
                                    {
                                        // A cached event with the same Key is replaced by the new
                                        // one, which is appended at the end.
                                        var ev = _unconfirmedEventsList.Where(t => t.Key == item.Key).FirstOrDefault();

                                        if (ev != null)
                                        {
                                            _unconfirmedEventsList.Remove(ev);
                                            _unconfirmedEventsList.Add(item);
                                        }
                                    }
                                }

                                // Stored under from, so UnconfirmedEvents finds the batch only
                                // when from is the midnight string of the day being read.
                                _unconfirmedEventsDictionary[from] = data;
                                _unconfirmedEventsList.AddRange(data.Except(_unconfirmedEventsList));
                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e);
                            }

                            MessagingCenter.Send(this, UnconfirmedEventsChanged, new DataReceivedEventArgs { IsComplete = false, Data = data });
                        }
                    },
                    e =>
                    {
                        MessagingCenter.Send(this, UnconfirmedEventsChanged, new DataReceivedEventArgs { IsComplete = true });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, UnconfirmedEventsChanged, new DataReceivedEventArgs { IsComplete = true });
                    });

                    await observable;
                }

                return true;

            }
            catch (Exception e)
            {
                throw;
            }
        }
        #endregion

        #region Case5351
        /// <summary>
        /// Returns the period from DataManagerComp, or 0 when the call throws, which a caller
        /// cannot tell apart from a real 0.
        /// </summary>
        public async Task<int> GetUnconfirmedEventsPeriod()
        {
            try
            {
                return await DataManagerComp.Instance.GetUnconfirmedEventsPeriod();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        #endregion

        #region InstructorDates

        /// <summary>
        /// Same string conversion as the other range wrappers. Here the start string must later be
        /// passed back unchanged to InstructorDates, which does not cut it to midnight.
        /// </summary>
        public async Task<bool> LoadInstructorDatesAsync(DateTime start, DateTime end, bool forceUpdate, bool isPushRequest = false)
        {
            return await LoadInstructorDates(DateFormater.ToIso8601String(start), DateFormater.ToIso8601String(end), forceUpdate, isPushRequest);
        }

        /// <summary>
        /// Unlike the calendar and unconfirmed loads, all per-batch work runs inside the background
        /// task after the log check finishes: the cache merge and the notifications. The subscriber
        /// returns at once, so the await below and the IsComplete true messages can come before a
        /// batch's merge and its IsComplete false message.
        /// </summary>
        public async Task<bool> LoadInstructorDates(string from, string to, bool forceUpdate, bool isPushRequest = false)
        {
            try
            {
                var observable = await DataManagerComp.Instance.GetInstructorDates(from, to, forceUpdate);

                if (observable != null)
                {
                    observable.Subscribe(data =>
                    {
                        if (data != null)
                        {
                            var source = new CancellationTokenSource();
                            Task.Run(async () =>
                              {
                                  try
                                  {
                                      // AppointmentType.InstructorDate tells the log check that
                                      // this batch holds instructor dates. The calendar load omits
                                      // the argument.
                                      await DataManagerComp.Instance.CheckPersistAppointmentLog(data, from, to, isPushRequest, AppointmentType.InstructorDate);
                                  }
                                  catch (OperationCanceledException e)
                                  {
                                    Crashes.TrackError(e);
                                  }
                                  catch (Exception e)
                                  {
                                    Crashes.TrackError(e);
                                  }

                                  // This is the dictionary InstructorDates locks, so a read sees
                                  // the cache either before or after the whole merge below.
                                  lock (_instructorDatesDictionary)
                                  try
                                  {
                                      // Stored before the list merge, keyed by from exactly as the
                                      // caller passed it.
                                      _instructorDatesDictionary[from] = data;

                                      foreach (var item in data)
                                      {
                                          if (item != null)
                                          {
                                              // A Key match replaces the cached date and moves the
                                              // new one to the end, as in the other merges.
                                              var ev = _instructorDatesList.Where(t => t.Key == item.Key).FirstOrDefault();

                                              if (ev != null)
                                              {
                                                  _instructorDatesList.Remove(ev);
                                                  _instructorDatesList.Add(item);
                                              }
                                          }
                                      }

                                      _instructorDatesList.AddRange(data.Except(_instructorDatesList));
                                  }
                                  catch (Exception e)
                                  {
                                    Crashes.TrackError(e);
                                  }

                                  // These messages are sent from the pool thread that ran the
                                  // task, not from the thread that delivered the batch.
                                  MessagingCenter.Send(this, InstructorDatesChanged, new DataReceivedEventArgs { IsComplete = false, Data = data });
                                  MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs { IsComplete = false });
                              }, source.Token);
                        }
                    },
                    e =>
                    {
                        MessagingCenter.Send(this, InstructorDatesChanged, new DataReceivedEventArgs { IsComplete = true });
                        MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs { IsComplete = true });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, InstructorDatesChanged, new DataReceivedEventArgs { IsComplete = true });
                        MessagingCenter.Send(this, UpdatesChanged, new DataReceivedEventArgs { IsComplete = true });
                    });

                    await observable;
                }

                return true;

            }
            catch (Exception e)
            {
                throw;
            }
        }
        #endregion

        #region Case3860

        /// <summary>
        /// Deletes on the server and returns DataManagerComp's result, with any exception turned
        /// into false. The local instructor-date caches are not changed here, so a reload is needed
        /// to drop the date from them.
        /// </summary>
        public async Task<bool> DeleteInstructorDate(Guid dateId)
        {
            try
            {
                return await DataManagerComp.Instance.DeleteInstructorDateAsync(dateId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Creation follows the same pattern: parameters pass through unchanged and a failure
        /// becomes false.
        /// </summary>
        public async Task<bool> CreateInstructorDate(Dictionary<string, string> parameters)
        {
            try
            {
                return await DataManagerComp.Instance.CreateInstructorDateAsync(parameters).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the date with the given id. Any exception becomes false, and the caches again
        /// wait for a reload.
        /// </summary>
        public async Task<bool> UpdateInstructorDate(Guid dateId, Dictionary<string, string> parameters)
        {
            try
            {
                return await DataManagerComp.Instance.UpdateInstructorDateAsync(dateId, parameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 on failure, as the unconfirmed-events period does.
        /// </summary>
        public async Task<int> GetInstructorDatesPeriod()
        {
            try
            {
                return await DataManagerComp.Instance.GetInstructorDatesPeriod();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        #endregion
        #region Facility

        /// <summary>
        /// Subscribes and returns true at once without waiting for data. The facility is not
        /// cached, only forwarded through FacilityChanged.
        /// </summary>
        public bool LoadFacility(string facilityId, bool forceUpdate = false)
        {
            var observeable = DataManagerComp.Instance.GetFacility(facilityId, forceUpdate);

            if (observeable != null)
            {
                observeable.Subscribe(
                    OnObsFacilityReceived,
                    e =>
                    {
                        MessagingCenter.Send(this, FacilityChanged, new DataReceivedEventArgs { IsComplete = true });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, FacilityChanged, new DataReceivedEventArgs { IsComplete = true });
                    });
            }

            return true;
        }

        /// <summary>
        /// A null facility sends nothing. Subscribers then learn that loading ended only from the
        /// error or completion message.
        /// </summary>
        protected void OnObsFacilityReceived(Facility daten)
        {
            if (daten != null)
            {
                MessagingCenter.Send(this, FacilityChanged, new DataReceivedEventArgs { IsComplete = false, Data = daten });
            }
        }

        #endregion

        #region Contents

        /// <summary>
        /// Loads the contents of one event into the shared list. It sends no notification and its
        /// error and completion handlers do nothing, so callers learn that loading is done only by
        /// awaiting this method.
        /// </summary>
        public async Task<bool> LoadContents(string eventId, bool bForceUpdate)
        {
            try
            {
                var observable = DataManagerComp.Instance.GetContents(eventId, bForceUpdate);

                if (observable != null)
                {
                    observable.Subscribe(
                        data =>
                        {
                            // The list is emptied before the merge. After a non-empty batch it
                            // holds exactly that batch's distinct items in batch order. An empty
                            // or null batch leaves it empty.
                            _contentsList.Clear();
                            if (data != null && data.Any())
                            {
                                var source = new CancellationTokenSource();

                                try
                                {
                                    foreach (var item in data)
                                    {
                                        var content = _contentsList.Where(t => t.Group == item.Group).FirstOrDefault();
                                        if (content != null)
                                        {
                                            _contentsList.Remove(content);
                                            _contentsList.Add(item);
                                        }
                                    }

                                    _contentsList.AddRange(data.Except(_contentsList));
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            }
                        },
                        e =>
                        {

                        },
                        () =>
                        {

                        });

                    await observable;

                }

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion

        #region Resources
        /// <summary>
        /// Resources for one event follow the same path as contents and likewise send no
        /// notification.
        /// </summary>
        public async Task<bool> LoadResources(string eventId, bool bForceUpdate)
        {
            try
            {
                var observable = DataManagerComp.Instance.GetResources(eventId, bForceUpdate);

                if (observable != null)
                {
                    observable.Subscribe(
                        data =>
                        {
                            // As with contents, a non-empty batch replaces the list with its
                            // distinct items, and an empty or null batch empties it.
                            _resourcesList.Clear();
                            if (data != null && data.Any())
                            {
                                var source = new CancellationTokenSource();

                                try
                                {
                                    foreach (var item in data)
                                    {
                                        // Resources are matched by Key, whereas contents are
                                        // matched by Group.
                                        var resource = _resourcesList.Where(t => t.Key == item.Key).FirstOrDefault();

                                        if (resource != null)
                                        {
                                            _resourcesList.Remove(resource);
                                            _resourcesList.Add(item);
                                        }
                                    }

                                    _resourcesList.AddRange(data.Except(_resourcesList));
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            }
                        },
                        e =>
                        {

                        },
                        () =>
                        {

                        });

                    await observable;

                }

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion

        #region Students
        /// <summary>
        /// Students for one event. The list is emptied for every batch, in either branch, so after
        /// a load it holds only the last batch's distinct students.
        /// </summary>
        public async Task<bool> LoadStudentsAsync(string eventId, bool bForceUpdate)
        {
            try
            {
                var observable = DataManagerComp.Instance.GetStudents(eventId, bForceUpdate);

                if (observable != null)
                {
                    observable.Subscribe(
                        data =>
                        {
                            if (data != null && data.Any())
                            {
                                var source = new CancellationTokenSource();

                                _studentsList.Clear();

                                try
                                {
                                    foreach (var item in data)
                                    {
                                        var student = _studentsList.Where(t => t.Key == item.Key).FirstOrDefault();

                                        if (student != null)
                                        {
                                            _studentsList.Remove(student);
                                            _studentsList.Add(item);
                                        }
                                    }

                                    _studentsList.AddRange(data.Except(_studentsList));
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            }
                            else
                            {
                                _studentsList.Clear();
                            }
                        },
                        e =>
                        {

                        },
                        () =>
                        {

                        });

                    await observable;

                }

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Always asks for a forced update, whatever the cache holds, and fills the
        /// single-appointment student list the same way LoadStudentsAsync fills its list.
        /// </summary>
        public async Task<bool> LoadStudentsSingleAppointment(string appointmentId)
        {
            try
            {
                var observable = DataManagerComp.Instance.GetStudentsSingleAppointment(appointmentId, true);

                if (observable != null)
                {

                    observable.Subscribe(
                        data =>
                        {
                            if (data != null && data.Any())
                            {
                                var source = new CancellationTokenSource();

                                _studentsSingleAppointmentList.Clear();

                                try
                                {
                                    foreach (var item in data)
                                    {
                                        var student = _studentsSingleAppointmentList.FirstOrDefault(t => t.Key == item.Key);

                                        if (student != null)
                                        {
                                            _studentsSingleAppointmentList.Remove(student);
                                            _studentsSingleAppointmentList.Add(item);
                                        }
                                    }

                                    _studentsSingleAppointmentList.AddRange(data.Except(_studentsSingleAppointmentList));
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            }
                            else
                            {
                                _studentsSingleAppointmentList.Clear();
                            }
                        },
                        e =>
                        {

                        },
                        () =>
                        {

                        });

                    await observable;

                }

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion

        #region Lecturers
        /// <summary>
        /// Unlike the student loads, an empty or null batch leaves the previous lecturers in place.
        /// Only a non-empty batch clears and refills the list.
        /// </summary>
        public async Task<bool> LoadLecturers(string eventId, bool bForceUpdate)
        {
            try
            {
                var observable = DataManagerComp.Instance.GetLecturers(eventId, bForceUpdate);

                if (observable != null)
                {
                    observable.Subscribe(
                        data =>
                        {
                            if (data != null && data.Any())
                            {
                                var source = new CancellationTokenSource();

                                _lecturerList.Clear();

                                try
                                {
                                    foreach (var item in data)
                                    {
                                        var lecturer = _lecturerList.Where(t => t.Key == item.Key).FirstOrDefault();

                                        if (lecturer != null)
                                        {
                                            _lecturerList.Remove(lecturer);
                                            _lecturerList.Add(item);
                                        }
                                    }

                                    _lecturerList.AddRange(data.Except(_lecturerList));
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }
                            }
                        },
                        e =>
                        {

                        },
                        () =>
                        {

                        });

                    await observable;

                }

                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion
        #region Contact
        /// <summary>
        /// Despite its name this method is synchronous: it subscribes and returns true before any
        /// contact arrives. Each batch, null included, replaces Contact and is sent with
        /// ContactChanged.
        /// </summary>
        public bool LoadContactAsync(bool forceUpdate = false)
        {
            var observable = DataManagerComp.Instance.GetContact(forceUpdate);

            if (observable != null)
            {
                observable.Subscribe(
                    data =>
                    {
                        if (data != null)
                        {
                            Contact = data;
                            MessagingCenter.Send(this, ContactChanged, new DataReceivedEventArgs { IsComplete = false, Data = data });
                        }
                        else
                        {
                            Contact = null;
                            MessagingCenter.Send(this, ContactChanged, new DataReceivedEventArgs { IsComplete = false, Data = null });
                        }
                    },
                    e =>
                    {
                        MessagingCenter.Send(this, ContactChanged, new DataReceivedEventArgs { IsComplete = true });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, ContactChanged, new DataReceivedEventArgs { IsComplete = true });
                    });
            }

            return true;
        }
        #endregion

        #region ChangeEvents Option
        /// <summary>
        /// Stores the ChangeEvents flag from DataManagerComp. Any exception leaves the flag false.
        /// </summary>
        public async Task LoadChangeEventsOptionAsync(bool forceUpdate = false)
        {
            try
            {
                ChangeEventsOption = await GetChangeEventsOption();
            }
            catch (Exception e)
            {
                ChangeEventsOption = false;
            }
        }
        #endregion

        #region ShowEventCode Option
        /// <summary>
        /// Same pattern for the ShowEventCode flag.
        /// </summary>
        public async Task LoadShowEventCodeOptionAsync(bool forceUpdate = false)
        {
            try
            {
                ShowEventCodeOption = await GetShowEventCodeOption();
            }
            catch (Exception e)
            {
                ShowEventCodeOption = false;
            }
        }
        #endregion

        #region InstructorCategory Option
        /// <summary>
        /// Same pattern for the InstructorCategory flag, which ClearData does not reset.
        /// </summary>
        public async Task LoadInstructorCategoryOptionAsync(bool forceUpdate = false)
        {
            try
            {
                InstructorCategoryOption = await GetInstructorCategoryOption();
            }
            catch (Exception e)
            {
                InstructorCategoryOption = false;
            }
        }
        #endregion

        #region PushBehavior
        /// <summary>
        /// Reads the stored push token, and a missing or unreadable entry becomes an empty string
        /// through Catch. That handle is then verified with the server. PushBehavior ends false on
        /// any exception or when GetAuthUserAsync returns no user.
        /// </summary>
        public async Task LoadPushBehaviorAsync(bool forceUpdate = false)
        {
            try
            {
                string handle = await BlobCache.UserAccount.GetObject<string>("trainer_push_token").Catch(Observable.Return(string.Empty));
                bool push = await GetPushVerification(handle);
                PushBehavior = push;
            }
            catch (Exception ex)
            {
                PushBehavior = false;
            }
        }
        #endregion

        #region PushInspection
        /// <summary>
        /// Reads the push token the same way and returns the server's inspection text. A failure
        /// returns "E2100", the same text GetPushInspection gives when there is no user, so the two
        /// cases look alike to a caller.
        /// </summary>
        public async Task<string> GetPushInspectionAsync(bool forceUpdate = false)
        {
            try
            {
                string handle = await BlobCache.UserAccount.GetObject<string>("trainer_push_token").Catch(Observable.Return(string.Empty));
                string push = await GetPushInspection(handle);
                return push;
            }
            catch (Exception ex)
            {
                return "E2100";
            }
        }
        #endregion

        #region SendTestPush
        /// <summary>
        /// Uses the same "E2100" fallback when sending the test push throws.
        /// </summary>
        public async Task<string> SendTestPushAsync()
        {
            try
            {
                return await SendTestPush();
            }
            catch (Exception ex)
            {
               return "E2100";
            }
        }
        #endregion

        #region SendEventState
        /// <summary>
        /// Passes the state change through. Null means the call threw, so callers must check for
        /// null before reading the CheckResult.
        /// </summary>
        public async Task<CheckResult> ChangeEventState(Guid id, int state)
        {
            try
            {
                return await DataManagerComp.Instance.ChangeEventState(id, state);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        #endregion

        #region SendEventStudentState
        /// <summary>
        /// The old absence and confirmation values travel with the new ones. Null on failure, as
        /// above.
        /// </summary>
        public async Task<CheckResult> ChangeStudentState(Guid eventId, Guid eventStudentId, int? absenceInMin, string remark, bool? participationConfirmed, int? absenceInMinOld, bool? participationConfirmedOld)
        {
            try
            {
                return await DataManagerComp.Instance.ChangeStudentState(eventId, eventStudentId, absenceInMin, remark, participationConfirmed, absenceInMinOld, participationConfirmedOld);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        #endregion

        #region ParticipationConfirmed
        /// <summary>
        /// Confirms one contact's participation in one event. Null when the call throws.
        /// </summary>
        public async Task<CheckResult> ConfirmParticipation(Guid contactId, Guid eventId)
        {
            try
            {
                return await DataManagerComp.Instance.ConfirmParticipation(contactId, eventId);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        #endregion

        #region Send Events
        /// <summary>
        /// This loader and the three after it fetch one item by id through DataManagerComp without
        /// caching it. Each returns null on any exception.
        /// </summary>
        public async Task<Event> LoadEventAsync(Guid? id)
        {
            try
            {
                var result = await DataManagerComp.Instance.GetEvent(id);
                return result;
            }
            catch (Exception ex)
            {
               return null;
            }
        }
        #endregion

        #region Send InstructorDates
        public async Task<InstructorDate> LoadInstructorDateAsync(Guid? id)
        {
            try
            {
                return await DataManagerComp.Instance.GetInstructorDate(id);
            }
            catch(Exception ex)
            {
               return null;
            }
        }
        #endregion

        #region Send PracticalTrainingUnits
        public async Task<PracticalTrainingUnit> LoadPracticalTrainingUnitAsync(Guid? id)
        {
            try
            {
                var result = await DataManagerComp.Instance.GetPracticalTrainingUnit(id);
                return result;
            }
            catch (Exception ex)
            {
               return null;
            }
        }
        #endregion

        #region Send SingleAppointment
        public async Task<SingleAppointment> LoadSingleAppointmentAsync(Guid? id)
        {
            try
            {
                var result = await DataManagerComp.Instance.GetSingleAppointment(id);
                return result;
            }
            catch (Exception ex)
            {
               return null;
            }
        }
        #endregion

        #region Profile Image
        /// <summary>
        /// Only the call that creates the observable is awaited, so an exception there reaches the
        /// caller and the image arrives later through ProfileImageChanged. Each batch, null
        /// included, replaces ProfileImage. On error the message carries IsComplete false and no
        /// data, while completion sends IsComplete true with the last stored image.
        /// </summary>
        public async Task<bool> LoadProfileImage(bool forceUpdate = false)
        {
            var observable = await DataManagerComp.Instance.GetProfileImageAsync(forceUpdate);

            if (observable != null)
            {
                observable.Subscribe(
                    data =>
                    {
                        if (data != null)
                        {
                            ProfileImage = data;
                            MessagingCenter.Send(this, ProfileImageChanged, new DataReceivedEventArgs { IsComplete = false, Data = data });
                        }
                        else
                        {
                            ProfileImage = null;
                            MessagingCenter.Send(this, ProfileImageChanged, new DataReceivedEventArgs { IsComplete = false, Data = null });
                        }
                    },
                    e =>
                    {
                        MessagingCenter.Send(this, ProfileImageChanged, new DataReceivedEventArgs { IsComplete = false, Data = null });
                    },
                    () =>
                    {
                        MessagingCenter.Send(this, ProfileImageChanged, new DataReceivedEventArgs { IsComplete = true, Data = ProfileImage });
                    });
            }

            return true;
        }
        #endregion

        #region Send Contact Profile Image
        /// <summary>
        /// Fetches another contact's image without storing it. Null when the call throws.
        /// </summary>
        public async Task<byte[]> LoadContactProfileImage(Guid? id)
        {
            try
            {
                return await DataManagerComp.Instance.GetContactProfileImageAsync(id);
            }
            catch (Exception ex)
            {
               return null;
            }
        }
        #endregion

        #region Send Image
        /// <summary>
        /// Send profile image
        /// </summary>
        public async Task<bool> SendProfileImage(byte[] imageData)
        {
            // Any exception from the upload becomes false. ProfileImage is not updated here.
            try
            {
                return await DataManagerComp.Instance.SendProfileImageAsync(imageData).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        #region Delete Image
        /// <summary>
        /// Returns false on any exception. ProfileImage keeps the old bytes until LoadProfileImage
        /// runs again.
        /// </summary>
        public async Task<bool> DeleteProfileImage()
        {
            try
            {
                return await DataManagerComp.Instance.DeleteProfileImageAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Needs a signed-in user: without one it returns "E2100" before any server call. The
        /// runtime platform picks the push service type, "apns" on iOS and "gcm" on any other
        /// platform. The app id and the user's Eskey are sent with the handle.
        /// </summary>
        public async Task<string> GetPushInspection(string handle)
        {
            AuthUser user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return "E2100";
            }

            string typ = "gcm";
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                typ = "apns";
            }

            return await DataManagerComp.Instance.EsWsManager.GetPushInspection(typ, Register.AppId, user.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// No platform type is sent here, only the app id and the user's Eskey.
        /// </summary>
        public async Task<string> SendTestPush()
        {
            AuthUser user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return "E2100";
            }

            return await DataManagerComp.Instance.SendTestPush(Register.AppId, user.Eskey).ConfigureAwait(false);
        }

        /// <summary>
        /// Same user check and type choice as GetPushInspection, but it returns false rather than a
        /// code when there is no user.
        /// </summary>
        public async Task<bool> SendPushRegistrations(string handle)
        {
            AuthUser user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return false;
            }

            string typ = "gcm";
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                typ = "apns";
            }

            return await DataManagerComp.Instance.EsWsManager.SendPushRegistrations(typ, Register.AppId, user.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// Same checks and type choice, sent through the single-registration call.
        /// </summary>
        public async Task<bool> SendPushRegistration(string handle)
        {
            AuthUser user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return false;
            }

            string typ = "gcm";
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                typ = "apns";
            }

            return await DataManagerComp.Instance.EsWsManager.SendPushRegistration(typ, Register.AppId, user.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// Called by LoadPushBehaviorAsync. Returns false without a user.
        /// </summary>
        public async Task<bool> GetPushVerification(string handle)
        {
            AuthUser user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return false;
            }

            string typ = "gcm";
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                typ = "apns";
            }

            return await DataManagerComp.Instance.EsWsManager.GetPushVerification(typ, Register.AppId, user.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// Same pattern for removing the registration of handle.
        /// </summary>
        public async Task<bool> SendPushDeregistration(string handle)
        {
            AuthUser user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return false;
            }

            string typ = "gcm";
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                typ = "apns";
            }

            return await DataManagerComp.Instance.EsWsManager.SendPushDeregistration(typ, Register.AppId, user.Eskey, handle).ConfigureAwait(false);
        }

        /// <summary>
        /// These three option getters have no catch. Their Load...OptionAsync callers turn
        /// exceptions into false.
        /// </summary>
        public async Task<bool> GetChangeEventsOption()
        {
            return await DataManagerComp.Instance.GetChangeEventsOption();
        }

        public async Task<bool> GetInstructorCategoryOption()
        {
            return await DataManagerComp.Instance.GetInstructorCategoryOption();
        }

        public async Task<bool> GetShowEventCodeOption()
        {
            return await DataManagerComp.Instance.GetShowEventCodeOption();
        }

        /// <summary>
        /// Sends the read flag for one message with the user's Eskey, or returns false without a
        /// user. Messages and MessageCount are not updated here and show the change only after
        /// LoadMessages runs again.
        /// </summary>
        public async Task<bool> ChangeMessageReadStatus(string messageId, bool read)
        {
            AuthUser user = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return false;
            }

            return await DataManagerComp.Instance.EsWsManager.ChangeMessageReadStatus(messageId, user.Eskey, read).ConfigureAwait(false);
        }

        /// <summary>
        /// Resets NextEvent, the message data, Contact, two of the option flags,
        /// AppointmentDetailEvent and the calendar, instructor-date and unconfirmed caches.
        /// Contents, resources, students, lecturers, ProfileImage, PushBehavior,
        /// InstructorCategoryOption and the other Next properties keep their values.
        /// </summary>
        public void ClearData()
        {
            NextEvent = null;
            MessageCount = "0";
            Messages = null;
            Contact = null;
            ChangeEventsOption = false;
            ShowEventCodeOption = false;

            // The caches are replaced with new empty objects, so the next reads return null until
            // each range is loaded again.
            _calendarAppointmentsDictionary = new Dictionary<string, IEnumerable<AppointmentBase>>();
            _calendarAppointmentsList = new List<AppointmentBase>();
            _instructorDatesDictionary = new Dictionary<string, IEnumerable<InstructorDate>>();
            _instructorDatesList = new List<InstructorDate>();
            _unconfirmedEventsDictionary = new Dictionary<string, IEnumerable<Event>>();
            _unconfirmedEventsList = new List<Event>();

            AppointmentDetailEvent = null;
        }

        /// <summary>
        /// Returns false on any exception without tracking it, unlike SendPasswordReset.
        /// </summary>
        public async Task<bool> SendPasswordChange(string pwOld, string pwNew)
        {
            try
            {
                return await DataManagerComp.Instance.SendPasswordChangeAsync(pwOld, pwNew).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the password together with the new address. False on any exception.
        /// </summary>
        public async Task<bool> SendMailChange(string pw, string mail)
        {
            try
            {
                return await DataManagerComp.Instance.SendMailChangeAsync(pw, mail).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Tracks the exception before falling through to false.
        /// </summary>
        public async Task<bool> SendPasswordReset(string user, string mail, string serverUrl)
        {
            try
            {
                return await DataManagerComp.Instance.SendPasswordResetAsync(user, mail, serverUrl).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns false when the lookup throws.
        /// </summary>
        public async Task<bool> GetProfileImageChangeable()
        {
            try
            {
                return await DataManagerComp.Instance.GetProfileImageChangeableAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Falls back to 2 when the call throws.
        /// </summary>
        public async Task<int> GetPushBehavior()
        {
            try
            {
                return await DataManagerComp.Instance.GetPushBehaviorAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return 2;
            }
        }
    }
}
