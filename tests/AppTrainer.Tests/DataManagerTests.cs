/*
 * Drives DataManagerComp's calls the way the pages do, each test with its own Phone server signed
 * in as "trainer". The tests cover message attachments, whose kept file is checked by checksum,
 * and the calendar's four appointment kinds with an event state change. They also cover instructor
 * dates being created, updated and deleted, and the change log's rule for deletions. Each call
 * goes through Run, which blocks on a pool task. Range builds offsets from today in the
 * yyyy-MM-ddTHH:mm form the fetch calls take.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using AppTrainer.DataController;
using AppTrainer.VOs;
using Xunit;

namespace AppTrainer.Tests
{
    /// <summary>The data layer as the screens call it (DataManagerComp → WsManagerComp) against the stand-in server.</summary>
    public class DataManagerTests
    {
        static DataManagerComp DM => DataManagerComp.Instance;

        // The phone's UI thread only runs its queue while the screen waits, so the calls run off it, as the pages' awaits do.
        static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>
        /// Range(3) gives midnight three days from today, e.g. "...T00:00".
        /// </summary>
        static string Range(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-ddTHH:mm");

        [Fact]
        public void MessagesAfterTheTokenExpiredAndAttachmentsAreKeptByChecksum()
        {
            using var phone = new Phone();
            phone.Store.TokenLifetimeSeconds = 121; // the client treats a token as expired 120 s early
            phone.SignIn("trainer");
            // 1.5 s passes the 1 s after which the token counts as expired, so the fetches below
            // need a refreshed token.
            Thread.Sleep(1500);

            var message = Run(async () => await DM.GetMessages(true)).First(m => m.HasAttachment);
            var attachment = message.Attachments.First();
            // The attachment is written under the phone's data folder, and the same path is
            // returned on later calls.
            string path = Run(() => DM.DownloadAttachmentAsync(message.Key, attachment, CancellationToken.None));
            Assert.True(File.Exists(path));
            Assert.StartsWith(phone.Data, path);

            // A kept file whose checksum matches is used without the server; a changed one is downloaded again.
            File.WriteAllText(path, "changed");
            // The changed content no longer matches the checksum, so the call downloads again and
            // overwrites the same path.
            Assert.Equal(path, Run(() => DM.DownloadAttachmentAsync(message.Key, attachment, CancellationToken.None)));
            Assert.NotEqual("changed", File.ReadAllText(path));
            Run(async () => { await phone.Server.StopAsync(); return 0; });
            // With the server stopped, the same path still comes back, which works only if a
            // matching file is used without a request.
            Assert.Equal(path, Run(() => DM.DownloadAttachmentAsync(message.Key, attachment, CancellationToken.None)));
        }

        [Fact]
        public void CalendarHasAllFourKindsAndAStateChangeIsSeenOnTheNextFetch()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");

            // The double await unwraps a call whose result is itself a task.
            var appointments = Run(async () => await await DM.GetCalendarAppointments(Range(-60), Range(60), true)).ToList();
            foreach (var type in new[] { AppointmentType.Event, AppointmentType.InstructorDate, AppointmentType.SingleAppointment, AppointmentType.PracticalTrainingUnit })
                Assert.Contains(appointments, a => a.Type == type);
            // Every appointment carries its Fetched time, which the change log uses to judge
            // deletions.
            Assert.All(appointments, a => Assert.NotEqual(default, a.Fetched));

            var ev = appointments.Where(a => a.Type == AppointmentType.Event).Select(a => (Event)a.Data).First(e => e.EventStatus == 0);
            Run(() => DM.ChangeEventState(ev.Key, (int)States.confirmed));
            // The confirmed state is read back from the server through GetEvent, not from the
            // earlier fetch.
            Assert.Equal((int)States.confirmed, Run(() => DM.GetEvent(ev.Key)).EventStatus);
        }

        [Fact]
        public void InstructorDateIsCreatedUpdatedAndDeleted()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            string day = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");

            Assert.True(Run(() => DM.CreateInstructorDateAsync(new Dictionary<string, string> { ["reason"] = "Exam prep", ["startSingleDate"] = day, ["endSingleDate"] = day })));
            InstructorDate Find(string reason) =>
                Run(async () => await await DM.GetInstructorDates(Range(0), Range(10), true)).FirstOrDefault(d => d.Description == reason);
            var created = Find("Exam prep");
            Assert.NotNull(created);

            Assert.True(Run(() => DM.UpdateInstructorDateAsync(created.Key, new Dictionary<string, string> { ["reason"] = "Exam day", ["startSingleDate"] = day, ["endSingleDate"] = day })));
            var updated = Find("Exam day");
            Assert.NotNull(updated);

            Assert.True(Run(() => DM.DeleteInstructorDateAsync(updated.Key)));
            // After deletion a fresh fetch no longer contains the date.
            Assert.Null(Find("Exam day"));
        }

        [Fact]
        public void ChangeLogJudgesAStoredAppointmentDeletedOnlyByDataFetchedAfterIt()
        {
            using var phone = new Phone();
            // WaitIdle lets the sign-in's own fetches finish before the test's calls.
            phone.SignIn("trainer").WaitIdle();
            string from = Range(0), to = Range(10), day = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            IEnumerable<AppointmentBase> Calendar() => Run(async () => await await DM.GetCalendarAppointments(from, to, true));
            // Counts the Deleted log entries for a key in Akavache's UserAccount cache.
            int Deletions(Guid key) => Run(async () => await BlobCache.UserAccount.GetAllObjects<UserLogEntry>())
                .Count(e => e.RelatedKey == key && e.Action == UserLogEntryAction.Deleted);

            // The dashboard's copy, fetched before the date is made; a calendar push then stores the date.
            var earlier = Calendar();
            Assert.True(Run(() => DM.CreateInstructorDateAsync(new Dictionary<string, string> { ["reason"] = "Staff party", ["startSingleDate"] = day, ["endSingleDate"] = day })));
            var later = Calendar();
            // Stands for the calendar push that stores the new date in the log.
            Run(() => DM.CheckPersistAppointmentLog(later, from, to, true));
            var party = later.First(a => a.Description == "Staff party");

            // earlier was fetched before the party existed; as that fetch is older than the stored
            // entry, its lack of the party does not count as a deletion, so the count stays 0.
            Run(() => DM.CheckPersistAppointmentLog(earlier, from, to));
            Assert.Equal(0, Deletions(party.Key));

            Assert.True(Run(() => DM.DeleteInstructorDateAsync(party.Key)));
            // A fresh fetch after the delete lacks the party and is newer than the entry, so
            // exactly one Deleted entry is logged.
            Run(() => DM.CheckPersistAppointmentLog(Calendar(), from, to));
            Assert.Equal(1, Deletions(party.Key));
        }
    }
}
