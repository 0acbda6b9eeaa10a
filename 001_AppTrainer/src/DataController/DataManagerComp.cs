/*
 * Acts as the data access layer for the signed-in user. It wraps a web-service manager and reads
 * and writes Akavache's UserAccount cache under keys built from the user's Eskey. It also turns
 * fetched appointments and messages into user log entries and optional push notifications. Getters
 * return observables that yield cached data first and then refetch, depending on a force flag or
 * the Register cache age; command methods forward to the web-service manager, many after checking
 * for an authenticated user. CheckPersistAppointmentLog and CheckPersistMessageLog compare remote
 * data with stored snapshots, keep the newer copy and log created, updated and deleted items, each
 * guarded by its own instance flag against overlapping runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using AppTrainer.Core.DataControllerCore;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.DataController
{
    /// <summary>
    /// Concrete data manager on top of DataManagerCore. It reuses the base's static _instance slot
    /// and _esWSManager field and replaces how they are created, so both hold the comp variants
    /// that the methods below rely on.
    /// </summary>
    public class DataManagerComp : DataManagerCore
    {
        /// <summary>
        /// Set while CheckPersistMessageLog is running. A call that starts before the previous one
        /// has finished returns null instead of processing the same messages a second time. The
        /// flag is cleared in that method's finally block, so even a failed run releases it.
        /// </summary>
        private bool _isCheckPersistMessageLogRunning;
        /// <summary>
        /// Guard for CheckPersistAppointmentLog, with the same rule as the message flag.
        /// Overlapping calls, for example a push-triggered refresh arriving while a calendar page
        /// refresh is still awaiting the cache, get null back and produce no log entries or
        /// notification.
        /// </summary>
        private bool _isCheckPersistAppointmentLogRunning;

        /// <summary>
        /// Replaces whatever sits in the shared _instance slot with a new DataManagerComp, whose
        /// constructor re-runs WsSettingsComp.Initialize. Calling it again discards the earlier
        /// instance together with its lazily created web-service manager.
        /// </summary>
        public static new void Initialize()
        {
            _instance = new DataManagerComp();
        }

        public static new DataManagerComp Instance
        {
            get
            {
                // Creates the instance on first access. The slot is shared with the base class, so
                // if it already holds an object of another type, the as-cast below yields null
                // instead of creating a comp instance.
                if (_instance == null)
                    Initialize();

                return _instance as DataManagerComp;
            }
        }

        /// <summary>
        /// Runs the comp web-service settings setup on every construction, so each call to
        /// Initialize also repeats that setup before any request is made.
        /// </summary>
        public DataManagerComp()
        {
            WsSettingsComp.Initialize();
        }

        public new WsManagerComp EsWsManager
        {
            get
            {
                // Each access ensures the manager exists and copies its ApiVersion into the
                // persisted settings, so the stored API version is refreshed whenever a method
                // here talks to the web service. The as-cast yields null if the field was filled
                // with a different manager type beforehand.
                InitializeEsWSManager();
                Helpers.Settings.CurrentApiVersion = _esWSManager.ApiVersion;
                return _esWSManager as WsManagerComp;
            }
        }

        /// <summary>
        /// Creates the manager only once; later calls keep the same WsManagerComp, so whatever
        /// state it holds survives across requests until the singleton is replaced.
        /// </summary>
        protected override void InitializeEsWSManager()
        {
            if (_esWSManager == null)
                _esWSManager = new WsManagerComp();
        }

        /// <summary>
        /// Builds the per-user cache key for the message list. The current user's Eskey keeps
        /// users' caches apart; with no user or an empty Eskey every caller shares the default key.
        /// Example: Eskey abc gives cache_abc_messages, no user gives cache_default_messages.
        /// </summary>
        public static string GetCacheKeyMessages()
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_messages";
            else
                return "cache_default_messages";
        }

        /// <summary>
        /// Key for one calendar query. from and to are appended exactly as passed, so the same
        /// range written in another string format lands in a separate entry. Example: Eskey abc,
        /// from F, to T gives cache_abc_calendar_appointment_F_T. ClearCacheCalendar passes .* for
        /// both to turn this into a regular expression.
        /// </summary>
        private static string GetCacheKeyCalendarAppointments(string from, string to)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_calendar_appointment_" + from + "_" + to;
            else
                return "cache_default_calendar_appointment_" + from + "_" + to;
        }

        /// <summary>
        /// Key for one unconfirmed-events query, built like the calendar key. The unconfirmed_event
        /// segment differs from every pattern ClearCacheCalendar builds, so those entries are not
        /// removed by that method.
        /// </summary>
        private static string GetCacheKeyUnconfirmedEvents(string from, string to)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_unconfirmed_event_" + from + "_" + to;
            else
                return "cache_default_unconfirmed_event_" + from + "_" + to;
        }

        /// <summary>
        /// Key for one instructor-dates query, built like the calendar key. ClearCacheCalendar
        /// builds no pattern for the instructor_dates segment, so these entries remain after a
        /// calendar clear.
        /// </summary>
        private static string GetCacheKeyInstructorDates(string from, string to)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_instructor_dates_" + from + "_" + to;
            else
                return "cache_default_instructor_dates_" + from + "_" + to;
        }

        /// <summary>
        /// Returns false only when a user is signed in and that user's ActiveDirectory flag is
        /// false. With no user at all the method returns true, so callers cannot tell an Active
        /// Directory user from a missing one.
        /// </summary>
        public static bool GetADAuthUser()
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && authUser.ActiveDirectory == false)
                return false;

            return true;
        }

        /// <summary>
        /// Key for the contact record, used by GetContact and invalidated by ClearCache. Shares the
        /// per-user and default prefix rule of the other key builders.
        /// </summary>
        private static string GetCacheKeyContact()
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_contact";
            else
                return "cache_default_contact";
        }

        /// <summary>
        /// Key for one facility. The id is appended unchanged; a null id concatenates as empty,
        /// giving a key that ends in facility_ and is shared by every null lookup.
        /// </summary>
        private static string GetCacheKeyFacility(string faciltyId)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_facility_" + faciltyId;
            else
                return "cache_default_facility_" + faciltyId;
        }

        /// <summary>
        /// Key for the contents of one event. ClearCacheCalendar passes .* as the id so the
        /// resulting regular expression matches every contents key of the current user.
        /// </summary>
        private static string GetCacheKeyContents(string contentId)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_contents_" + contentId;
            else
                return "cache_default_contents_" + contentId;
        }

        /// <summary>
        /// Key for the resources of one event; ClearCacheCalendar removes all of them through a .*
        /// id, in the same way as contents.
        /// </summary>
        private static string GetCacheKeyResources(string resourceId)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_resources_" + resourceId;
            else
                return "cache_default_resources_" + resourceId;
        }

        /// <summary>
        /// Key for the students of one event. The pattern built from .* requires students_
        /// directly, so keys from the single-appointment variant, which continue with
        /// studentsSingleAppointment_, are not matched by ClearCacheCalendar.
        /// </summary>
        private static string GetCacheKeyStudents(string studentId)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_students_" + studentId;
            else
                return "cache_default_students_" + studentId;
        }

        /// <summary>
        /// Key for the participants of one single appointment; kept apart from the event student
        /// key by its own segment, and not cleared by ClearCacheCalendar.
        /// </summary>
        private static string GetCacheKeyStudentsSingleAppointment(string studentId)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_studentsSingleAppointment_" + studentId;
            else
                return "cache_default_studentsSingleAppointment_" + studentId;
        }

        /// <summary>
        /// Key for the lecturers of one event; ClearCacheCalendar clears all of the current user's
        /// lecturer keys through a .* id.
        /// </summary>
        private static string GetCacheKeyLecturers(string lecturerId)
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_lecturers_" + lecturerId;
            else
                return "cache_default_lecturers_" + lecturerId;
        }

        /// <summary>
        /// Key for the contact image. WriteProfileImageToCache writes this key, and
        /// DeleteProfileImageAsync and ClearCache invalidate it.
        /// </summary>
        private static string GetCacheKeyContactImage()
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_contact_image";
            else
                return "cache_default_contact_image";
        }

        /// <summary>
        /// Key for the profile image, read and filled by GetProfileImageAsync and invalidated by
        /// ClearCache. It is separate from the contact image key, so writing or invalidating one
        /// leaves the other unchanged.
        /// </summary>
        private static string GetCacheKeyProfileImage()
        {
            AuthUser authUser = Instance.EsAuthManager.GetAuthUserSync();

            if (authUser != null && !string.IsNullOrEmpty(authUser.Eskey))
                return "cache_" + authUser.Eskey + "_profile_image";
            else
                return "cache_default_profile_image";
        }

        /// <summary>
        /// Produces the heading for an aggregated import message from the earliest From and the
        /// latest To of the given appointments, using current-culture month names and a four-digit
        /// year.
        /// </summary>
        private static string GetRangeString(IEnumerable<AppointmentBase> data)
        {
            string messagesKey;
            // Min over an empty sequence throws, so at least one appointment is required; each
            // aggregation block below calls this only after its count is above zero, which
            // guarantees a non-empty list.
            DateTime oldest = data.Select(d => d.From).Min<DateTime>();
            DateTime youngest = data.Select(d => d.To).Max<DateTime>();

            // Example: the earliest start in March and the latest end in March of year Y yields
            // "March Y"; a start in March and an end in May yields "March Y - May Y". Both month
            // and year must match for the single form.
            if (oldest.Month == youngest.Month && oldest.Year == youngest.Year)
            {
                messagesKey = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(oldest.Month) + " " + oldest.ToString("yyyy");
            }
            else
            {
                messagesKey = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(oldest.Month) + " " + oldest.ToString("yyyy")
                + " - " + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(youngest.Month) + " " + youngest.ToString("yyyy");
            }

            return messagesKey;
        }

        /// <summary>
        /// Reconciles a fetched appointment range with the PersistAppointmentLogEntry snapshots in
        /// UserAccount. It updates changed snapshots and stores new ones, writes one aggregated
        /// Created entry per type, and removes snapshots missing from the remote list inside the
        /// range while logging them as Deleted. It returns a notification only for push requests
        /// with something new or changed; it returns null when already running, when remoteData is
        /// null, or on any exception.
        /// </summary>
        public async Task<InstantNotification> CheckPersistAppointmentLog(IEnumerable<AppointmentBase> remoteData, string from, string to, bool isPushRequest = false, AppointmentType? onlyType = null)
        {
            InstantNotification instantNotification = null;

            // A call made while another is still awaiting returns null at once; no cache work or
            // logging happens, so that round's changes are picked up only by a later call.
            if (_isCheckPersistAppointmentLogRunning)
                return null;

            try
            {
                _isCheckPersistAppointmentLogRunning = true;
                // One counter and one dictionary per appointment type collect new items during the
                // loop. Each dictionary maps an appointment to its display line and is ordered by
                // From afterwards to build a single summary entry per type.
                int newEventsCount = 0;
                int newInstructorDatesCount = 0;
                int newSingelAppointmentsCount = 0;
                int newPracticalTrainingUnitCount = 0;
                Dictionary<AppointmentBase, string> newEvents = new Dictionary<AppointmentBase, string>();
                Dictionary<AppointmentBase, string> newSingleAppointments = new Dictionary<AppointmentBase, string>();
                Dictionary<AppointmentBase, string> newPracticalTrainingUnits = new Dictionary<AppointmentBase, string>();
                Dictionary<AppointmentBase, string> newInstructorDates = new Dictionary<AppointmentBase, string>();
                // Set by any reported field difference or deletion, even when that difference is
                // not stored as a log entry, so a push request can yield a notification with no
                // new appointments.
                bool addedinstantNotification = false;

                // Both bounds must parse with the current culture before anything is compared; a
                // malformed string throws here, the catch returns null and no snapshot or log
                // entry is touched. The parsed values are used only in the deletion pass.
                if (!DateTime.TryParse(@from, out var dateFrom))
                    throw new Exception("Invalid DateTime format");

                if (!DateTime.TryParse(to, out var dateTo))
                    throw new Exception("Invalid DateTime format");

                // Null remote data ends the run before any snapshot is read; the finally block
                // still clears the guard and flushes the cache.
                if (remoteData == null)
                    return null;

                // Loads every stored snapshot of this user, not only those inside from and to, so
                // appointments first seen in another range are still recognised as known.
                var localData = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>();

                // With no snapshots at all, the else branch treats every remote appointment as new
                // and skips the deleted-today check; otherwise each remote item is matched by Key
                // against the snapshots.
                if (localData.Any())
                {
                    //take local appontments into account
                    foreach (AppointmentBase remoteEvent in remoteData)
                    {
                        // Any snapshot with the same Key marks the appointment as known; the
                        // following query picks the most recently Created one in case several
                        // entries share that key.
                        PersistAppointmentLogEntry local = localData.Where(e => e.Appointment.Key == remoteEvent.Key).FirstOrDefault();

                        if (local != null)
                        {
                            PersistAppointmentLogEntry p = localData.Where(e => e.Appointment.Key == remoteEvent.Key).OrderByDescending(x => x.Created).FirstOrDefault();
                            var localEvent = p.Appointment;

                            // Equal appointments need no work and go straight to the continue;
                            // which fields count as a change is decided by AppointmentBase's own
                            // Equals.
                            if (!localEvent.Equals(remoteEvent))
                            {
                                var logEntryChange = false;
                                // Fetched stamps decide which copy wins: a snapshot fetched later
                                // than the remote item is kept, and a log entry is written only
                                // when the remote item was fetched after the snapshot was last
                                // stored. Example: snapshot Created 10:00, remote Fetched 10:05
                                // sets logEntryChange; remote Fetched 09:55 updates the snapshot
                                // silently.
                                var remoteEvenFetchedDate = remoteEvent.Fetched;

                                //in anderem Gerät hochgeladen
                                if (localEvent.Fetched > remoteEvenFetchedDate)
                                    continue;

                                //von App hochgeladen
                                if (remoteEvenFetchedDate > p.Created)
                                    logEntryChange = true;

                                // The snapshot object is updated in place and stored again under
                                // the local key, so the next run compares against the remote
                                // version; flushing before the reload makes the fresh read include
                                // this write.
                                p.Created = DateTime.Now;
                                p.Appointment = remoteEvent;
                                await BlobCache.UserAccount.InsertObject(localEvent.Key.ToString(), p).ConfigureAwait(false);
                                await BlobCache.UserAccount.Flush().ConfigureAwait(false);

                                // Reloading keeps localData in step with the cache after each
                                // write, costing one full read for every changed appointment.
                                localData = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>();

                                // Built for every changed appointment; the type blocks below fill
                                // its type, anchor and one so-far/new pair per differing field,
                                // but it is stored only if the later check passes.
                                UserLogEntry userLogEntry = new UserLogEntry();

                                // Event changes are checked for time span, lecturer, note, room,
                                // course kind and description. A field whose remote value is empty
                                // is never reported, so clearing a value on the server produces no
                                // pair.
                                if (remoteEvent.Type == AppointmentType.Event)
                                {
                                    // The as-casts give null when Data is of another type; the
                                    // field checks below then throw, and the outer catch ends the
                                    // whole run with a null result.
                                    var remoteData2 = remoteEvent.Data as Event;
                                    var oldData = localEvent.Data as Event;

                                    userLogEntry.Type = UserLogEntryType.Event;
                                    userLogEntry.Action = UserLogEntryAction.Updated;
                                    userLogEntry.Anchor = localEvent.Key.ToString();
                                    userLogEntry.AnchorDate = DateTime.MinValue;
                                    userLogEntry.Created = DateTime.Now;
                                    userLogEntry.IsRead = false;

                                    // The title names the stored copy's DescriptionString, i.e.
                                    // the description before the change, and falls back to the
                                    // generic calendar text when it is empty.
                                    if (!string.IsNullOrEmpty(((Event)localEvent.Data).DescriptionString))
                                        userLogEntry.Title = string.Format(AppResources.was_updated, ((Event)localEvent.Data).DescriptionString);
                                    else
                                        userLogEntry.Title = AppResources.calendar_was_updated;

                                    // Times are compared in UTC, so values that differ only in
                                    // DateTime kind but name the same instant do not count.
                                    // Example: 09:00-10:00 moved to 09:30-10:30 adds a pair
                                    // showing the old and new spans, each in the current culture's
                                    // short date-time pattern g.
                                    if (!(remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) && remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime())))
                                    {
                                        string dateTimeFrom = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        string newDateTimeFrom = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, dateTimeFrom), string.Format(AppResources.date_new, newDateTimeFrom));
                                        addedinstantNotification = true;
                                    }

                                    if (!string.IsNullOrEmpty(remoteData2.LecturerDisplayname) && !remoteData2.LecturerDisplayname.Equals(oldData.LecturerDisplayname))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.lecturer_so_far, oldData.LecturerDisplayname), string.Format(AppResources.lecturer_new, remoteData2.LecturerDisplayname));
                                        addedinstantNotification = true;
                                    }
                                    // The note is compared only when the remote copy reports a
                                    // note as available; in that case the remote NoteLecturer must
                                    // be non-null for Equals to run without throwing.
                                    if (remoteData2.NoteAvailable && !remoteData2.NoteLecturer.Equals(oldData.NoteLecturer))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.note_so_far, oldData.NoteLecturer), string.Format(AppResources.note_new, remoteData2.NoteLecturer));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.RoomDescription) && !remoteData2.RoomDescription.Equals(oldData.RoomDescription))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.room_so_far, oldData.RoomDescription), string.Format(AppResources.room_new, remoteData2.RoomDescription));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.CourseKind) && !remoteData2.CourseKind.Equals(oldData.CourseKind))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.coursekind_so_far, oldData.CourseKind), string.Format(AppResources.coursekind_new, remoteData2.CourseKind));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.Description) && !remoteData2.Description.Equals(oldData.Description))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.description_so_far, oldData.Description), string.Format(AppResources.description_new, remoteData2.Description));
                                        addedinstantNotification = true;
                                    }
                                }
                                else if (remoteEvent.Type == AppointmentType.SingleAppointment)
                                {
                                    // Single appointments are checked for time span, institution,
                                    // facility, room, participant, course and description, using
                                    // the same empty-value rule and title rule as events.
                                    var remoteData2 = remoteEvent.Data as SingleAppointment;
                                    var oldData = localEvent.Data as SingleAppointment;

                                    userLogEntry.Type = UserLogEntryType.SingleAppointment;
                                    userLogEntry.Action = UserLogEntryAction.Updated;
                                    userLogEntry.Anchor = localEvent.Key.ToString();
                                    userLogEntry.AnchorDate = DateTime.MinValue;
                                    userLogEntry.Created = DateTime.Now;
                                    userLogEntry.IsRead = false;

                                    if (!string.IsNullOrEmpty(((SingleAppointment)localEvent.Data).DescriptionString))
                                        userLogEntry.Title = string.Format(AppResources.was_updated, ((SingleAppointment)localEvent.Data).DescriptionString);
                                    else
                                        userLogEntry.Title = AppResources.calendar_was_updated;

                                    // Same UTC span comparison as for events; single appointments
                                    // always use the from-until form with pattern g, with no
                                    // all-day variant.
                                    if (!(remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) && remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime())))
                                    {
                                        string dateTimeFrom = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        string newDateTimeFrom = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, dateTimeFrom), string.Format(AppResources.date_new, newDateTimeFrom));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.InstitutionDescription) && !remoteData2.InstitutionDescription.Equals(oldData.InstitutionDescription))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.facility_so_far, oldData.InstitutionDescription), string.Format(AppResources.facility_new, remoteData2.InstitutionDescription));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.FacilityDescription) && !remoteData2.FacilityDescription.Equals(oldData.FacilityDescription))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.institution_so_far, oldData.FacilityDescription), string.Format(AppResources.institution_new, remoteData2.FacilityDescription));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.RoomDescription) && !remoteData2.RoomDescription.Equals(oldData.RoomDescription))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.room_so_far, oldData.RoomDescription), string.Format(AppResources.room_new, remoteData2.RoomDescription));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.ParticipantName) && !remoteData2.ParticipantName.Equals(oldData.ParticipantName))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.participant_so_far, oldData.ParticipantName), string.Format(AppResources.participant_new, remoteData2.ParticipantName));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.CourseDescription) && !remoteData2.CourseDescription.Equals(oldData.CourseDescription))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.course_so_far, oldData.CourseDescription), string.Format(AppResources.course_new, remoteData2.CourseDescription));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.Description) && !remoteData2.Description.Equals(oldData.Description))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.description_so_far, oldData.Description), string.Format(AppResources.description_new, remoteData2.Description));
                                        addedinstantNotification = true;
                                    }
                                }
                                else if (remoteEvent.Type == AppointmentType.PracticalTrainingUnit)
                                {
                                    // Practical training units are checked for time span,
                                    // facility, student, course, description and content, with the
                                    // same empty-value rule.
                                    var remoteData2 = remoteEvent.Data as PracticalTrainingUnit;
                                    var oldData = localEvent.Data as PracticalTrainingUnit;

                                    userLogEntry.Type = UserLogEntryType.PracticalTrainingUnit;
                                    userLogEntry.Action = UserLogEntryAction.Updated;
                                    userLogEntry.Anchor = localEvent.Key.ToString();
                                    userLogEntry.AnchorDate = DateTime.MinValue;
                                    userLogEntry.Created = DateTime.Now;
                                    userLogEntry.IsRead = false;

                                    if (!string.IsNullOrEmpty(((PracticalTrainingUnit)localEvent.Data).DescriptionString))
                                        userLogEntry.Title = string.Format(AppResources.was_updated, ((PracticalTrainingUnit)localEvent.Data).DescriptionString);
                                    else
                                        userLogEntry.Title = AppResources.calendar_was_updated;

                                    if (!(remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) && remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime())))
                                    {
                                        string dateTimeFrom = string.Empty;
                                        string newDateTimeFrom = string.Empty;

                                        // Old and new copies are formatted by their own IsAllDay
                                        // flag, so a unit changed from timed to all-day shows a
                                        // from-until span on one side and a single date with
                                        // pattern d on the other.
                                        if (localEvent.IsAllDay)
                                        {
                                            dateTimeFrom = string.Format(AppResources.date_time_from_until_allday, localEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }
                                        else
                                        {
                                            dateTimeFrom = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }

                                        if (remoteEvent.IsAllDay)
                                        {
                                            newDateTimeFrom = string.Format(AppResources.date_time_from_until_allday, remoteEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }
                                        else
                                        {
                                            newDateTimeFrom = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }

                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, dateTimeFrom), string.Format(AppResources.date_new, newDateTimeFrom));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.FacilityDescription) && !remoteData2.FacilityDescription.Equals(oldData.FacilityDescription))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.institution_so_far, oldData.FacilityDescription), string.Format(AppResources.institution_new, remoteData2.FacilityDescription));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.StudentName) && !remoteData2.StudentName.Equals(oldData.StudentName))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.participant_so_far, oldData.StudentName), string.Format(AppResources.participant_new, remoteData2.StudentName));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.CourseDescription) && !remoteData2.CourseDescription.Equals(oldData.CourseDescription))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.course_so_far, oldData.CourseDescription), string.Format(AppResources.course_new, remoteData2.CourseDescription));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.Description) && !remoteData2.Description.Equals(oldData.Description))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.description_so_far, oldData.Description), string.Format(AppResources.description_new, remoteData2.Description));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.Content) && !remoteData2.Content.Equals(oldData.Content))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.content_so_far, oldData.Content), string.Format(AppResources.content_new, remoteData2.Content));
                                        addedinstantNotification = true;
                                    }
                                }
                                else if (remoteEvent.Type == AppointmentType.InstructorDate)
                                {
                                    // Instructor dates report only time span and description
                                    // changes; the all-day handling matches that of practical
                                    // training units.
                                    var remoteData2 = remoteEvent.Data as InstructorDate;
                                    var oldData = localEvent.Data as InstructorDate;

                                    userLogEntry.Type = UserLogEntryType.InstructorDate;
                                    userLogEntry.Action = UserLogEntryAction.Updated;
                                    userLogEntry.Anchor = localEvent.Key.ToString();
                                    userLogEntry.AnchorDate = DateTime.MinValue;
                                    userLogEntry.Created = DateTime.Now;
                                    userLogEntry.IsRead = false;

                                    if (!string.IsNullOrEmpty(((InstructorDate)localEvent.Data).DescriptionString))
                                        userLogEntry.Title = string.Format(AppResources.was_updated, ((InstructorDate)localEvent.Data).DescriptionString);
                                    else
                                        userLogEntry.Title = AppResources.calendar_was_updated;

                                    if (!(remoteEvent.From.ToUniversalTime().Equals(localEvent.From.ToUniversalTime()) && remoteEvent.To.ToUniversalTime().Equals(localEvent.To.ToUniversalTime())))
                                    {
                                        string dateTimeFrom = string.Empty;
                                        string newDateTimeFrom = string.Empty;

                                        if (localEvent.IsAllDay)
                                        {
                                            dateTimeFrom = string.Format(AppResources.date_time_from_until_allday, localEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }
                                        else
                                        {
                                            dateTimeFrom = string.Format(AppResources.date_time_from_until, localEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), localEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }

                                        if (remoteEvent.IsAllDay)
                                        {
                                            newDateTimeFrom = string.Format(AppResources.date_time_from_until_allday, remoteEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }
                                        else
                                        {
                                            newDateTimeFrom = string.Format(AppResources.date_time_from_until, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }

                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, dateTimeFrom), string.Format(AppResources.date_new, newDateTimeFrom));
                                        addedinstantNotification = true;
                                    }
                                    if (!string.IsNullOrEmpty(remoteData2.Description) && !remoteData2.Description.Equals(oldData.Description))
                                    {
                                        userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.description_so_far, oldData.Description), string.Format(AppResources.description_new, remoteData2.Description));
                                        addedinstantNotification = true;
                                    }
                                }

                                // Both conditions are needed: a change from a stale fetch, or one
                                // with no reportable difference, leaves only the updated snapshot
                                // behind. Each stored entry gets a fresh random key from
                                // KeyHelper, so it is added next to earlier entries rather than
                                // replacing one.
                                if (logEntryChange && userLogEntry.MessagesKeyValue.Count > 0)
                                {
                                    await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntry).ConfigureAwait(false);
                                    await BlobCache.UserAccount.Flush().ConfigureAwait(false);
                                }
                            }
                            // Known appointments, changed or not, stop here and never reach the
                            // new-appointment path below.
                            continue;
                        }

                        //local appointment not found
                        var userLogEntries = await BlobCache.UserAccount.GetAllObjects<UserLogEntry>();
                        // A remote appointment missing locally may be one this method logged as
                        // deleted earlier; a Deleted entry's RelatedKey holds the appointment key.
                        // All user log entries are read for each missing appointment.
                        UserLogEntry deletedLogEntry = userLogEntries.Where(userLogEntry => userLogEntry.RelatedKey == remoteEvent.Key && userLogEntry.Action == UserLogEntryAction.Deleted).FirstOrDefault();
                        // Only a deletion logged on today's calendar date suppresses the item.
                        // Example: deleted this morning and returned now, it is neither announced
                        // nor stored; if it is still returned tomorrow, it counts as new and is
                        // persisted then.
                        bool isNewAppointment = deletedLogEntry == null || deletedLogEntry.Created.Date != DateTime.Today;

                        // Items with null Data are skipped entirely, neither counted nor
                        // persisted, because every text line below casts Data to the concrete
                        // type.
                        if (isNewAppointment && remoteEvent.Data != null)
                        {
                            if (remoteEvent.Type == AppointmentType.Event)
                            {
                                newEventsCount++;
                                newEvents.Add(remoteEvent, string.Format(AppResources.event_import_string, ((Event)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                            }
                            else if (remoteEvent.Type == AppointmentType.PracticalTrainingUnit)
                            {
                                newPracticalTrainingUnitCount++;

                                // All-day units show only the start date with pattern d; other
                                // units show start and end with pattern g.
                                if (remoteEvent.IsAllDay)
                                {
                                    newPracticalTrainingUnits.Add(remoteEvent, string.Format(AppResources.practicaltrainingunit_import_string_allday, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture)));
                                }
                                else
                                {
                                    newPracticalTrainingUnits.Add(remoteEvent, string.Format(AppResources.practicaltrainingunit_import_string, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                                }
                            }
                            else if (remoteEvent.Type == AppointmentType.SingleAppointment)
                            {
                                newSingelAppointmentsCount++;
                                newSingleAppointments.Add(remoteEvent, string.Format(AppResources.singleappointment_import_string, ((SingleAppointment)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                            }
                            else if (remoteEvent.Type == AppointmentType.InstructorDate)
                            {
                                newInstructorDatesCount++;

                                // Three cases: all-day shows one date; a multi-day span running
                                // from midnight to midnight shows dates only; anything else shows
                                // full start and end times.
                                if (remoteEvent.IsAllDay)
                                {
                                    newInstructorDates.Add(remoteEvent, string.Format(AppResources.instructordate_import_string_allday, ((InstructorDate)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture)));
                                }
                                else if (remoteEvent.From.Date != remoteEvent.To.Date && remoteEvent.From.TimeOfDay.ToString() == "00:00:00" && remoteEvent.To.TimeOfDay.ToString() == "00:00:00")
                                {
                                    newInstructorDates.Add(remoteEvent, string.Format(AppResources.instructordate_import_string, ((InstructorDate)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.AddDays(-1).ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture)).Replace(AppResources.Time, string.Empty));
                                }
                                else
                                {
                                    newInstructorDates.Add(remoteEvent, string.Format(AppResources.instructordate_import_string, ((InstructorDate)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                                }
                            }

                            // Stored under the appointment key, the same key the update path and
                            // the deletion pass use, so later runs find this snapshot.
                            await BlobCache.UserAccount.InsertObject(remoteEvent.Key.ToString(), new PersistAppointmentLogEntry { Created = DateTime.Now, Appointment = remoteEvent }).ConfigureAwait(false);
                            await BlobCache.UserAccount.Flush().ConfigureAwait(false);

                            localData = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>();
                        }
                    }
                }
                else
                {
                    // First run for this user's cache: every remote appointment is announced and
                    // stored, with no Data null check and no deleted-today check.
                    foreach (AppointmentBase remoteEvent in remoteData)
                    {
                        if (remoteEvent.Type == AppointmentType.Event)
                        {
                            newEventsCount++;
                            newEvents.Add(remoteEvent, string.Format(AppResources.event_import_string, ((Event)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                        }
                        else if (remoteEvent.Type == AppointmentType.PracticalTrainingUnit)
                        {
                            newPracticalTrainingUnitCount++;

                            if (remoteEvent.IsAllDay)
                            {
                                newPracticalTrainingUnits.Add(remoteEvent, string.Format(AppResources.practicaltrainingunit_import_string_allday, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture)));
                            }
                            else
                            {
                                newPracticalTrainingUnits.Add(remoteEvent, string.Format(AppResources.practicaltrainingunit_import_string, ((PracticalTrainingUnit)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                            }
                        }
                        else if (remoteEvent.Type == AppointmentType.SingleAppointment)
                        {
                            newSingelAppointmentsCount++;
                            newSingleAppointments.Add(remoteEvent, string.Format(AppResources.singleappointment_import_string, ((SingleAppointment)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                        }
                        else if (remoteEvent.Type == AppointmentType.InstructorDate)
                        {
                            newInstructorDatesCount++;

                            if (remoteEvent.IsAllDay)
                            {
                                newInstructorDates.Add(remoteEvent, string.Format(AppResources.instructordate_import_string_allday, ((InstructorDate)remoteEvent.Data).DescriptionString, remoteEvent.From.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture)));
                            }
                            else if (remoteEvent.From.Date != remoteEvent.To.Date && remoteEvent.From.TimeOfDay.ToString() == "00:00:00" && remoteEvent.To.TimeOfDay.ToString() == "00:00:00")
                            {
                                // A multi-day midnight-to-midnight span uses the more-days text,
                                // shows the day before To as its end date and strips the time
                                // suffix from the result.
                                newInstructorDates.Add(remoteEvent, string.Format(AppResources.instructordate_import_string_moredays, ((InstructorDate)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.AddDays(-1).ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture)).Replace(AppResources.timesuffix, string.Empty));
                            }
                            else
                            {
                                newInstructorDates.Add(remoteEvent, string.Format(AppResources.instructordate_import_string, ((InstructorDate)remoteEvent.Data).DescriptionString, remoteEvent.From.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture), remoteEvent.To.ToString("g", System.Threading.Thread.CurrentThread.CurrentCulture)));
                            }
                        }

                        // Each appointment is written and flushed individually before the next
                        // one, so a failure part-way leaves the earlier ones stored.
                        await BlobCache.UserAccount.InsertObject(remoteEvent.Key.ToString(), new PersistAppointmentLogEntry { Created = DateTime.Now, Appointment = remoteEvent }).ConfigureAwait(false);
                        await BlobCache.UserAccount.Flush().ConfigureAwait(false);

                        localData = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>();
                    }
                }

                // One Created entry summarises all new events of this run. Example: 1 new event
                // gives the detail text with range and line, anchored to that event's key; 3 give
                // the detailed text with count 3 and three lines, Anchor null and AnchorDate the
                // earliest start date; 8 give only the count and range.
                if (newEventsCount > 0)
                {
                    UserLogEntry userLogEntryNew = new UserLogEntry
                    {
                        Type = UserLogEntryType.Event,
                        Action = UserLogEntryAction.Created,
                        Created = DateTime.Now,

                        //in aggreation this anchor overrides others in list
                        Anchor = null,

                        AnchorDate = DateTime.MinValue,
                        IsRead = false,
                        Title = AppResources.calendar_was_updated
                    };

                    // Ordering by From keeps both the joined lines and the appointment list handed
                    // to GetRangeString chronological.
                    var newEventsOrdered = newEvents.OrderBy(newEvent => newEvent.Key.From);
                    List<string> strings = new List<string>();
                    List<AppointmentBase> events = new List<AppointmentBase>();

                    if (newEventsOrdered != null)
                    {
                        foreach (var item in newEventsOrdered)
                        {
                            events.Add(item.Key);
                            strings.Add(item.Value);
                        }
                    }

                    var eventMessageKey = DataManagerComp.GetRangeString(events);
                    // Lines are joined with \n and trailing line breaks are trimmed, so a final
                    // description ending in a newline leaves no blank last line in the message.
                    var eventMessageValue = string.Join("\n", strings.ToArray()).TrimEnd('\r', '\n');

                    if (newEventsCount == 1)
                    {
                        userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.event_imported_detail, eventMessageKey, eventMessageValue));

                        // With exactly one new event, First returns that event and its Key becomes
                        // the anchor, so opening the entry can lead to that appointment.
                        var dateRange = newEvents.OrderBy(newEvent => newEvent.Key).First();
                        userLogEntryNew.Anchor = dateRange.Key.Key.ToString();
                        userLogEntryNew.AnchorDate = DateTime.MinValue;
                    }
                    else
                    {
                        // With several new events, the anchor is cleared and AnchorDate is set to
                        // the date of the earliest start, pointing to the first day of the
                        // imported batch rather than to a single item.
                        var dateRange = newEvents.OrderBy(newEvent => newEvent.Key.From).First();
                        userLogEntryNew.Anchor = null;
                        userLogEntryNew.AnchorDate = dateRange.Key.From.Date;

                        // More than five new events switch to the short form without individual
                        // lines; two to five keep the detailed list.
                        if (newEventsCount > 5)
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.events_imported, newEventsCount, eventMessageKey));
                        }
                        else
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.events_imported_detail, newEventsCount, eventMessageKey, eventMessageValue));
                        }
                    }

                    await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntryNew).ConfigureAwait(false);
                    await BlobCache.UserAccount.Flush().ConfigureAwait(false);
                }

                // Same aggregation as for events, with instructor-date texts: one item anchors to
                // its key, more anchor to the earliest start date, and more than five drop the
                // individual lines.
                if (newInstructorDatesCount > 0)
                {
                    UserLogEntry userLogEntryNew = new UserLogEntry
                    {
                        Type = UserLogEntryType.InstructorDate,
                        Action = UserLogEntryAction.Created,
                        Created = DateTime.Now,

                        //in aggreation this anchor overrides others in list
                        Anchor = null,

                        AnchorDate = DateTime.MinValue,
                        IsRead = false,
                        Title = AppResources.calendar_was_updated
                    };

                    // Ordered by start time so both the listed lines and the range heading follow
                    // the calendar order.
                    var newInstructorDatesOrdered = newInstructorDates.OrderBy(newInstructorDate => newInstructorDate.Key.From);
                    List<string> strings = new List<string>();
                    List<AppointmentBase> events = new List<AppointmentBase>();

                    if (newInstructorDatesOrdered != null)
                    {
                        foreach (var item in newInstructorDatesOrdered)
                        {
                            events.Add(item.Key);
                            strings.Add(item.Value);
                        }
                    }

                    var eventMessageKey = DataManagerComp.GetRangeString(events);
                    var eventMessageValue = string.Join("\n", strings.ToArray()).TrimEnd('\r', '\n');

                    if (newInstructorDatesCount == 1)
                    {
                        userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.instructordate_imported_detail, eventMessageKey, eventMessageValue));

                        var dateRange = newInstructorDates.OrderBy(newInstructorDate => newInstructorDate.Key).First();
                        userLogEntryNew.Anchor = dateRange.Key.Key.ToString();
                        userLogEntryNew.AnchorDate = DateTime.MinValue;
                    }
                    else
                    {
                        var dateRange = newInstructorDates.OrderBy(newInstructorDate => newInstructorDate.Key.From).First();
                        userLogEntryNew.Anchor = null;
                        userLogEntryNew.AnchorDate = dateRange.Key.From.Date;

                        if (newInstructorDatesCount > 5)
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.instructordates_imported, newInstructorDatesCount, eventMessageKey));
                        }
                        else
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.instructordates_imported_detail, newInstructorDatesCount, eventMessageKey, eventMessageValue));
                        }
                    }
                    await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntryNew).ConfigureAwait(false);
                    await BlobCache.UserAccount.Flush().ConfigureAwait(false);
                }
                
                // Same aggregation for single appointments, using their own singular, detailed and
                // short texts.
                if (newSingelAppointmentsCount > 0)
                {
                    UserLogEntry userLogEntryNew = new UserLogEntry
                    {
                        Type = UserLogEntryType.SingleAppointment,
                        Action = UserLogEntryAction.Created,
                        Created = DateTime.Now,

                        //in aggreation this anchor overrides others in list
                        Anchor = null,

                        AnchorDate = DateTime.MinValue,
                        IsRead = false,
                        Title = AppResources.calendar_was_updated
                    };

                    // Chronological order again decides the line order and the range heading
                    // passed to GetRangeString.
                    var newSingleAppointmentsOrdered = newSingleAppointments.OrderBy(newSingleAppointment => newSingleAppointment.Key.From);
                    List<string> strings = new List<string>();
                    List<AppointmentBase> events = new List<AppointmentBase>();

                    if (newSingleAppointmentsOrdered != null)
                    {
                        foreach (var item in newSingleAppointmentsOrdered)
                        {
                            events.Add(item.Key);
                            strings.Add(item.Value);
                        }
                    }

                    var eventMessageKey = DataManagerComp.GetRangeString(events);
                    var eventMessageValue = string.Join("\n", strings.ToArray()).TrimEnd('\r', '\n');

                    if (newSingelAppointmentsCount == 1)
                    {
                        userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.singleappointment_imported_detail, eventMessageKey, eventMessageValue));

                        var dateRange = newSingleAppointments.OrderBy(newSingleAppointment => newSingleAppointment.Key).First();
                        userLogEntryNew.Anchor = dateRange.Key.Key.ToString();
                        userLogEntryNew.AnchorDate = DateTime.MinValue;
                    }
                    else
                    {
                        var dateRange = newSingleAppointments.OrderBy(newSingleAppointment => newSingleAppointment.Key.From).First();
                        userLogEntryNew.Anchor = null;
                        userLogEntryNew.AnchorDate = dateRange.Key.From.Date;

                        if (newSingelAppointmentsCount > 5)
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.singleappointments_imported, newSingelAppointmentsCount, eventMessageKey));
                        }
                        else
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.singleappointments_imported_detail, newSingelAppointmentsCount, eventMessageKey, eventMessageValue));
                        }
                    }
                    await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntryNew).ConfigureAwait(false);
                    await BlobCache.UserAccount.Flush().ConfigureAwait(false);
                }

                // Same aggregation for practical training units; their lines were built with the
                // all-day date-only form where it applied.
                if (newPracticalTrainingUnitCount > 0)
                {
                    UserLogEntry userLogEntryNew = new UserLogEntry
                    {
                        Type = UserLogEntryType.PracticalTrainingUnit,
                        Action = UserLogEntryAction.Created,
                        Created = DateTime.Now,

                        //in aggreation this anchor overrides others in list
                        Anchor = null,

                        AnchorDate = DateTime.MinValue,
                        IsRead = false,
                        Title = AppResources.calendar_was_updated
                    };

                    // Chronological order for the unit lines and range heading, as in the other
                    // types.
                    var newPracticalTrainingUnitsOrdered = newPracticalTrainingUnits.OrderBy(newPracticalTrainingUnit => newPracticalTrainingUnit.Key.From);
                    List<string> strings = new List<string>();
                    List<AppointmentBase> events = new List<AppointmentBase>();

                    if (newPracticalTrainingUnitsOrdered != null)
                    {
                        foreach (var item in newPracticalTrainingUnitsOrdered)
                        {
                            events.Add(item.Key);
                            strings.Add(item.Value);
                        }
                    }

                    var eventMessageKey = DataManagerComp.GetRangeString(events);
                    var eventMessageValue = string.Join("\n", strings.ToArray()).TrimEnd('\r', '\n');

                    if (newPracticalTrainingUnitCount == 1)
                    {
                        userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.practicaltrainingunit_imported_detail, eventMessageKey, eventMessageValue));

                        var dateRange = newPracticalTrainingUnits.OrderBy(newPracticalTrainingUnit => newPracticalTrainingUnit.Key).First();
                        userLogEntryNew.Anchor = dateRange.Key.Key.ToString();
                        userLogEntryNew.AnchorDate = DateTime.MinValue;
                    }
                    else
                    {
                        var dateRange = newPracticalTrainingUnits.OrderBy(newPracticalTrainingUnit => newPracticalTrainingUnit.Key.From).First();
                        userLogEntryNew.Anchor = null;
                        userLogEntryNew.AnchorDate = dateRange.Key.From.Date;

                        if (newPracticalTrainingUnitCount > 5)
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.practicaltrainingunits_imported, newPracticalTrainingUnitCount, eventMessageKey));
                        }
                        else
                        {
                            userLogEntryNew.MessagesKeyValue.Add("new", string.Format(AppResources.practicaltrainingunits_imported_detail, newPracticalTrainingUnitCount, eventMessageKey, eventMessageValue));
                        }
                    }

                    await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntryNew).ConfigureAwait(false);
                    await BlobCache.UserAccount.Flush().ConfigureAwait(false);
                }

                //remove remote deleted appointments
                IEnumerable<PersistAppointmentLogEntry> locals = await BlobCache.UserAccount.GetAllObjects<PersistAppointmentLogEntry>();

                if (locals.Any())
                {
                    foreach (var local in locals)
                    {
                        // A snapshot counts as deleted remotely only when no remote item has its
                        // Key. The next check skips it when any remote item was fetched before the
                        // snapshot's own fetch, meaning this remote list may be older than the
                        // stored copy.
                        if (remoteData?.Where(remoteEntry => remoteEntry.Key == local.Appointment.Key).FirstOrDefault() == null)
                        {
                            //vor der gespeicherten Kopie abgerufen
                            if (remoteData.Any(remoteEntry => remoteEntry.Fetched < local.Appointment.Fetched))
                                continue;

                            DateTime remoteMin = DateTime.MaxValue;
                            DateTime remoteMax = DateTime.MinValue;

                            if (remoteData != null)
                            {
                                foreach (var appointment in remoteData)
                                {
                                    if (appointment.From < remoteMin)
                                        remoteMin = appointment.From;

                                    if (appointment.To > remoteMax)
                                        remoteMax = appointment.To;
                                }
                            }
                            //only push notification that remote appointments are deleted if appointment is in the current timerange (append instead of overwrite)
                            if (local.Appointment.From >= dateFrom && local.Appointment.To <= dateTo && (onlyType == null || local.Appointment.Type == onlyType))
                            {
                                //one notification for each appointment against abusing through many deleted appointments
                                UserLogEntry userLogEntryDeleted = new UserLogEntry
                                {
                                    Action = UserLogEntryAction.Deleted,
                                    Created = DateTime.Now,
                                    Anchor = null,
                                    AnchorDate = DateTime.MinValue,
                                    RelatedKey = local.Appointment.Key,
                                    IsRead = false,
                                    Title = AppResources.calendar_was_updated
                                };

                                // Reached only for snapshots inside dateFrom to dateTo and, when
                                // onlyType is given, of that type; a missing appointment from
                                // another range is kept, since this remote list could not contain
                                // it. Each deletion gets its own entry, titled with the
                                // appointment's Description and its day span.
                                if (local.Appointment.Type == AppointmentType.Event)
                                {
                                    userLogEntryDeleted.Type = UserLogEntryType.Event;
                                    // Deleted events show start and end dates only, pattern d,
                                    // without times.
                                    var dateTimeFrom = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                    userLogEntryDeleted.MessagesKeyValue.Add(string.Format(AppResources.event_deleted, ((Event)local.Appointment.Data).Description), string.Format(AppResources.time_span, dateTimeFrom));
                                    addedinstantNotification = true;
                                }
                                else if (local.Appointment.Type == AppointmentType.InstructorDate)
                                {
                                    userLogEntryDeleted.Type = UserLogEntryType.InstructorDate;

                                    string dateTimeFrom = string.Empty;

                                    // Instructor dates follow the import rules: a single date for
                                    // all-day, the day before To for midnight-to-midnight spans
                                    // with the time suffix removed, otherwise start and end dates.
                                    if (local.Appointment.IsAllDay)
                                    {
                                        dateTimeFrom = string.Format(AppResources.date_time_from_until_allday, local.Appointment.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                    }
                                    else
                                    {
                                        if (local.Appointment.From.Date != local.Appointment.To.Date && local.Appointment.From.TimeOfDay.ToString() == "00:00:00" && local.Appointment.To.TimeOfDay.ToString() == "00:00:00")
                                        {
                                            dateTimeFrom = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture), local.Appointment.To.AddDays(-1).ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture)).Replace(AppResources.timesuffix, string.Empty);
                                        }
                                        else
                                        {
                                            dateTimeFrom = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                        }
                                    }

                                    userLogEntryDeleted.MessagesKeyValue.Add(string.Format(AppResources.instructordate_deleted, ((InstructorDate)local.Appointment.Data).Description), string.Format(AppResources.time_span, dateTimeFrom));
                                    addedinstantNotification = true;
                                }
                                else if (local.Appointment.Type == AppointmentType.SingleAppointment)
                                {
                                    userLogEntryDeleted.Type = UserLogEntryType.SingleAppointment;
                                    var dateTimeFrom = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                    userLogEntryDeleted.MessagesKeyValue.Add(string.Format(AppResources.singleappointment_deleted, ((SingleAppointment)local.Appointment.Data).Description), string.Format(AppResources.time_span, dateTimeFrom));
                                    addedinstantNotification = true;
                                }
                                else if (local.Appointment.Type == AppointmentType.PracticalTrainingUnit)
                                {
                                    userLogEntryDeleted.Type = UserLogEntryType.PracticalTrainingUnit;
                                    string dateTimeFrom = string.Empty;

                                    // Deleted units show a single date when all-day, otherwise
                                    // start and end dates with pattern d.
                                    if (local.Appointment.IsAllDay)
                                    {
                                        dateTimeFrom = string.Format(AppResources.date_time_from_until_allday, local.Appointment.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                    }
                                    else
                                    {
                                        dateTimeFrom = string.Format(AppResources.date_until, local.Appointment.From.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture), local.Appointment.To.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture));
                                    }

                                    userLogEntryDeleted.MessagesKeyValue.Add(string.Format(AppResources.practicaltrainingunit_deleted, ((PracticalTrainingUnit)local.Appointment.Data).Description), string.Format(AppResources.time_span, dateTimeFrom));
                                    addedinstantNotification = true;
                                }

                                // Removing the snapshot together with a Deleted entry carrying
                                // RelatedKey is what lets the new-appointment path recognise a
                                // same-day return of this appointment and keep it out of the
                                // created entries.
                                await BlobCache.UserAccount.InvalidateObject<PersistAppointmentLogEntry>(local.Appointment.Key.ToString()).ConfigureAwait(false);
                                await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntryDeleted).ConfigureAwait(false);
                                await BlobCache.UserAccount.Flush().ConfigureAwait(false);
                            }
                        }
                    }
                }

                if (isPushRequest)
                {
                    // The new-item total covers items from either branch; addedinstantNotification
                    // additionally covers reported differences and deletions, so any one of them
                    // is enough for a notification of type appointment.
                    var newValuesCount = newEventsCount + newInstructorDatesCount + newSingelAppointmentsCount + newPracticalTrainingUnitCount;
                    if (newValuesCount > 0 || addedinstantNotification)
                    {
                        instantNotification = new InstantNotification
                        {
                            Type = "appointment"
                        };

                        if (newValuesCount == 1)
                        {
                            instantNotification.Title = AppResources.your_calendar_has_been_updated;
                            instantNotification.Content = AppResources.click_to_show;
                        }
                        else
                        {
                            instantNotification.Title = AppResources.your_calendar_has_been_updated;
                            instantNotification.Content = AppResources.click_to_show;
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Any failure, such as bad date strings, failed casts or cache errors, returns
                // null; snapshots and log entries written before the failure stay in the cache.
                return null;
            }
            finally
            {
                // Clearing the flag here lets the next call run whatever the outcome, and the
                // final Flush writes pending cache changes even after an exception.
                _isCheckPersistAppointmentLogRunning = false;
                await BlobCache.UserAccount.Flush().ConfigureAwait(false);
            }

            return instantNotification;
        }

        /// <summary>
        /// Reconciles fetched messages with PersistMessageLogEntry snapshots: changed messages are
        /// overwritten and logged field by field, and unknown ones are stored and summarised in one
        /// Created entry. It returns a notification only for push requests with new or changed
        /// messages, and null when already running, when remoteMessages is null, or on any
        /// exception.
        /// </summary>
        public async Task<InstantNotification> CheckPersistMessageLog(IEnumerable<Message> remoteMessages, bool isPushRequest = false)
        {
            InstantNotification instantNotification = null;

            if (_isCheckPersistMessageLogRunning)
                return null;

            try
            {
                _isCheckPersistMessageLogRunning = true;

                List<string> newMessages = new List<string>();
                int newMessagesCount = 0;
                bool addedinstantNotification = false;

                // With null input nothing is read or written and the method returns null through
                // the unchanged notification variable.
                if (remoteMessages != null)
                {
                    // Snapshots are loaded once and not reloaded after inserts, so every match in
                    // the loop below is made against the state at the start of the run.
                    var locals = await BlobCache.UserAccount.GetAllObjects<PersistMessageLogEntry>();

                    foreach (Message remoteMessage in remoteMessages)
                    {
                        if (locals.Any(e => e.Message.Key == remoteMessage.Key))
                        {
                            // Several entries may share a key; the most recently Created one is
                            // compared and updated.
                            var local = locals.Where(e => e.Message.Key == remoteMessage.Key).OrderByDescending(x => x.Created).FirstOrDefault();
                            var localMessage = local.Message;
                            if (!localMessage.Equals(remoteMessage))
                            {
                                // The snapshot is updated in place and stored again under the
                                // message key; unlike the appointment path there is no Fetched
                                // comparison, so the remote copy always replaces a differing local
                                // one.
                                local.Created = DateTime.Now;
                                local.Message = remoteMessage;

                                await BlobCache.UserAccount.InsertObject(localMessage.Key, local).ConfigureAwait(false);

                                // Subjects of updated messages are collected too, so the push
                                // title counts new and changed messages together, while
                                // newMessagesCount counts only new ones.
                                newMessages.Add(remoteMessage.Subject);

                                // This update entry is stored even when none of the four checks
                                // below adds a pair, as long as Equals reported a difference.
                                UserLogEntry userLogEntry = new UserLogEntry
                                {
                                    Type = UserLogEntryType.Message,
                                    Action = UserLogEntryAction.Updated,
                                    Created = DateTime.Now,
                                    Anchor = localMessage.Key,
                                    IsRead = false,
                                    Title = AppResources.message_was_updated
                                };

                                if (!remoteMessage.Subject.Equals(localMessage.Subject))
                                {
                                    userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.subject_so_far, localMessage.Subject), string.Format(AppResources.subject_new, remoteMessage.Subject));
                                    addedinstantNotification = true;
                                }
                                if (!remoteMessage.Content.Equals(localMessage.Content))
                                {
                                    userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.content_so_far, localMessage.Content), string.Format(AppResources.content_new, remoteMessage.Content));
                                    addedinstantNotification = true;
                                }
                                // A sender change is reported only when both senders are
                                // non-empty, they differ, and the new one is not the localized
                                // no-sender text.
                                if (!string.IsNullOrEmpty(remoteMessage.Sender) && !string.IsNullOrEmpty(localMessage.Sender) && !remoteMessage.Sender.Equals(localMessage.Sender) && !remoteMessage.Sender.Equals(AppResources.no_sender))
                                {
                                    userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.sender_so_far, localMessage.Sender), string.Format(AppResources.sender_new, remoteMessage.Sender));
                                    addedinstantNotification = true;
                                }
                                // Creation dates are compared in UTC; the pair shows both values
                                // formatted by string.Format with the current culture's default
                                // DateTime format.
                                if (!remoteMessage.CreationDate.ToUniversalTime().Equals(localMessage.CreationDate.ToUniversalTime()))
                                {
                                    userLogEntry.MessagesKeyValue.Add(string.Format(AppResources.date_so_far, localMessage.CreationDate), string.Format(AppResources.date_new, remoteMessage.CreationDate));
                                    addedinstantNotification = true;
                                }

                                await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntry).ConfigureAwait(false);
                            }
                            continue;
                        }

                        // A message whose key has no snapshot is stored as new; this method does
                        // not flush, leaving persistence timing to the cache.
                        await BlobCache.UserAccount.InsertObject(remoteMessage.Key, new PersistMessageLogEntry { Created = DateTime.Now, Message = remoteMessage }).ConfigureAwait(false);

                        newMessages.Add(remoteMessage.Subject);
                        newMessagesCount++;
                    }

                    if (newMessagesCount > 0)
                    {
                        UserLogEntry userLogEntry = new UserLogEntry
                        {
                            Type = UserLogEntryType.Message,
                            Action = UserLogEntryAction.Created,
                            Created = DateTime.Now,
                            IsRead = false,
                            Title = AppResources.messages_were_updated
                        };

                        // One new message uses the singular text; more pass the count to the
                        // plural text. Example: 4 new messages give the plural text with 4.
                        if (newMessagesCount == 1)
                        {
                            userLogEntry.MessagesKeyValue.Add("new", AppResources.message_imported);
                        }
                        else
                        {
                            userLogEntry.MessagesKeyValue.Add("new", string.Format(AppResources.messages_imported, newMessagesCount));
                        }

                        await BlobCache.UserAccount.InsertObject(KeyHelper.InsecureRandom(), userLogEntry).ConfigureAwait(false);
                    }
                    // Requires a push request and at least one new or changed message, or a
                    // reported field difference.
                    if (isPushRequest && (newMessages.Count > 0 || addedinstantNotification))
                    {
                        instantNotification = new InstantNotification
                        {
                            Type = "message"
                        };

                        // Example: one new plus one updated message gives a count of 2 and the
                        // plural title; a single updated message alone gives the singular title.
                        if (newMessages.Count == 1)
                        {
                            instantNotification.Title = AppResources.you_have_a_new_message;
                            instantNotification.Content = AppResources.click_to_show;
                        }
                        else
                        {
                            instantNotification.Title = AppResources.you_have_new_messages_empty;
                            instantNotification.Content = AppResources.click_to_show;
                        }

                        // Any reported field difference replaces the title with the
                        // messages-updated text, whatever the count.
                        if (addedinstantNotification)
                        {
                            instantNotification.Title = AppResources.messages_were_updated;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a null Subject or Content in a compared message, returns
                // null; entries inserted before the failure stay stored.
                return null;
            }
            finally
            {
                // Only the flag is reset here; unlike the appointment method there is no final
                // Flush.
                _isCheckPersistMessageLogRunning = false;
            }

            return instantNotification;
        }

        /// <summary>
        /// GetAndFetchLatest yields the cached list first and then the fetched one. A forced call
        /// always fetches; otherwise it fetches only when the cached entry is older than Register's
        /// hours, minutes and seconds. Example: with 0:05:00, an entry 3 minutes old is returned
        /// alone, while one 6 minutes old is returned and then refreshed.
        /// </summary>
        public IObservable<IEnumerable<Message>> GetMessages(bool forceUpdate = false)
        {
            IObservable<IEnumerable<Message>> messages;

            if (forceUpdate)
            {
                messages = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyMessages(), () => EsWsManager.GetMessages(), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                messages = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyMessages(), () => EsWsManager.GetMessages(), offset => DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds), DataManagerCore.GetCacheMaxValidationTime());
            }

            return messages;
        }

        public async Task<IObservable<IEnumerable<AppointmentBase>>> GetCalendarAppointments(string from, string to, bool forceUpdate)
        {
            // The parameter is overwritten, so every call takes the always-fetch branch and the
            // GetOrFetchObject branch below is not reached.
            forceUpdate = true;

            IObservable<IEnumerable<AppointmentBase>> appointments;

            if (forceUpdate)
            {
                // Yields any cached list for this exact from/to pair, then the server result,
                // which replaces the cache entry with an expiry from GetCacheMaxValidationTime.
                appointments = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyCalendarAppointments(from, to), () => EsWsManager.GetCalendarAppointments(from, to), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                appointments = BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyCalendarAppointments(from, to), () => EsWsManager.GetCalendarAppointments(from, to), (DataManagerCore.GetCacheMaxValidationTime()));
            }

            return appointments;
        }

        /// <summary>
        /// Forced calls always refetch after yielding the cached list; otherwise GetOrFetchObject
        /// returns the cached list if present and contacts the server only on a miss or an expired
        /// entry. The observable is built synchronously even though the method is async.
        /// </summary>
        public async Task<IObservable<IEnumerable<Event>>> GetUnconfirmedEvents(string from, string to, bool forceUpdate)
        {
            IObservable<IEnumerable<Event>> events;

            if (forceUpdate)
            {
                events = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyUnconfirmedEvents(from, to), () => EsWsManager.GetUnconfirmedEvents(from, to), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                events = BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyUnconfirmedEvents(from, to), () => EsWsManager.GetUnconfirmedEvents(from, to), (DataManagerCore.GetCacheMaxValidationTime()));
            }

            return events;
        }

        /// <summary>
        /// Removes cached calendar ranges, students, contents, resources and lecturers of the
        /// current user by passing .* as the variable part, which ClearCacheForKey treats as a
        /// regular expression. Unconfirmed-event and instructor-date entries are not matched.
        /// </summary>
        public async Task ClearCacheCalendar()
        {
            await ClearCacheForKey(GetCacheKeyCalendarAppointments(".*", ".*"));
            await ClearCacheForKey(GetCacheKeyStudents(".*"));
            await ClearCacheForKey(GetCacheKeyContents(".*"));
            await ClearCacheForKey(GetCacheKeyResources(".*"));
            await ClearCacheForKey(GetCacheKeyLecturers(".*"));
        }

        public async Task ClearCacheForKey(string key)
        {
            // Scans every key of the UserAccount cache, so the cost grows with everything stored
            // there.
            var keys = await BlobCache.UserAccount.GetAllKeys();

            if (keys != null)
            {
                // The key is a regular expression and IsMatch is unanchored, so it matches
                // anywhere in a cache key, and characters in the Eskey or ids are read as regex
                // syntax. Example: cache_abc_contents_.* matches cache_abc_contents_42.
                Regex rx = new Regex(key);
                var collectOfKeys = keys.Where(k => rx.IsMatch(k));

                // Invalidation runs only when at least one key matched; Count enumerates the
                // filtered keys once more to decide that.
                if (collectOfKeys != null && collectOfKeys.Count() > 0)
                    await BlobCache.UserAccount.Invalidate(collectOfKeys);
            }
        }

        public async Task<IObservable<IEnumerable<InstructorDate>>> GetInstructorDates(string from, string to, bool forceUpdate)
        {
            IObservable<IEnumerable<InstructorDate>> dates;
            if (forceUpdate)
            {
                // A forced fetch stores the result with an expiry five seconds ahead, so a later
                // non-forced call soon finds no valid entry and fetches again.
                dates = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyInstructorDates(from, to), async () => await EsWsManager.GetInstructorDates(from, to), offset => true, (DateTime.Now.AddSeconds(5)));
            }
            else
            {
                // Non-forced calls use the cached dates while the entry is valid and fetch only on
                // a miss.
                dates = BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyInstructorDates(from, to), async () => await EsWsManager.GetInstructorDates(from, to), (GetCacheMaxValidationTime()));
            }

            return dates;
        }

        public IObservable<Contact> GetContact(bool forceUpdate = false)
        {
            try
            {
                // The try only covers building the observable; errors during the fetch reach
                // subscribers through the observable's error channel. A forced call always
                // refetches, otherwise only after Register's cache age.
                if (forceUpdate)
                    return BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyContact(), async () => await EsWsManager.GetContact(), offset => true, DataManagerCore.GetCacheMaxValidationTime());
                else
                    return BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyContact(), async () => await EsWsManager.GetContact(), offset => DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds), DataManagerCore.GetCacheMaxValidationTime());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<bool> GetChangeEventsOption()
        {
            try
            {
                // Reads the change-events option straight from the server each time, with no
                // caching.
                return await EsWsManager.GetChangeEventsOption().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<bool> GetInstructorCategoryOption()
        {
            try
            {
                // Read directly from the server on every call, like the other option getters.
                return await EsWsManager.GetInstructorCategoryOption().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<bool> GetShowEventCodeOption()
        {
            try
            {
                // Reads the show-event-code option live from the server; nothing here caches it.
                return await EsWsManager.GetShowEventCodeOption().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<CheckResult> ChangeEventState(Guid id, int state)
        {
            try
            {
                // Passes the event id and integer state through unchanged and returns the server's
                // check result.
                return await EsWsManager.ChangeEventState(id, state);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<CheckResult> ChangeStudentState(Guid eventId, Guid eventStudentId, int? absenceInMin, string remark, bool? participationConfirmed, int? absenceInMinOld, bool? participationConfirmedOld)
        {
            try
            {
                // Forwards both the new values and the previous ones, absence minutes and
                // participation confirmation, unchanged to the server.
                return await EsWsManager.ChangeStudentState(eventId, eventStudentId, absenceInMin, remark, participationConfirmed, absenceInMinOld, participationConfirmedOld);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<CheckResult> ConfirmParticipation(Guid contactId, Guid eventId)
        {
            try
            {
                // Confirms one contact's participation in one event through the server; no cache
                // entry is updated here.
                return await EsWsManager.ConfirmParticipation(contactId, eventId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<Event> GetEvent(Guid? id)
        {
            try
            {
                // Loads one event directly from the server; the id may be null and is passed
                // through as is.
                return await EsWsManager.GetEvent(id);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<InstructorDate> GetInstructorDate(Guid? id)
        {
            try
            {
                // Loads one instructor date from the server, bypassing the instructor-dates cache.
                return await EsWsManager.GetInstructorDate(id);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<bool> DeleteInstructorDateAsync(Guid dateId)
        {
            try
            {
                // Only a signed-in user reaches the server; without one the method returns false
                // without any request. Cached instructor-date lists are not invalidated here.
                if (await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null)
                {
                    return await EsWsManager.DeleteInstructorDateAsync(dateId).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        public async Task<bool> CreateInstructorDateAsync(Dictionary<string, string> parameters) {
            try
            {
                // Creates an instructor date from the given parameter map when a user is signed
                // in; otherwise returns false.
                if (await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null)
                {
                    return await EsWsManager.CreateInstructorDateAsync(parameters).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        public async Task<bool> UpdateInstructorDateAsync(Guid dateId, Dictionary<string, string> parameters) {
            try
            {
                // Updates the given instructor date with the parameter map when a user is signed
                // in; otherwise returns false.
                if (await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null)
                {
                    return await EsWsManager.UpdateInstructorDateAsync(dateId, parameters).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        public async Task<int> GetInstructorDatesPeriod()
        {
            try
            {
                // Reads the instructor-dates period from the server as an integer; its unit is
                // defined by the server.
                return await EsWsManager.GetInstructorDatesPeriod();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<int> GetUnconfirmedEventsPeriod()
        {
            try
            {
                // Reads the unconfirmed-events period from the server as an integer, without
                // caching.
                return await EsWsManager.GetUnconfirmedEventsPeriod();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<PracticalTrainingUnit> GetPracticalTrainingUnit(Guid? id)
        {
            try
            {
                // Loads one practical training unit from the server; the id may be null.
                return await EsWsManager.GetPracticalTrainingUnit(id);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<SingleAppointment> GetSingleAppointment(Guid? id)
        {
            try
            {
                // Loads one single appointment from the server; the id may be null.
                return await EsWsManager.GetSingleAppointment(id);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<IObservable<byte[]>> GetProfileImageAsync(bool forceUpdate = false)
        {
            // The image is downloaded before the try on every call, whether or not the cache will
            // use it, and the fetch functions below just return this array. A failed download
            // throws straight to the caller.
            byte[] pic = await EsWsManager.GetProfileImage();
            
            try
            {
                // When offline, the flag is reset so the cached image is used unless it is older
                // than Register's cache age.
                if (!DataManagerCore.IsConnected())
                {
                    forceUpdate = false;
                }

                // Both branches store the already downloaded bytes under the profile image key,
                // with an expiry from GetCacheMaxValidationTime.
                if (forceUpdate)
                    return BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyProfileImage(), async () => pic, offset => true, DataManagerCore.GetCacheMaxValidationTime());
                else
                    return BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyProfileImage(), async () => pic, offset => DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds), DataManagerCore.GetCacheMaxValidationTime());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Failures are reported to App Center Crashes and turned into a null result instead of an
        /// exception.
        /// </summary>
        public async Task<byte[]> GetContactProfileImageAsync(Guid? id)
        {
            try
            {
                return await EsWsManager.GetContactProfileImage(id);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return null;
        }

        public IObservable<Facility> GetFacility(string facilityId, bool forceUpdate = false)
        {
            IObservable<Facility> facility;

            // A forced call always refetches the facility after yielding the cached copy;
            // otherwise only after Register's cache age.
            if (forceUpdate)
            {
                facility = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyFacility(facilityId), () => EsWsManager.GetFacility(facilityId), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                facility = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyFacility(facilityId), () => EsWsManager.GetFacility(facilityId), offset => DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds), DataManagerCore.GetCacheMaxValidationTime());
            }

            return facility;
        }

        public IObservable<IEnumerable<Content>> GetContents(string eventId, bool forceUpdate = false)
        {
            IObservable<IEnumerable<Content>> contents;

            // Forced calls refetch contents; otherwise the cached list is used until it expires
            // and the server is contacted only on a miss.
            if (forceUpdate)
            {
                contents = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyContents(eventId), () => EsWsManager.GetContents(eventId), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                contents = BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyContents(eventId), () => EsWsManager.GetContents(eventId), (DataManagerCore.GetCacheMaxValidationTime()));
            }

            return contents;
        }

        public IObservable<IEnumerable<Resource>> GetResources(string eventId, bool forceUpdate = false)
        {
            IObservable<IEnumerable<Resource>> resources;

            // Same forced and cached behaviour as contents, for one event's resources.
            if (forceUpdate)
            {
                resources = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyResources(eventId), () => EsWsManager.GetResources(eventId), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                resources = BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyResources(eventId), () => EsWsManager.GetResources(eventId), (DataManagerCore.GetCacheMaxValidationTime()));
            }

            return resources;
        }

        public IObservable<IEnumerable<Student>> GetStudents(string eventId, bool forceUpdate = false)
        {
            IObservable<IEnumerable<Student>> students;

            // The two branches differ in whether a cached list is ever refreshed without being
            // forced.
            if (forceUpdate)
            {
                //refresh data from remote for current cachekey in local
                students = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyStudents(eventId), () => EsWsManager.GetStudents(eventId), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                //fetch remote data only if local doesnt contain the cachekey
                students = BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyStudents(eventId), () => EsWsManager.GetStudents(eventId), (DataManagerCore.GetCacheMaxValidationTime()));
            }

            return students;
        }

        public IObservable<IEnumerable<StudentSingleAppointment>> GetStudentsSingleAppointment(string appointmentId, bool forceUpdate = false)
        {
            IObservable<IEnumerable<StudentSingleAppointment>> studentsSingleAppointment;

            // Unlike event students, non-forced calls here still refresh once the cached list is
            // older than Register's cache age.
            if (forceUpdate)
            {
                studentsSingleAppointment = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyStudentsSingleAppointment(appointmentId), () => EsWsManager.GetStudentsSingleAppointment(appointmentId), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                studentsSingleAppointment = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyStudentsSingleAppointment(appointmentId), () => EsWsManager.GetStudentsSingleAppointment(appointmentId), offset => DateTimeOffset.Now - offset > new TimeSpan(Register.CacheHours, Register.CacheMinutes, Register.CacheSeconds), DataManagerCore.GetCacheMaxValidationTime());
            }

            return studentsSingleAppointment;
        }

        public IObservable<IEnumerable<Lecturer>> GetLecturers(string eventId, bool forceUpdate = false)
        {
            IObservable<IEnumerable<Lecturer>> lecturers;

            // Forced refresh versus fetch-on-miss, as for students.
            if (forceUpdate)
            {
                //refresh data from remote for current cachekey in local
                lecturers = BlobCache.UserAccount.GetAndFetchLatest(GetCacheKeyLecturers(eventId), () => EsWsManager.GetLecturers(eventId), offset => true, DataManagerCore.GetCacheMaxValidationTime());
            }
            else
            {
                //fetch remote data only if local doesnt contain the cachekey
                lecturers = BlobCache.UserAccount.GetOrFetchObject(GetCacheKeyLecturers(eventId), () => EsWsManager.GetLecturers(eventId), (DataManagerCore.GetCacheMaxValidationTime()));
            }

            return lecturers;
        }

        public void ClearCache()
        {
            // The returned observables are not awaited, so the method returns before the
            // invalidations and Vacuum are known to be done. Calendar-related keys are left to
            // ClearCacheCalendar.
            BlobCache.UserAccount.Invalidate(GetCacheKeyContact());
            BlobCache.UserAccount.Invalidate(GetCacheKeyMessages());
            BlobCache.UserAccount.Invalidate(GetCacheKeyContactImage());
            BlobCache.UserAccount.Invalidate(GetCacheKeyProfileImage());

            // Removing all log entries and snapshots means the next CheckPersistAppointmentLog run
            // takes the first-run branch and announces every fetched appointment as new, and every
            // fetched message is logged as new again.
            BlobCache.UserAccount.InvalidateAllObjects<UserLogEntry>();
            BlobCache.UserAccount.InvalidateAllObjects<PersistMessageLogEntry>();
            BlobCache.UserAccount.InvalidateAllObjects<PersistAppointmentLogEntry>();
            
            BlobCache.UserAccount.Vacuum();
        }

        /// <summary>
        /// Returns the local path of the attachment, downloading it when it is missing or its
        /// checksum differs; it returns an empty string when nothing usable could be stored.
        /// </summary>
        public async Task<string> DownloadAttachmentAsync(string messageId, MessageAttachment messageAttachment, CancellationToken cancellationToken)
        {
            string fullPath = string.Empty;

            try
            {
                //through iOS13 few android devices we have a filesize of 0 byte. here a file needs to be downloaded (hash must differ)
                if (DependencyService.Get<IFileStorage>().CheckIfFileExists(messageAttachment.Name))
                {
                    // Without a server checksum, an existing file is used as is, whatever its
                    // size.
                    if (string.IsNullOrEmpty(messageAttachment.Checksum))
                    {
                        fullPath = DependencyService.Get<IFileStorage>().GetFullPath(messageAttachment.Name);
                    }
                    else
                    {
                        bool fileMismatch = false;

                        //check file integrity
                        var sha256 = new SHA256Managed();
                        var localFileChecksum = DependencyService.Get<IFileStorage>().GetFileChecksum(messageAttachment.Name, sha256);

                        // An empty local checksum is treated as a mismatch and triggers a fresh
                        // download.
                        if (!string.IsNullOrEmpty(localFileChecksum))
                        {
                            if (localFileChecksum.Equals(messageAttachment.Checksum))
                            {
                                fullPath = DependencyService.Get<IFileStorage>().GetFullPath(messageAttachment.Name);
                            }
                            else
                            {
                                fileMismatch = true;
                            }
                        }
                        else
                        {
                            fileMismatch = true;
                        }

                        if (fileMismatch)
                        {
                            // Re-downloads and overwrites the file; an empty or null download
                            // leaves the path empty instead of pointing to the old file.
                            byte[] attachment = await EsWsManager.GetMessageAttachment(messageId, messageAttachment.Key, cancellationToken);

                            if (attachment != null && attachment.Length > 0)
                                fullPath = await DependencyService.Get<IFileStorage>().SaveFile(attachment, messageAttachment.Name);
                        }
                    }

                }
                else
                {
                    // Missing files are downloaded and saved under the attachment name; a
                    // zero-length result is not saved.
                    byte[] attachment = await EsWsManager.GetMessageAttachment(messageId, messageAttachment.Key, cancellationToken);

                    if (attachment != null && attachment.Length > 0)
                        fullPath = await DependencyService.Get<IFileStorage>().SaveFile(attachment, messageAttachment.Name);
                }
            }
            catch (Exception)
            {
                // Any failure, including cancellation through the token, yields an empty path
                // rather than an exception.
                fullPath = string.Empty;
            }
            finally
            {
                // On iOS, every call, successful or not, deletes files older than the configured
                // number of days when automatic cleanup is enabled.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (Helpers.Settings.AutomaticDataCleanup)
                    {
                        DependencyService.Get<IFileStorage>().DeleteOldFiles(Helpers.Settings.AutomaticDataCleanupAfterDays);
                    }
                }
            }

            return fullPath;
        }

        public async Task<bool> SendProfileImageAsync(byte[] imageData)
        {
            try
            {
                // Without a signed-in user, nothing is cached or sent and the result is false.
                if (await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null)
                {
                    // The cache write is started without awaiting and before the upload, so the
                    // cached contact image changes even if the server later returns false.
                    WriteProfileImageToCache(imageData);
                    return await EsWsManager.SendProfileImageAsync(imageData).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        public async Task<bool> DeleteProfileImageAsync()
        {
            try
            {
                if (await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null)
                {
                    // Only a confirmed server deletion invalidates the cached contact image; the
                    // profile image key is left as it is.
                    var success = await EsWsManager.DeleteProfileImageAsync().ConfigureAwait(false);
                    if (success)
                    {
                        await BlobCache.UserAccount.Invalidate(GetCacheKeyContactImage());
                    }

                    return success;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its errors; failures are reported
        /// to App Center Crashes. The entry expires according to GetMaxPicValidation.
        /// </summary>
        public async void WriteProfileImageToCache(byte[] imageData)
        {
            try
            {
                var key = GetCacheKeyContactImage();
                await BlobCache.UserAccount.Insert(key, imageData, DataManagerCore.GetMaxPicValidation());
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public async Task<bool> SendPasswordChangeAsync(string pwOld, string pwNew)
        {
            try
            {
                // Sends old and new passwords only when a user is signed in; otherwise returns
                // false without a request.
                if (await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null)
                {
                    return await EsWsManager.SendPasswordChangeAsync(pwOld, pwNew).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        public async Task<bool> SendMailChangeAsync(string pw, string mail)
        {
            try
            {
                // Sends the password and new mail address only for a signed-in user; otherwise
                // returns false.
                if (await Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null)
                {
                    return await EsWsManager.SendMailChangeAsync(pw, mail).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        public async Task<bool> SendPasswordResetAsync(string user, string mail, string serverUrl)
        {
            try
            {
                // Needs no signed-in user; note that the server URL is passed first, ahead of user
                // and mail, in the manager's argument order.
                return await EsWsManager.SendPasswordResetAsync(serverUrl, user, mail).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<bool> GetProfileImageChangeableAsync()
        {
            try
            {
                // Obtains a token with the true flag and the stored server URL; any failure,
                // including token retrieval, results in false.
                var token = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                var serverUrl = GetServerUrlSync();
                
                return await EsWsManager.GetProfileImageChangeableAsync(serverUrl, token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<int> GetPushBehaviorAsync()
        {
            try
            {
                // Uses the same token and server URL lookup; any exception returns the fixed value
                // 2 instead of the server's answer.
                var token = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                var serverUrl = GetServerUrlSync();

                return await EsWsManager.GetPushBehaviorAsync(serverUrl, token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return 2;
            }
        }

        public async Task<string> SendTestPush(string appId, string userId)
        {
            try
            {
                // Sends a test push with token and server URL; any exception returns the fixed
                // string E2100 instead of the server's response.
                var token = await EsAuthManager.GetAuthTokenAsync(true).ConfigureAwait(false);
                var serverUrl = GetServerUrlSync();

                return await EsWsManager.SendTestPush(appId, userId, token, serverUrl).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return "E2100";
            }
        }
    }
}
