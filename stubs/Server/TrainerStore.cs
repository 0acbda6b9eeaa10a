// Stand-in for the trainer web service: the in-memory data, loaded from seed.json at start, and the
// token bookkeeping. All access goes through the endpoints one request at a time (Gate).
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace AppTrainer.Server
{
    public class TrainerStore
    {
        private static readonly JsonSerializerOptions SeedJson = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        // seed.json
        public long ApiVersion { get; set; } = 2127;
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public Options Options { get; set; } = new Options();
        public List<User> Users { get; set; } = new List<User>();
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        public List<Facility> Facilities { get; set; } = new List<Facility>();
        public List<Event> Events { get; set; } = new List<Event>();
        public List<SingleAppointment> SingleAppointments { get; set; } = new List<SingleAppointment>();
        public List<PracticalTrainingUnit> PracticalTrainingUnits { get; set; } = new List<PracticalTrainingUnit>();
        public List<Message> Messages { get; set; } = new List<Message>();
        public List<InstructorDateSeed> InstructorDates { get; set; } = new List<InstructorDateSeed>();

        // run time
        /// <summary>Access-token lifetime in seconds (config key TokenLifetimeSeconds, default 3600).</summary>
        public int TokenLifetimeSeconds { get; set; } = 3600;
        /// <summary>Refresh-token lifetime in seconds (config key RefreshTokenLifetimeSeconds).</summary>
        public int RefreshTokenLifetimeSeconds { get; set; } = 1209600;
        public SemaphoreSlim Gate { get; } = new SemaphoreSlim(1, 1);
        public Dictionary<string, byte[]> Images { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<Guid, InstructorSeries> Series { get; } = new Dictionary<Guid, InstructorSeries>();
        /// <summary>Occurrence key handed out → (series id, start day).</summary>
        public Dictionary<Guid, (Guid Series, DateTime Day)> Occurrences { get; } = new Dictionary<Guid, (Guid, DateTime)>();
        /// <summary>"username|messageId" of read messages.</summary>
        public HashSet<string> ReadFlags { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>"type|appId|userId|handle" of push registrations.</summary>
        public HashSet<string> PushRegistrations { get; } = new HashSet<string>();
        /// <summary>userId of every push subscriber (new mobile subscribers and seed users).</summary>
        public HashSet<string> PushSubscribers { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>"appId|userId" of every test push sent.</summary>
        public List<string> TestPushes { get; } = new List<string>();
        /// <summary>User names that asked for a password reset.</summary>
        public List<string> PasswordResets { get; } = new List<string>();
        private readonly Dictionary<string, (string User, DateTime Expires)> _accessTokens = new Dictionary<string, (string, DateTime)>();
        private readonly Dictionary<string, (string User, DateTime Expires)> _refreshTokens = new Dictionary<string, (string, DateTime)>();

        public static TrainerStore Load(string seedPath)
        {
            var store = JsonSerializer.Deserialize<TrainerStore>(File.ReadAllText(seedPath), SeedJson);
            store.Prepare(Path.GetDirectoryName(Path.GetFullPath(seedPath)));
            return store;
        }

        /// <summary>Turns the seed's relative times into dates, loads pictures and attachments.</summary>
        private void Prepare(string baseDir)
        {
            foreach (var c in Contacts.Where(c => c.Picture != null))
            {
                Images[c.Id] = Convert.FromBase64String(c.Picture);
                c.Picture = null;
            }
            foreach (var d in Events.Cast<Dated>().Concat(SingleAppointments).Concat(PracticalTrainingUnits))
            {
                d.Begin = Relative(d.At);
                d.End = Relative(d.Until);
            }
            foreach (var e in Events)
            {
                if (Contact(e.Owners.FirstOrDefault()) is Contact lecturer)
                {
                    e.LecturerId = Guid.Parse(lecturer.Id);
                    e.LecturerTitle = lecturer.Title;
                    e.LecturerPrename = lecturer.Prename;
                    e.LecturerSurname = lecturer.Surname;
                }
                e.TipAvailable = !string.IsNullOrEmpty(e.Tip);
                foreach (var s in e.Students)
                    s.StudentName ??= Name(s.StudentId);
            }
            foreach (var s in SingleAppointments.SelectMany(a => a.Students))
                s.StudentName ??= Name(s.StudentId);
            foreach (var p in PracticalTrainingUnits)
            {
                var student = Contact(p.StudentId?.ToString());
                p.StudentPrename ??= student?.Prename;
                p.StudentSurname ??= student?.Surname;
                p.StudentName ??= Name(p.StudentId ?? Guid.Empty);
            }
            foreach (var m in Messages)
            {
                m.DateCreation = m.LastModified = Relative(m.At);
                foreach (var a in m.Attachments)
                {
                    a.Bytes = File.ReadAllBytes(Path.Combine(baseDir, a.File));
                    a.Size = a.Bytes.Length;
                    a.Checksum = Convert.ToHexStringLower(SHA256.HashData(a.Bytes));
                }
                m.HasAttachment = m.Attachments.Count > 0;
            }
            foreach (var i in InstructorDates)
            {
                // Values "+N"/"-N" are day offsets from today, written as yyyy-MM-dd.
                var form = i.Form.ToDictionary(kv => kv.Key, kv => kv.Value != null && (kv.Value.StartsWith('+') || kv.Value.StartsWith('-'))
                    ? DateTime.Today.AddDays(int.Parse(kv.Value, CultureInfo.InvariantCulture)).ToString("yyyy-MM-dd")
                    : kv.Value);
                var series = new InstructorSeries { Id = i.Id, Owner = i.Owner };
                var error = series.Apply(form);
                if (error != null)
                    throw new InvalidDataException($"seed instructor date {i.Id}: {error}");
                Series[i.Id] = series;
            }
            foreach (var u in Users)
                PushSubscribers.Add(u.Eskey);
        }

        /// <summary>"DAYS HH:mm" relative to today, e.g. "-3 09:00" or "2 14:30".</summary>
        private static DateTime Relative(string value)
        {
            var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var day = DateTime.Today.AddDays(int.Parse(parts[0], CultureInfo.InvariantCulture));
            return parts.Length > 1 ? day + TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture) : day;
        }

        public Contact Contact(string id) => id == null ? null : Contacts.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase));

        private string Name(Guid contactId) => Contact(contactId.ToString()) is Contact c ? $"{c.Prename} {c.Surname}".Trim() : null;

        public User FindUser(string username) => Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));

        /// <summary>Issues a new access and refresh token pair for the user.</summary>
        public object IssueTokens(User user)
        {
            var access = NewToken();
            var refresh = NewToken();
            _accessTokens[access] = (user.Username, DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds));
            _refreshTokens[refresh] = (user.Username, DateTime.UtcNow.AddSeconds(RefreshTokenLifetimeSeconds));
            return new
            {
                access_token = access,
                token_type = "bearer",
                expires_in = TokenLifetimeSeconds,
                refresh_token = refresh,
                refresh_token_lifetime = RefreshTokenLifetimeSeconds,
            };
        }

        /// <summary>Takes a refresh token (it is used up); null when unknown or expired.</summary>
        public User Redeem(string refreshToken)
        {
            if (refreshToken == null || !_refreshTokens.Remove(refreshToken, out var entry) || entry.Expires < DateTime.UtcNow)
                return null;
            return FindUser(entry.User);
        }

        /// <summary>The user of a valid "Bearer ..." header value, else null.</summary>
        public User Authenticate(string authorization)
        {
            const string prefix = "Bearer ";
            if (authorization == null || !authorization.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            var token = authorization.Substring(prefix.Length).Trim();
            if (!_accessTokens.TryGetValue(token, out var entry))
                return null;
            if (entry.Expires < DateTime.UtcNow)
            {
                _accessTokens.Remove(token);
                return null;
            }
            return FindUser(entry.User);
        }

        private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>The series behind a series id or a handed-out occurrence key, with the occurrence day.</summary>
        public (InstructorSeries Series, DateTime? Day) FindInstructorDate(Guid id)
        {
            if (Series.TryGetValue(id, out var series))
                return (series, series.StartSingleDate);
            if (Occurrences.TryGetValue(id, out var occurrence) && Series.TryGetValue(occurrence.Series, out series))
                return (series, occurrence.Day);
            return (null, null);
        }

        /// <summary>The owner's instructor-date occurrences in [from, to]; remembers their keys.</summary>
        public List<InstructorDate> InstructorDatesIn(string owner, DateTime from, DateTime to)
        {
            var result = new List<InstructorDate>();
            foreach (var series in Series.Values.Where(s => string.Equals(s.Owner, owner, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var (day, date) in series.Occurrences(from, to))
                {
                    Occurrences[date.Id] = (series.Id, day);
                    result.Add(date);
                }
            }
            return result.OrderBy(d => d.Begin).ToList();
        }
    }
}
