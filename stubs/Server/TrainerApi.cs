// Stand-in for the trainer web service: the REST endpoints of notes/data-layer.md section 8, under
// /api. Every endpoint except version, token and the password reset needs a bearer access token.
using System.Globalization;
using Microsoft.AspNetCore.Mvc;

namespace AppTrainer.Server
{
    public record StateBody(int State);
    public record StudentBody(int? AbsenceInMinutes, string Remark, bool? ParticipationConfirmed, int? AbsenceInMinutesOld, bool? ParticipationConfirmedOld);
    public record ParticipationBody(Guid ContactId);
    public record ReadBody(string UserId, bool Read);
    public record PasswordBody(string OldPassword, string NewPassword);
    public record MailBody(string Password, string Mail);
    public record ResetBody(string User, string Mail);
    public record PushBody(string Type, string AppId, string UserId, string Handle);

    public static class TrainerApi
    {
        private static readonly CheckResult Ok = new CheckResult { Result = 0, Text = "" };

        private static IResult Error(int status, string code, string message) =>
            Results.Json(new { error = code, message }, statusCode: status);

        private static IResult NotFound(string what) => Error(404, "not_found", what + " not found");

        private static User Me(HttpContext context) => (User)context.Items["user"];

        private static bool Sees(HttpContext context, Dated item) =>
            item.Owners.Contains(Me(context).ContactId, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parses the from/to query strings ("yyyy-MM-ddTHH:mm"); false when missing or invalid. A to
        /// with no time of day (00:00) covers that whole day, as the calendar asks for its last day.
        /// </summary>
        private static bool Range(HttpRequest request, out DateTime from, out DateTime to)
        {
            to = default;
            var valid = DateTime.TryParse(request.Query["from"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out from)
                & DateTime.TryParse(request.Query["to"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out to);
            if (to.TimeOfDay == TimeSpan.Zero)
                to = to.AddDays(1).AddTicks(-1);
            return valid;
        }

        private static IEnumerable<T> In<T>(IEnumerable<T> items, DateTime from, DateTime to) where T : Dated =>
            items.Where(i => i.Begin <= to && i.End >= from).OrderBy(i => i.Begin);

        private static Student WithImage(TrainerStore store, Student student)
        {
            student.ProfileImage = store.Images.GetValueOrDefault(student.StudentId.ToString());
            return student;
        }

        private static string PushKey(string type, string appId, string userId, string handle) => $"{type}|{appId}|{userId}|{handle ?? ""}";

        public static void MapTrainerApi(this WebApplication app, TrainerStore store)
        {
            // One request at a time: the store is plain collections.
            var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            {
                await store.Gate.WaitAsync();
                try
                {
                    return await next(context);
                }
                finally
                {
                    store.Gate.Release();
                }
            });

            api.MapGet("/version", () => Results.Json(new { apiVersion = store.ApiVersion }));

            api.MapPost("/token", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Error(400, "invalid_request", "form-encoded body expected");
                var form = await request.ReadFormAsync();
                if (form["client_id"] != store.ClientId || form["client_secret"] != store.ClientSecret)
                    return Error(400, "invalid_client", "unknown client");
                User user;
                switch ((string)form["grant_type"])
                {
                    case "password":
                        user = store.FindUser(form["username"]);
                        if (user == null || user.Password != form["password"])
                            return Error(400, "invalid_grant", "user name or password wrong");
                        break;
                    case "refresh_token":
                        user = store.Redeem(form["refresh_token"]);
                        if (user == null)
                            return Error(400, "invalid_grant", "refresh token unknown or expired");
                        break;
                    default:
                        return Error(400, "unsupported_grant_type", "grant_type must be password or refresh_token");
                }
                return Results.Json(store.IssueTokens(user));
            });

            api.MapGet("/users/{username}/password-reset-check", (string username) =>
                store.FindUser(username) == null ? NotFound("user") : Results.NoContent());

            api.MapPost("/password-reset", (ResetBody body) =>
            {
                var user = store.FindUser(body.User);
                if (user == null)
                    return NotFound("user");
                if (!string.Equals(store.Contact(user.ContactId)?.EMail, body.Mail, StringComparison.OrdinalIgnoreCase))
                    return Error(400, "wrong_mail", "mail address does not match");
                store.PasswordResets.Add(user.Username);
                return Results.NoContent();
            });

            var auth = api.MapGroup("").AddEndpointFilter(async (context, next) =>
            {
                var user = store.Authenticate(context.HttpContext.Request.Headers.Authorization);
                if (user == null)
                    return Error(401, "invalid_token", "access token missing, unknown or expired");
                context.HttpContext.Items["user"] = user;
                return await next(context);
            });

            auth.MapGet("/users/{username}", (HttpContext context, string username) =>
            {
                var user = Me(context);
                if (!string.Equals(user.Username, username, StringComparison.OrdinalIgnoreCase))
                    return Error(403, "access_denied", "only the signed-in user can be read");
                var mail = store.Contact(user.ContactId)?.EMail;
                return Results.Json(new
                {
                    username = user.Username,
                    eskey = user.Eskey,
                    kontaktEskey = user.ContactId,
                    contactId = user.ContactId,
                    activeDirectory = user.ActiveDirectory,
                    contactAdressExistent = !string.IsNullOrEmpty(mail),
                    contactAdress = mail,
                    passwordChangeNeeded = user.PasswordChangeNeeded,
                });
            });

            auth.MapGet("/options", () => Results.Json(store.Options));

            // Messages
            auth.MapGet("/messages", (HttpContext context) =>
            {
                var user = Me(context);
                return store.Messages
                    .Where(m => m.IsPublic || m.Owners.Contains(user.ContactId, StringComparer.OrdinalIgnoreCase))
                    .OrderByDescending(m => m.LastModified)
                    .Select(m => m.CopyFor(store.ReadFlags.Contains(user.Username + "|" + m.Id)))
                    .ToList();
            });
            Message FindMessage(HttpContext context, string id) => store.Messages.FirstOrDefault(m => m.Id == id
                && (m.IsPublic || m.Owners.Contains(Me(context).ContactId, StringComparer.OrdinalIgnoreCase)));
            auth.MapPut("/messages/{id}/read", (HttpContext context, string id, ReadBody body) =>
            {
                if (FindMessage(context, id) == null)
                    return NotFound("message");
                var key = Me(context).Username + "|" + id;
                if (body.Read)
                    store.ReadFlags.Add(key);
                else
                    store.ReadFlags.Remove(key);
                return Results.NoContent();
            });
            auth.MapGet("/messages/{id}/attachments/{fileSystemId}", (HttpContext context, string id, string fileSystemId) =>
            {
                var attachment = FindMessage(context, id)?.Attachments.FirstOrDefault(a => a.FileSystemId == fileSystemId);
                return attachment == null ? NotFound("attachment") : Results.Bytes(attachment.Bytes, "application/octet-stream", attachment.FileName);
            });

            // Calendar
            auth.MapGet("/calendar", (HttpContext context) =>
            {
                if (!Range(context.Request, out var from, out var to))
                    return Error(400, "invalid_range", "from and to (yyyy-MM-ddTHH:mm) needed");
                return Results.Json(new
                {
                    events = In(store.Events, from, to).Where(e => Sees(context, e)).ToList(),
                    instructorDates = store.InstructorDatesIn(Me(context).ContactId, from, to),
                    singleAppointments = In(store.SingleAppointments, from, to).Where(a => Sees(context, a)).ToList(),
                    practicalTrainingUnits = In(store.PracticalTrainingUnits, from, to).Where(p => Sees(context, p)).ToList(),
                });
            });

            // Events
            auth.MapGet("/events/unconfirmed", (HttpContext context) =>
            {
                if (!Range(context.Request, out var from, out var to))
                    return Error(400, "invalid_range", "from and to (yyyy-MM-ddTHH:mm) needed");
                return Results.Json(In(store.Events, from, to)
                    .Where(e => Sees(context, e) && e.EventStatus == 0 && e.Begin < DateTime.Now).ToList());
            });
            Event FindEvent(HttpContext context, Guid id) => store.Events.FirstOrDefault(e => e.Id == id && Sees(context, e));
            auth.MapGet("/events/{id:guid}", (HttpContext context, Guid id) =>
                FindEvent(context, id) is Event e ? Results.Json(e) : NotFound("event"));
            auth.MapPut("/events/{id:guid}/state", (HttpContext context, Guid id, StateBody body) =>
            {
                if (FindEvent(context, id) is not Event e)
                    return NotFound("event");
                // The request codes (States) are no display states (EventStateEnum): pending (0) confirms
                // the event (Confirmed 1), negotation (2) makes it Questionable (5), rejected (3) Canceled (3).
                e.EventStatus = body.State switch { 0 => 1, 2 => 5, _ => body.State };
                return Results.Json(Ok);
            });
            auth.MapGet("/events/{id:guid}/students", (HttpContext context, Guid id) =>
                FindEvent(context, id) is Event e ? Results.Json(e.Students.Select(s => WithImage(store, s)).ToList()) : NotFound("event"));
            auth.MapPut("/events/{id:guid}/students/{eventStudentId:guid}", (HttpContext context, Guid id, Guid eventStudentId, StudentBody body) =>
            {
                if (FindEvent(context, id) is not Event e)
                    return NotFound("event");
                if (e.Students.FirstOrDefault(s => s.Id == eventStudentId) is not Student student)
                    return NotFound("participant");
                // The old values are what the client last saw; someone else changed it meanwhile.
                if (student.AbsenceInMinutes != body.AbsenceInMinutesOld || student.ParticipationConfirmed != body.ParticipationConfirmedOld)
                    return Results.Json(new CheckResult { Result = 1, Text = "The participant was changed meanwhile." });
                student.AbsenceInMinutes = body.AbsenceInMinutes;
                student.Remark = body.Remark;
                student.ParticipationConfirmed = body.ParticipationConfirmed;
                return Results.Json(Ok);
            });
            auth.MapPost("/events/{id:guid}/participations", (HttpContext context, Guid id, ParticipationBody body) =>
            {
                if (FindEvent(context, id) is not Event e)
                    return NotFound("event");
                if (e.Students.FirstOrDefault(s => s.StudentId == body.ContactId) is not Student student)
                    return Results.Json(new CheckResult { Result = 1, Text = "The contact is no participant of this event." });
                student.ParticipationConfirmed = true;
                return Results.Json(Ok);
            });
            auth.MapGet("/events/{id:guid}/contents", (HttpContext context, Guid id) =>
                FindEvent(context, id) is Event e ? Results.Json(e.Contents) : NotFound("event"));
            auth.MapGet("/events/{id:guid}/resources", (HttpContext context, Guid id) =>
                FindEvent(context, id) is Event e ? Results.Json(e.Resources) : NotFound("event"));
            auth.MapGet("/events/{id:guid}/lecturers", (HttpContext context, Guid id) =>
                FindEvent(context, id) is Event e
                    ? Results.Json(e.Owners.Select(store.Contact).Where(c => c != null).Select(c => new Lecturer
                    {
                        Id = Guid.Parse(c.Id),
                        InstructorTitle = c.Title,
                        InstructorPrename = c.Prename,
                        InstructorSurname = c.Surname,
                    }).ToList())
                    : NotFound("event"));

            // Instructor dates
            auth.MapGet("/instructor-dates", (HttpContext context) =>
            {
                if (!Range(context.Request, out var from, out var to))
                    return Error(400, "invalid_range", "from and to (yyyy-MM-ddTHH:mm) needed");
                return Results.Json(store.InstructorDatesIn(Me(context).ContactId, from, to));
            });
            InstructorSeries FindSeries(HttpContext context, Guid id, out DateTime? day)
            {
                var (series, d) = store.FindInstructorDate(id);
                day = d;
                return series != null && string.Equals(series.Owner, Me(context).ContactId, StringComparison.OrdinalIgnoreCase) ? series : null;
            }
            auth.MapGet("/instructor-dates/{id:guid}", (HttpContext context, Guid id) =>
            {
                var series = FindSeries(context, id, out var day);
                // A series id, or a key whose day the series no longer has, gives the next occurrence.
                var date = (day.HasValue ? series?.OccurrenceOn(day.Value) : null)
                    ?? series?.Occurrences(DateTime.Today, DateTime.Today.AddYears(2)).Select(o => o.Date).FirstOrDefault();
                return date == null ? NotFound("instructor date") : Results.Json(date);
            });
            async Task<Dictionary<string, string>> ReadForm(HttpRequest request) => request.HasFormContentType
                ? (await request.ReadFormAsync()).ToDictionary(kv => kv.Key, kv => (string)kv.Value)
                : null;
            auth.MapPost("/instructor-dates", async (HttpContext context) =>
            {
                var form = await ReadForm(context.Request);
                if (form == null)
                    return Error(400, "invalid_request", "form-encoded body expected");
                var series = new InstructorSeries { Id = Guid.NewGuid(), Owner = Me(context).ContactId };
                if (series.Apply(form) is string error)
                    return Error(400, "invalid_date", error);
                store.Series[series.Id] = series;
                var first = series.IsSingle ? series.OccurrenceOn(series.StartSingleDate.Value) : null;
                return Results.Json(first ?? (object)new { id = series.Id }, statusCode: 201);
            });
            auth.MapPut("/instructor-dates/{id:guid}", async (HttpContext context, Guid id) =>
            {
                var series = FindSeries(context, id, out _);
                if (series == null)
                    return NotFound("instructor date");
                var form = await ReadForm(context.Request);
                if (form == null)
                    return Error(400, "invalid_request", "form-encoded body expected");
                return series.Apply(form) is string error ? Error(400, "invalid_date", error) : Results.NoContent();
            });
            auth.MapDelete("/instructor-dates/{id:guid}", (HttpContext context, Guid id) =>
            {
                var series = FindSeries(context, id, out _);
                if (series == null)
                    return NotFound("instructor date");
                store.Series.Remove(series.Id);
                return Results.NoContent();
            });

            // Single appointments, practical training units, facilities
            SingleAppointment FindSingle(HttpContext context, Guid id) => store.SingleAppointments.FirstOrDefault(a => a.Id == id && Sees(context, a));
            auth.MapGet("/single-appointments/{id:guid}", (HttpContext context, Guid id) =>
                FindSingle(context, id) is SingleAppointment a ? Results.Json(a) : NotFound("single appointment"));
            auth.MapGet("/single-appointments/{id:guid}/students", (HttpContext context, Guid id) =>
                FindSingle(context, id) is SingleAppointment a ? Results.Json(a.Students.Select(s => WithImage(store, s)).ToList()) : NotFound("single appointment"));
            auth.MapGet("/practical-training-units/{id:guid}", (HttpContext context, Guid id) =>
                store.PracticalTrainingUnits.FirstOrDefault(p => p.Id == id && Sees(context, p)) is PracticalTrainingUnit p
                    ? Results.Json(p) : NotFound("practical training unit"));
            auth.MapGet("/facilities/{id}", (string id) =>
                store.Facilities.FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase)) is Facility f
                    ? Results.Json(f) : NotFound("facility"));

            // Profile
            auth.MapGet("/profile/contact", (HttpContext context) =>
                store.Contact(Me(context).ContactId) is Contact c ? Results.Json(c) : NotFound("contact"));
            IResult Image(string contactId) => store.Images.TryGetValue(contactId ?? "", out var bytes) ? Results.Bytes(bytes, "image/png") : Results.NoContent();
            auth.MapGet("/profile/image", (HttpContext context) => Image(Me(context).ContactId));
            auth.MapPut("/profile/image", async (HttpContext context) =>
            {
                if (!store.Options.ProfileImageChangeable)
                    return Error(403, "not_changeable", "profile images cannot be changed");
                byte[] bytes;
                if (context.Request.HasFormContentType)
                {
                    var form = await context.Request.ReadFormAsync();
                    try
                    {
                        bytes = Convert.FromBase64String(form["image"].ToString());
                    }
                    catch (FormatException)
                    {
                        return Error(400, "invalid_image", "image must be base64");
                    }
                }
                else
                {
                    using var buffer = new MemoryStream();
                    await context.Request.Body.CopyToAsync(buffer);
                    bytes = buffer.ToArray();
                }
                if (bytes.Length == 0)
                    return Error(400, "invalid_image", "image is empty");
                store.Images[Me(context).ContactId] = bytes;
                return Results.NoContent();
            });
            auth.MapDelete("/profile/image", (HttpContext context) =>
            {
                if (!store.Options.ProfileImageChangeable)
                    return Error(403, "not_changeable", "profile images cannot be changed");
                store.Images.Remove(Me(context).ContactId);
                return Results.NoContent();
            });
            auth.MapPost("/profile/password", (HttpContext context, PasswordBody body) =>
            {
                var user = Me(context);
                // The forced change after the first sign-in sends an empty old password.
                var oldOk = body.OldPassword == user.Password || (user.PasswordChangeNeeded && string.IsNullOrEmpty(body.OldPassword));
                if (!oldOk)
                    return Error(400, "wrong_password", "old password wrong");
                if (string.IsNullOrEmpty(body.NewPassword) || body.NewPassword == user.Password)
                    return Error(400, "identical_password", "new password empty or identical to the old one");
                user.Password = body.NewPassword;
                user.PasswordChangeNeeded = false;
                return Results.NoContent();
            });
            auth.MapPost("/profile/mail", (HttpContext context, MailBody body) =>
            {
                var user = Me(context);
                var contact = store.Contact(user.ContactId);
                if (contact == null)
                    return NotFound("contact");
                // The first entry of a mail address (none stored yet) sends an empty password.
                var passwordOk = body.Password == user.Password || (string.IsNullOrEmpty(contact.EMail) && string.IsNullOrEmpty(body.Password));
                if (!passwordOk)
                    return Error(400, "wrong_password", "password wrong");
                if (string.IsNullOrWhiteSpace(body.Mail) || !body.Mail.Contains('@'))
                    return Error(400, "invalid_mail", "mail address invalid");
                contact.EMail = body.Mail.Trim();
                return Results.NoContent();
            });
            auth.MapGet("/contacts/{id}/image", (string id) =>
                store.Contact(id) == null ? NotFound("contact") : Image(id));

            // Push
            IResult Push(HttpContext context, string userId, Func<User, IResult> action) =>
                string.Equals(userId, Me(context).Eskey, StringComparison.OrdinalIgnoreCase)
                    ? action(Me(context))
                    : Error(403, "access_denied", "userId is not the signed-in user");
            auth.MapGet("/push/inspection", (HttpContext context, string type, string appId, string userId, string handle) =>
                string.Equals(userId, Me(context).Eskey, StringComparison.OrdinalIgnoreCase)
                    ? Results.Json(new
                    {
                        code = !store.PushSubscribers.Contains(userId) ? "E2009"
                            : !store.PushRegistrations.Contains(PushKey(type, appId, userId, handle)) ? "E2008" : ""
                    })
                    : Results.Json(new { code = "E2001" }));
            auth.MapGet("/push/verification", (HttpContext context, string type, string appId, string userId, string handle) =>
                Push(context, userId, _ => Results.Json(new { registered = store.PushRegistrations.Contains(PushKey(type, appId, userId, handle)) })));
            auth.MapPost("/push/subscribers", (HttpContext context, PushBody body) => Push(context, body.UserId, _ =>
            {
                store.PushSubscribers.Add(body.UserId);
                store.PushRegistrations.Add(PushKey(body.Type, body.AppId, body.UserId, body.Handle));
                return Results.NoContent();
            }));
            auth.MapPost("/push/registrations", (HttpContext context, PushBody body) => Push(context, body.UserId, _ =>
            {
                if (!store.PushSubscribers.Contains(body.UserId))
                    return NotFound("push subscriber");
                store.PushRegistrations.Add(PushKey(body.Type, body.AppId, body.UserId, body.Handle));
                return Results.NoContent();
            }));
            auth.MapDelete("/push/registrations", (HttpContext context, string type, string appId, string userId, string handle) => Push(context, userId, _ =>
            {
                store.PushRegistrations.Remove(PushKey(type, appId, userId, handle));
                return Results.NoContent();
            }));
            auth.MapPost("/push/test", (HttpContext context, PushBody body) =>
            {
                if (!string.Equals(body.UserId, Me(context).Eskey, StringComparison.OrdinalIgnoreCase))
                    return Results.Json(new { code = "E2001" });
                if (!store.PushRegistrations.Any(r => r.Contains("|" + body.AppId + "|" + body.UserId + "|", StringComparison.OrdinalIgnoreCase)))
                    return Results.Json(new { code = "E2103" });
                store.TestPushes.Add(body.AppId + "|" + body.UserId);
                return Results.Json(new { code = "" });
            });
        }
    }
}
