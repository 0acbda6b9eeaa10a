/*
 * Turns each app request into an HTTP method and a path under the API root, sends it, and converts
 * the answer into data objects, a yes/no outcome, raw bytes or a string code. Signed-in calls all
 * pass through CallAsync, which reads the saved server URL and access token for every call;
 * GetAsync, SucceedsAsync and GetBytesAsync then judge the status. The option getters share
 * GetOptionsAsync and each pick one key with a fallback. Password reset, test push and the option
 * getters given a server URL send straight to that server with no refresh step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AppTrainer.Core.DataControllerCore;
using AppTrainer.Exceptions;
using AppTrainer.VOs;
using Newtonsoft.Json.Linq;

namespace AppTrainer.DataController
{
    /// <summary>
    /// The app's web-service calls (REST with JSON under {server}/{UrlPathAPI}). Server address and
    /// token come from the data manager; a 401 leads to one token refresh and one retry.
    /// </summary>
    public class WsManagerComp : WsManagerCore
    {
        public WsManagerComp()
        {
            // The version learned at the last sign-in, until the server is asked again.
            ApiVersion = Helpers.Settings.CurrentApiVersion;
        }

        /// <summary>
        /// All instances share the settings object WsSettingsComp.Instance.
        /// </summary>
        protected override WSSettingsCore WsSettings => WsSettingsComp.Instance;

        /// <summary>
        /// Form bodies, used for instructor dates and the profile image, are built as
        /// MyFormUrlEncodedContent rather than the framework's own form content.
        /// </summary>
        protected override HttpContent CreateFormContent(IEnumerable<KeyValuePair<string, string>> values)
        {
            return new MyFormUrlEncodedContent(values);
        }

        /// <summary>
        /// Null gives an empty segment, so GetEvent(null) requests "events/"; a value is written in
        /// the hyphenated 8-4-4-4-12 form.
        /// </summary>
        private static string Id(Guid? id) => id.HasValue ? id.Value.ToString("D") : string.Empty;

        /// <summary>
        /// Takes alternating name and value arguments, so the count must be even; names go in as
        /// given, values are escaped and null becomes empty. Query("from", "a b", "to", null)
        /// returns "?from=a%20b&amp;to=".
        /// </summary>
        private static string Query(params string[] pairs)
        {
            var parts = new List<string>();
            for (var i = 0; i < pairs.Length; i += 2)
            {
                parts.Add(pairs[i] + "=" + Uri.EscapeDataString(pairs[i + 1] ?? string.Empty));
            }
            return "?" + string.Join("&", parts);
        }

        /// <summary>
        /// Sends an authorized call to the saved server; on 401 refreshes the token once and
        /// retries, and a second 401 throws esWsUnauthorizedException.
        /// </summary>
        private async Task<HttpResponseMessage> CallAsync(HttpMethod method, string path, Func<HttpContent> content = null, CancellationToken cancellationToken = default)
        {
            // Server URL and token are read anew for every call, so a sign-in or server change
            // takes effect on the next request.
            var dataManager = DataManagerCore.Instance;
            var serverUrl = await dataManager.GetServerUrlAsync().ConfigureAwait(false);
            var token = await dataManager.EsAuthManager.GetAuthTokenAsync().ConfigureAwait(false);
            // Content is a factory rather than one HttpContent, so the retry below sends a freshly
            // built body instead of reusing the first one.
            var response = await SendAsync(method, ApiUrl(serverUrl, path), token, content, cancellationToken).ConfigureAwait(false);
            // Any status but 401, errors included, goes back for the caller to judge.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return response;

            var refreshToken = await dataManager.EsAuthManager.GetRefreshTokenAsync().ConfigureAwait(false);
            // With no stored refresh token no refresh is tried; a null result from
            // RefreshAuthTokenAsync also skips the retry.
            var newToken = string.IsNullOrEmpty(refreshToken) ? null : await RefreshAuthTokenAsync(refreshToken).ConfigureAwait(false);
            if (newToken != null)
            {
                // The retry reuses the server URL read above with the new access token, and only
                // this one retry is made.
                response = await SendAsync(method, ApiUrl(serverUrl, path), newToken.AccessToken, content, cancellationToken).ConfigureAwait(false);
                if (response.StatusCode != HttpStatusCode.Unauthorized)
                    return response;
            }

            // Reached when no new token was obtained or the retry also got 401; the exception is
            // built from the last response.
            throw await ErrorAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the JSON answer of a successful call; any other status throws.
        /// </summary>
        private async Task<T> GetAsync<T>(HttpMethod method, string path, Func<HttpContent> content = null)
        {
            var response = await CallAsync(method, path, content).ConfigureAwait(false);
            // CallAsync has already dealt with 401, so a status reaching this check is some other
            // non-2xx one.
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            return await ReadAsync<T>(response).ConfigureAwait(false);
        }

        /// <summary>
        /// True on 2xx, false on 400/403/404/409; any other status throws.
        /// </summary>
        private async Task<bool> SucceedsAsync(HttpMethod method, string path, Func<HttpContent> content = null)
        {
            var response = await CallAsync(method, path, content).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return true;

            var status = (int)response.StatusCode;
            // These four statuses are treated as a refusal the caller can show; any other failure,
            // such as 500, throws instead.
            if (status == 400 || status == 403 || status == 404 || status == 409)
                return false;

            throw await ErrorAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// Picture bytes; an empty array when there is none (204 or 404).
        /// </summary>
        private async Task<byte[]> GetBytesAsync(string path, CancellationToken cancellationToken = default)
        {
            var response = await CallAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
            // Checked before the success test because 204 is itself a 2xx status and has no
            // picture to read.
            if (response.StatusCode == HttpStatusCode.NoContent || response.StatusCode == HttpStatusCode.NotFound)
                return new byte[0];
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// With no server URL the call goes through CallAsync and its refresh; with one, a single
        /// SendAsync uses the given URL and token, and a 401 there throws without a retry.
        /// </summary>
        private async Task<JObject> GetOptionsAsync(string serverUrl = null, string token = null)
        {
            HttpResponseMessage response;
            if (serverUrl == null)
            {
                response = await CallAsync(HttpMethod.Get, "options").ConfigureAwait(false);
            }
            else
            {
                response = await SendAsync(HttpMethod.Get, ApiUrl(serverUrl, "options"), token).ConfigureAwait(false);
            }
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            return await ReadAsync<JObject>(response).ConfigureAwait(false);
        }

        public async Task<IEnumerable<Message>> GetMessages()
        {
            // GetAsync throws on any failure, so an error never comes back as an empty list here.
            return await GetAsync<List<Message>>(HttpMethod.Get, "messages").ConfigureAwait(false);
        }

        /// <summary>
        /// All four kinds in the range, each wrapped in an AppointmentBase stamped with the fetch time.
        /// </summary>
        public async Task<IEnumerable<AppointmentBase>> GetCalendarAppointments(string from, string to)
        {
            // from and to are not parsed or checked here, only escaped into the query.
            var calendar = await GetAsync<JObject>(HttpMethod.Get, "calendar" + Query("from", from, "to", to)).ConfigureAwait(false);
            // One timestamp, taken after the answer arrives, is stamped on every item.
            var fetched = DateTime.Now;
            var result = new List<AppointmentBase>();
            // A missing key yields an empty list, so a kind the server leaves out is skipped;
            // results keep this order: events, instructor dates, single appointments, practical
            // training units.
            result.AddRange((calendar["events"]?.ToObject<List<Event>>() ?? new List<Event>()).Select(e => new AppointmentBase(e)));
            result.AddRange((calendar["instructorDates"]?.ToObject<List<InstructorDate>>() ?? new List<InstructorDate>()).Select(e => new AppointmentBase(e)));
            result.AddRange((calendar["singleAppointments"]?.ToObject<List<SingleAppointment>>() ?? new List<SingleAppointment>()).Select(e => new AppointmentBase(e)));
            result.AddRange((calendar["practicalTrainingUnits"]?.ToObject<List<PracticalTrainingUnit>>() ?? new List<PracticalTrainingUnit>()).Select(e => new AppointmentBase(e)));
            result.ForEach(a => a.Fetched = fetched);
            return result;
        }

        public async Task<IEnumerable<Event>> GetUnconfirmedEvents(string from, string to)
        {
            return await GetAsync<List<Event>>(HttpMethod.Get, "events/unconfirmed" + Query("from", from, "to", to)).ConfigureAwait(false);
        }

        public async Task<IEnumerable<InstructorDate>> GetInstructorDates(string from, string to)
        {
            return await GetAsync<List<InstructorDate>>(HttpMethod.Get, "instructor-dates" + Query("from", from, "to", to)).ConfigureAwait(false);
        }

        public Task<Contact> GetContact()
        {
            return GetAsync<Contact>(HttpMethod.Get, "profile/contact");
        }

        public async Task<bool> GetChangeEventsOption()
        {
            // Each option getter fetches the whole options object again; a missing or null key
            // gives false here.
            return (bool?)(await GetOptionsAsync().ConfigureAwait(false))["changeEvents"] ?? false;
        }

        public async Task<bool> GetInstructorCategoryOption()
        {
            return (bool?)(await GetOptionsAsync().ConfigureAwait(false))["instructorCategory"] ?? false;
        }

        public async Task<bool> GetShowEventCodeOption()
        {
            return (bool?)(await GetOptionsAsync().ConfigureAwait(false))["showEventCode"] ?? false;
        }

        public async Task<int> GetInstructorDatesPeriod()
        {
            // A missing period reads as 0 weeks.
            return (int?)(await GetOptionsAsync().ConfigureAwait(false))["instructorDatesPeriodWeeks"] ?? 0;
        }

        public async Task<int> GetUnconfirmedEventsPeriod()
        {
            return (int?)(await GetOptionsAsync().ConfigureAwait(false))["unconfirmedEventsPeriodWeeks"] ?? 0;
        }

        public async Task<bool> GetProfileImageChangeableAsync(string serverUrl, string token)
        {
            return (bool?)(await GetOptionsAsync(serverUrl, token).ConfigureAwait(false))["profileImageChangeable"] ?? false;
        }

        public async Task<int> GetPushBehaviorAsync(string serverUrl, string token)
        {
            // Unlike the other option getters, a missing pushBehavior falls back to 2, not 0.
            return (int?)(await GetOptionsAsync(serverUrl, token).ConfigureAwait(false))["pushBehavior"] ?? 2;
        }

        public Task<CheckResult> ChangeEventState(Guid eventId, int state)
        {
            // The new state travels as a JSON body on a PUT to the event's state path, and the
            // reply is read as a CheckResult.
            return GetAsync<CheckResult>(HttpMethod.Put, "events/" + Id(eventId) + "/state", () => CreateJsonContent(new { state }));
        }

        public Task<CheckResult> ChangeStudentState(Guid eventId, Guid eventStudentId, int? absenceInMin, string remark, bool? participationConfirmed, int? absenceInMinOld, bool? participationConfirmedOld)
        {
            // Both the new values and the previous ones are sent; absenceInMin travels as
            // absenceInMinutes.
            return GetAsync<CheckResult>(HttpMethod.Put, "events/" + Id(eventId) + "/students/" + Id(eventStudentId), () => CreateJsonContent(new
            {
                absenceInMinutes = absenceInMin,
                remark,
                participationConfirmed,
                absenceInMinutesOld = absenceInMinOld,
                participationConfirmedOld,
            }));
        }

        public Task<CheckResult> ConfirmParticipation(Guid contactId, Guid eventId)
        {
            // Posted to the event's participations, naming the contact in the body.
            return GetAsync<CheckResult>(HttpMethod.Post, "events/" + Id(eventId) + "/participations", () => CreateJsonContent(new { contactId }));
        }

        public Task<Event> GetEvent(Guid? id)
        {
            return GetAsync<Event>(HttpMethod.Get, "events/" + Id(id));
        }

        public Task<InstructorDate> GetInstructorDate(Guid? id)
        {
            return GetAsync<InstructorDate>(HttpMethod.Get, "instructor-dates/" + Id(id));
        }

        public Task<bool> DeleteInstructorDateAsync(Guid dateId)
        {
            // Returns false rather than throwing when the server answers 400, 403, 404 or 409.
            return SucceedsAsync(HttpMethod.Delete, "instructor-dates/" + Id(dateId));
        }

        public Task<bool> CreateInstructorDateAsync(Dictionary<string, string> parameters)
        {
            // The parameters are sent form-encoded as they are; no keys are added or checked here.
            return SucceedsAsync(HttpMethod.Post, "instructor-dates", () => CreateFormContent(parameters));
        }

        public Task<bool> UpdateInstructorDateAsync(Guid dateId, Dictionary<string, string> parameters)
        {
            return SucceedsAsync(HttpMethod.Put, "instructor-dates/" + Id(dateId), () => CreateFormContent(parameters));
        }

        public Task<PracticalTrainingUnit> GetPracticalTrainingUnit(Guid? id)
        {
            return GetAsync<PracticalTrainingUnit>(HttpMethod.Get, "practical-training-units/" + Id(id));
        }

        public Task<SingleAppointment> GetSingleAppointment(Guid? id)
        {
            return GetAsync<SingleAppointment>(HttpMethod.Get, "single-appointments/" + Id(id));
        }

        public Task<byte[]> GetProfileImage()
        {
            // An empty array means no picture, so callers test Length rather than null.
            return GetBytesAsync("profile/image");
        }

        public Task<byte[]> GetContactProfileImage(Guid? contactId)
        {
            return GetBytesAsync("contacts/" + Id(contactId) + "/image");
        }

        public Task<Facility> GetFacility(string facilityId)
        {
            // A string id is escaped for the path, and null becomes an empty segment.
            return GetAsync<Facility>(HttpMethod.Get, "facilities/" + Uri.EscapeDataString(facilityId ?? string.Empty));
        }

        public async Task<IEnumerable<Content>> GetContents(string eventId)
        {
            // eventId is inserted without escaping, unlike facility and message ids, so it must
            // already be path-safe, such as a Guid string.
            return await GetAsync<List<Content>>(HttpMethod.Get, "events/" + eventId + "/contents").ConfigureAwait(false);
        }

        public async Task<IEnumerable<Resource>> GetResources(string eventId)
        {
            return await GetAsync<List<Resource>>(HttpMethod.Get, "events/" + eventId + "/resources").ConfigureAwait(false);
        }

        public async Task<IEnumerable<Student>> GetStudents(string eventId)
        {
            return await GetAsync<List<Student>>(HttpMethod.Get, "events/" + eventId + "/students").ConfigureAwait(false);
        }

        public async Task<IEnumerable<StudentSingleAppointment>> GetStudentsSingleAppointment(string appointmentId)
        {
            return await GetAsync<List<StudentSingleAppointment>>(HttpMethod.Get, "single-appointments/" + appointmentId + "/students").ConfigureAwait(false);
        }

        public async Task<IEnumerable<Lecturer>> GetLecturers(string eventId)
        {
            return await GetAsync<List<Lecturer>>(HttpMethod.Get, "events/" + eventId + "/lecturers").ConfigureAwait(false);
        }

        public Task<byte[]> GetMessageAttachment(string messageId, string fileSystemId, CancellationToken cancellationToken)
        {
            // Both ids are escaped into the path; the cancellation token reaches the send but not
            // the byte read.
            return GetBytesAsync("messages/" + Uri.EscapeDataString(messageId ?? string.Empty) + "/attachments/" + Uri.EscapeDataString(fileSystemId ?? string.Empty), cancellationToken);
        }

        public Task<bool> SendProfileImageAsync(byte[] imageData)
        {
            // The picture goes as one form field, image, holding its Base64 text; null sends an
            // empty value.
            return SucceedsAsync(HttpMethod.Put, "profile/image", () => CreateFormContent(new Dictionary<string, string> { { "image", Convert.ToBase64String(imageData ?? new byte[0]) } }));
        }

        public Task<bool> DeleteProfileImageAsync()
        {
            return SucceedsAsync(HttpMethod.Delete, "profile/image");
        }

        public Task<bool> SendPasswordChangeAsync(string pwOld, string pwNew)
        {
            return SucceedsAsync(HttpMethod.Post, "profile/password", () => CreateJsonContent(new { oldPassword = pwOld, newPassword = pwNew }));
        }

        public Task<bool> SendMailChangeAsync(string password, string mail)
        {
            return SucceedsAsync(HttpMethod.Post, "profile/mail", () => CreateJsonContent(new { password, mail }));
        }

        /// <summary>
        /// Without sign-in, against the given server.
        /// </summary>
        public async Task<bool> SendPasswordResetAsync(string serverUrl, string user, string mail)
        {
            // No token is passed and there is no refresh step; statuses are otherwise judged as in
            // SucceedsAsync.
            var response = await SendAsync(HttpMethod.Post, ApiUrl(serverUrl, "password-reset"), null, () => CreateJsonContent(new { user, mail })).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return true;

            var status = (int)response.StatusCode;
            if (status == 400 || status == 403 || status == 404 || status == 409)
                return false;

            throw await ErrorAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// "" when the test push was sent, else the server's code.
        /// </summary>
        public async Task<string> SendTestPush(string appId, string userId, string token, string serverUrl)
        {
            // Uses the caller's server and token directly, so a 401 throws at once.
            var response = await SendAsync(HttpMethod.Post, ApiUrl(serverUrl, "push/test"), token, () => CreateJsonContent(new { appId, userId })).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw await ErrorAsync(response).ConfigureAwait(false);

            // A missing code also yields an empty string.
            return (string)(await ReadAsync<JObject>(response).ConfigureAwait(false))["code"] ?? string.Empty;
        }

        /// <summary>
        /// The same four query parameters identify the subscriber for inspection, verification and
        /// deregistration.
        /// </summary>
        private static string PushQuery(string typ, string appId, string userId, string handle)
        {
            return Query("type", typ, "appId", appId, "userId", userId, "handle", handle);
        }

        public async Task<string> GetPushInspection(string typ, string appId, string userId, string handle)
        {
            // As in SendTestPush, a missing code gives an empty string.
            return (string)(await GetAsync<JObject>(HttpMethod.Get, "push/inspection" + PushQuery(typ, appId, userId, handle)).ConfigureAwait(false))["code"] ?? string.Empty;
        }

        public async Task<bool> GetPushVerification(string typ, string appId, string userId, string handle)
        {
            // A missing registered flag counts as not registered.
            return (bool?)(await GetAsync<JObject>(HttpMethod.Get, "push/verification" + PushQuery(typ, appId, userId, handle)).ConfigureAwait(false))["registered"] ?? false;
        }

        public Task<bool> SendPushRegistrations(string typ, string appId, string userId, string handle)
        {
            // Same body as SendPushRegistration, posted to subscribers instead of registrations.
            return SucceedsAsync(HttpMethod.Post, "push/subscribers", () => CreateJsonContent(new { type = typ, appId, userId, handle }));
        }

        public Task<bool> SendPushRegistration(string typ, string appId, string userId, string handle)
        {
            return SucceedsAsync(HttpMethod.Post, "push/registrations", () => CreateJsonContent(new { type = typ, appId, userId, handle }));
        }

        public Task<bool> SendPushDeregistration(string typ, string appId, string userId, string handle)
        {
            // The delete carries the identifiers in the query string instead of a body.
            return SucceedsAsync(HttpMethod.Delete, "push/registrations" + PushQuery(typ, appId, userId, handle));
        }

        public Task<bool> ChangeMessageReadStatus(string messageId, string userId, bool read)
        {
            // The message id is escaped into the path, and the user id and read flag travel in the
            // body.
            return SucceedsAsync(HttpMethod.Put, "messages/" + Uri.EscapeDataString(messageId ?? string.Empty) + "/read", () => CreateJsonContent(new { userId, read }));
        }
    }
}
