/*
 * Drives the trainer app's appointment screens end to end. Each test builds a Phone with its own
 * server store, may change the store's events or units first, and signs in as "trainer". It then
 * taps, types and goes back on screen items found by text or by number, and asserts both what the
 * screen shows and what the store holds afterwards. Helpers open the calendar and step its months,
 * walk a page's element tree for web views, images and the pull-to-refresh control, and poll for
 * text that arrives outside the screen's idle wait. Several tests stop the server partway to check
 * the message a page gives when saving fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AppTrainer.Tests
{
    /// <summary>Dashboard, calendar, appointment details and the event jobs, driven through the screens.</summary>
    public class AppointmentJobsTests
    {
        /// <summary>Menu, calendar, the day of the "Communication" event, its agenda entry.</summary>
        static Server.Event OpenFromCalendar(Phone phone, Host.Screen screen)
        {
            // The menu button is found by its icon's file name. The calendar opens on today's
            // month, so an event in another month needs one step forward before its day cell can
            // be tapped.
            screen.Tap("button: File: menu_white");
            screen.Tap("tap: Calendar");
            var talk = phone.Store.Events.First(e => e.Description == "Communication");
            if (talk.Begin.Month != System.DateTime.Today.Month)
                Month(screen, +1);
            // Day cells are matched by "tap: <day> |", e.g. "tap: 7 |" for the 7th, with the day
            // printed without a leading zero.
            screen.Tap("tap: " + talk.Begin.Day + " |");
            screen.Tap("Talking to relatives (Communication)");
            return talk;
        }

        /// <summary>Taps the calendar header's arrow beside the month label: step -1 back, +1 forward.</summary>
        static void Month(Host.Screen screen, int step) =>
            screen.Tap(screen.Items.First(i => i.Kind == "label" && i.Text.Contains(' ') && int.TryParse(i.Text.Split(' ').Last(), out _)).Number + step);

        /// <summary>The element and everything inside it.</summary>
        static IEnumerable<Xamarin.Forms.Element> All(Xamarin.Forms.Element e) =>
            new[] { e }.Concat(((Xamarin.Forms.IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>The pull gesture on the event page.</summary>
        static void Pull(Host.Screen screen)
        {
            // Starts the first pull-to-refresh control in the page tree, standing for the gesture;
            // WaitIdle lets the page's reload finish before the caller checks the screen.
            All(screen.Page).OfType<Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh>().First().StartRefresh();
            screen.WaitIdle();
        }

        static Server.Event AddEvent(Phone phone, string name, DateTime begin)
        {
            // Goes straight into the server store, so the app sees the event only on a fetch made
            // after this call.
            var e = new Server.Event { Id = Guid.NewGuid(), Description = name, Begin = begin, End = begin.AddHours(2), LecturerStatus = 1, Owners = { "c0000000-0000-0000-0000-000000000001" } };
            phone.Store.Events.Add(e);
            return e;
        }

        [Fact]
        public void CalendarArrowsLoadTheMonthsAppointments()
        {
            using var phone = new Phone();
            // Both events are added before sign-in, one month back and one month ahead at 9:00, so
            // the calendar's month loads can find them.
            var earlier = AddEvent(phone, "Nutrition", DateTime.Today.AddMonths(-1).AddHours(9));
            var later = AddEvent(phone, "Geriatrics", DateTime.Today.AddMonths(1).AddHours(9));
            var screen = phone.SignIn("trainer");
            screen.Tap("button: File: menu_white");
            screen.Tap("tap: Calendar");
            // Month finds the first label whose text ends in a number after a space, the "<month>
            // <year>" header, and taps the item numbered one before or after it, so the arrows
            // must sit directly beside that label in the item numbering.
            Month(screen, -1);
            screen.Tap("tap: " + earlier.Begin.Day + " |");
            Assert.True(screen.Shows("Nutrition"), screen.ToString());
            Month(screen, +1);
            // Two steps forward from the previous month reach the next one; the absence of
            // Nutrition shows the day list was replaced rather than added to.
            Month(screen, +1);
            screen.Tap("tap: " + later.Begin.Day + " |");
            Assert.True(screen.Shows("Geriatrics") && !screen.Shows("Nutrition"), screen.ToString());
        }

        [Fact]
        public void EventPopupsOpenAndPullReloadsTheEvent()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("Recent events | 2");
            screen.Tap("Resuscitation (First aid)");
            // The hint opens with a WebView whose HTML source must contain the event's hint text.
            screen.Tap("Hint | ");
            var html = All(screen.Page).OfType<Xamarin.Forms.WebView>().Single().Source as Xamarin.Forms.HtmlWebViewSource;
            Assert.Contains("Please bring the training dummy.", html?.Html ?? "");
            screen.Back();
            screen.Tap("Contents | ");
            // The room line being hidden shows the contents pop-up is in front of the event page.
            Assert.True(screen.Shows("Group B") && !screen.Shows("tap: Room 1.04"), screen.ToString());
            screen.Back();
            screen.Tap("tap: Mag. Anna Berger");
            Assert.True(screen.Shows("Dr. Iris Novak") && !screen.Shows("tap: Room 1.04"), screen.ToString());
            screen.Back();
            screen.Tap("tap: Room 1.04"); // the room line opens the event's resources
            Assert.True(screen.Shows("tap: Resources") && screen.Shows("tap: Training dummy"), screen.ToString());
            screen.Back();
            // The room is changed on the server only, so seeing it after the pull proves the page
            // fetched the event again instead of keeping its copy.
            phone.Store.Events.First(e => e.Description == "First aid").Room = "Room 9.99";
            Pull(screen);
            Assert.True(screen.Shows("tap: Room 9.99"), screen.ToString());
            screen.Back();
            screen.Tap("Hand hygiene (Hygiene)"); // no contents and resources: none of First aid's stay
            Assert.False(screen.Shows("Basics"), screen.ToString());
            screen.Tap("tap: Room 2.01");
            Assert.True(screen.Shows("tap: Resources") && !screen.Shows("Training dummy"), screen.ToString());
        }

        [Fact]
        public void PullOnAnEventTheServerNoLongerHasTellsSoAndCloses()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("Talking to relatives (Communication)");
            // The event vanishes from the server after its page is open, so the pull finds nothing
            // to reload.
            phone.Store.Events.RemoveAll(e => e.Description == "Communication");
            Pull(screen);
            Assert.True(screen.Shows(AppTrainer.Localization.AppResources.date_not_available), screen.ToString());
            screen.Answer(AppTrainer.Localization.AppResources.Ok);
            // After Ok the details page is closed, not just the message.
            Assert.False(screen.Shows("title: Details"), screen.ToString());
        }

        [Fact]
        public void EventQrCodeEnlargesBrightAndSharesAPng()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("Talking to relatives (Communication)");
            // Resolved through the same DependencyService registration the app uses, so the test
            // reads the brightness the QR page set.
            var brightness = Xamarin.Forms.DependencyService.Get<AppTrainer.Interfaces.IBrightnessService>();
            // The code image is the last tap item with empty text, since it has no label of its
            // own.
            screen.Tap(screen.Items.Last(i => i.Kind == "tap" && i.Text == "").Number); // the code
            // Enlarged: brightness at full (1f) and the screen kept on; the hidden room line shows
            // the enlarged code covers the page.
            Assert.True(brightness.GetBrightness() == 1f && Xamarin.Essentials.DeviceDisplay.KeepScreenOn, screen.ToString());
            Assert.False(screen.Shows("tap: Room 3.10"));
            screen.Back();
            // Going back lowers the brightness below full again and releases the keep-on.
            Assert.True(brightness.GetBrightness() < 1f && !Xamarin.Essentials.DeviceDisplay.KeepScreenOn);
            screen.Tap(screen.Items.Single(i => i.Kind == "button" && i.Text == "").Number); // share
            // Share.Requests records each share; the last one holds the file just shared, which
            // must lie under the phone's data folder.
            var file = Xamarin.Essentials.Share.Requests.Last().File.FullPath;
            Assert.StartsWith(phone.Data, file);
            // The first four bytes are the PNG file signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.IO.File.ReadAllBytes(file).Take(4));
        }

        [Fact]
        public void RecentEventsLoadMoreWithinTheServersPeriod()
        {
            using var phone = new Phone();
            // 120 days back lies beyond the first page of recent events but within the 26 weeks
            // (182 days) that Load more may reach.
            AddEvent(phone, "Geriatrics", DateTime.Today.AddDays(-120));
            var screen = phone.SignIn("trainer");
            screen.Tap("tap: Recent events | ");
            Assert.False(screen.Shows("Geriatrics"), screen.ToString());
            screen.Tap("button: Load more");
            Assert.True(screen.Shows("Geriatrics"), screen.ToString());
            screen.Tap("button: Load more"); // nothing older within 26 weeks: no more button
            Assert.False(screen.Shows("button: Load more"), screen.ToString());
        }

        [Fact]
        public void CalendarLeavesOutLearningGoalUnits()
        {
            using var phone = new Phone();
            // The unit whose TypeDescr is "Praxislernziel" must not appear on its day.
            var goal = phone.Store.PracticalTrainingUnits.First(p => p.TypeDescr == "Praxislernziel");
            var screen = phone.SignIn("trainer");
            screen.Tap("button: File: menu_white");
            screen.Tap("tap: Calendar");
            // Here another month is taken to be the previous one, the opposite direction from
            // OpenFromCalendar.
            if (goal.Begin.Month != DateTime.Today.Month)
                Month(screen, -1);
            // The day cell is matched by the first word of its text, whatever follows the day
            // number.
            screen.Tap(screen.Items.First(i => i.Kind == "tap" && i.Text.Split(' ')[0] == goal.Begin.Day.ToString()).Number);
            Assert.False(screen.Shows(goal.Description), screen.ToString());
        }

        [Fact]
        public void DashboardShowsCountsAndNextAppointmentsAndATileOpensItsView()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            // The tile texts carry counts from the seeded store: three messages and two recent
            // events.
            Assert.True(screen.Shows("Messages | 3"), screen.ToString());
            Assert.True(screen.Shows("Recent events | 2"));
            Assert.True(screen.Shows("Practice visit") && !screen.Shows("Pharmacology"), screen.ToString()); // canceled: not in the calendar
            screen.Tap("Recent events | 2");
            Assert.True(screen.Shows("label: Recent events"), screen.ToString());
        }

        [Fact]
        public void CalendarDayOpensAnEventWhoseStateChangeTheServerKeeps()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            var talk = OpenFromCalendar(phone, screen);
            Assert.True(screen.Shows("tap: Room 3.10"), screen.ToString());
            Assert.True(screen.Shows("label: Scheduled"));
            screen.Tap("button: Canceled");
            screen.Tap("button: Save");
            // The server event now holds EventStatus 3, the value the Canceled segment saves.
            Assert.Equal(3, talk.EventStatus);
            Assert.True(screen.Shows("label: Canceled"), screen.ToString());
            // With the connection lost, a change is refused with a message, and the page is usable again.
            System.Threading.Tasks.Task.Run(() => phone.Server.StopAsync()).GetAwaiter().GetResult();
            screen.Tap("button: Confirmed");
            screen.Tap("button: Save");
            Assert.True(screen.Shows("The state could not be changed."), screen.ToString());
        }

        [Fact]
        public void RecentEventOpensAndAttendanceSendsOnlyTheChangedRow()
        {
            using var phone = new Phone();
            // students is the server's own list, so Felix and Eva read below show what the app
            // saved.
            var students = phone.Store.Events.First(e => e.Description == "First aid").Students;
            var felix = students.First(s => s.StudentName.Contains("Felix"));
            // Felix starts confirmed, so his row is unchanged by the edits below, and the later
            // check of his remark shows an unchanged row is not sent.
            felix.ParticipationConfirmed = true;
            var screen = phone.SignIn("trainer");
            screen.Tap("Recent events | 2");
            screen.Tap("Resuscitation (First aid)");
            screen.Tap("button: ");          // the participants' confirm button
            screen.Tap("button: Save");
            screen.Back();                   // the confirmation pop-up stays over the participant list
            Assert.True(screen.Shows("title: Participations"), screen.ToString());
            Assert.Equal(1, phone.Store.Events.First(e => e.Description == "First aid").EventStatus); // pending confirms it
            felix.Remark = "changed meanwhile"; // an unchanged row is not sent, so this stays
            screen.Tap("Eva Frank");
            // Eva's state control is the item numbered one after her name; it is looked up again
            // before each tap.
            screen.Tap(screen.Find("Eva Frank").Number + 1); // unset, then confirmed
            screen.Tap(screen.Find("Eva Frank").Number + 1);
            screen.Tap("Eva Frank");
            // The + button adds absence minutes, checked below as above zero; the editor then
            // takes the remark.
            screen.Tap("button: +");
            screen.Type("editor: ", "late");
            screen.Tap("button: Save");
            var eva = students.First(s => s.StudentName.Contains("Eva"));
            Assert.True(eva.ParticipationConfirmed);
            Assert.Equal("late", eva.Remark);
            // AbsenceInMinutes above zero confirms the + tap reached the server.
            Assert.True(eva.AbsenceInMinutes > 0);
            Assert.Equal("changed meanwhile", felix.Remark);
            Assert.True(screen.Shows("title: Details"), screen.ToString());
            System.Threading.Thread.Sleep(1000); // the lists' reloads after the state change end before the server stops
            screen.WaitIdle();
            // With the connection lost, saving tells so and leaves the list open with the edit.
            screen.Tap("button: ");
            screen.Tap("button: Save");
            screen.Back();
            // The server stops only after the list is open again, so only the Greta edit meets the
            // lost connection.
            System.Threading.Tasks.Task.Run(() => phone.Server.StopAsync()).GetAwaiter().GetResult();
            screen.Tap(screen.Find("Greta Lang").Number + 1);
            screen.Tap("button: Save");
            Assert.True(screen.Shows("The changes could not be saved."), screen.ToString());
        }

        [Fact]
        public void UpdatesListTheNewAppointmentsAndAnEntryOpensItsDetail()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("tap: Updates | ");
            Assert.True(screen.Shows("new events"), screen.ToString());
            screen.Tap("New single appointment");
            Assert.True(screen.Shows("title: Details"), screen.ToString());
            Assert.True(screen.Shows("Practice visit"));
        }

        [Fact]
        public void ScannedParticipantIsConfirmedAndUnreadableTextIsRejected()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            var talk = OpenFromCalendar(phone, screen);
            // The toolbar item without text is the scan tool.
            screen.Tap("toolbar: ");
            Assert.True(screen.Shows("Scan QR code"), screen.ToString());
            // Plain text that is not JSON gives the fail mark.
            Assert.Contains("fail", Scan(screen, "hello"), StringComparison.OrdinalIgnoreCase);
            Assert.Contains("fail", Scan(screen, "{\"contactId\":\"c0000000-0000-0000-0000-000000000005\"}"), StringComparison.OrdinalIgnoreCase); // no participant here
            // Neither rejected scan confirmed anyone.
            Assert.DoesNotContain(talk.Students, s => s.ParticipationConfirmed == true);
            // JSON whose contactId is the first participant's StudentId gives the check mark and
            // confirms that participant on the server.
            Assert.Contains("check", Scan(screen, "{\"contactId\":\"" + talk.Students[0].StudentId + "\"}"), StringComparison.OrdinalIgnoreCase);
            Assert.True(talk.Students[0].ParticipationConfirmed);
        }

        /// <summary>The camera reads text; returns the image of the result mark, which shows for 1.5 s before scanning resumes.</summary>
        static string Scan(Host.Screen screen, string text)
        {
            Host.HostApp.Scan(text);
            screen.WaitIdle();
            // The mark is the first file image on the top modal page; with no modal page or image
            // the result is an empty string.
            var mark = Images(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault()).FirstOrDefault() ?? "";
            // Sleeping 1.7 s outlasts the 1.5 s the mark stays, so the next Scan meets a scanner
            // that has resumed.
            System.Threading.Thread.Sleep(1700);
            screen.WaitIdle();
            return mark;
        }

        /// <summary>
        /// Walks the tree depth first and lists the file name of each Image whose source is a file;
        /// a null element gives nothing.
        /// </summary>
        static IEnumerable<string> Images(Xamarin.Forms.Element e) => e == null ? Enumerable.Empty<string>()
            : (e is Xamarin.Forms.Image { Source: Xamarin.Forms.FileImageSource f } ? new[] { f.File } : new string[0])
                .Concat(((Xamarin.Forms.IElementController)e).LogicalChildren.SelectMany(Images));

        [Fact]
        public void DashboardRowOpensAnInstructorDate()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("Doctor's appointment");
            Assert.True(screen.Shows("label: Instructor dates"), screen.ToString());
            Assert.True(screen.Shows("label: 14:00 - 16:00 o'clock"));
            // The expected date is built with the same "dddd, dd. MMMM yyyy" pattern in the
            // current culture, so weekday and month names match.
            Assert.True(screen.Shows("label: " + DateTime.Today.AddDays(2).ToString("dddd, dd. MMMM yyyy")));
        }

        [Fact]
        public void SingleAppointmentShowsItsStudentsAndItsFacilityOpensPhoneMailAndWeb()
        {
            using var phone = new Phone();
            // A homepage stored without a scheme, opened at the end of the test.
            phone.Store.Facilities.First(f => f.City == "Salzburg").Homepage = "clinic.example.org";
            var screen = phone.SignIn("trainer");
            screen.Tap("Practice visit");
            Assert.True(screen.Shows("label: Office 12"), screen.ToString());
            Assert.True(screen.Shows("Eva Frank") && screen.Shows("Greta Lang"));
            screen.Tap("Area | Care home Linz");
            Assert.True(Eventually(screen, "label: Hauptplatz 5"), screen.ToString()); // the facility is fetched outside the UI's async work
            screen.Tap("+43 732 1234");
            screen.Tap("office@care-home.example.org");
            screen.Tap("https://care-home.example.org");
            // Launcher.Opened records each launched URI; the last three are the phone, mail and
            // web taps. Spaces are dropped from the number: "+43 732 1234" becomes
            // "tel:+437321234".
            var opened = Xamarin.Essentials.Launcher.Opened.TakeLast(3).Select(u => u.ToString()).ToArray();
            Assert.Equal(new[] { "tel:+437321234", "mailto:office@care-home.example.org", "https://care-home.example.org/" }, opened);
            // A web address stored without its scheme opens over http.
            screen.Back();
            screen.Back();
            screen.Tap("button: File: menu_white");
            screen.Tap("tap: Calendar");
            // The final interview two days ago may fall in the previous month, which takes one
            // step back.
            var interview = DateTime.Today.AddDays(-2);
            if (interview.Month != DateTime.Today.Month)
                Month(screen, -1);
            screen.Tap("tap: " + interview.Day + " |");
            screen.Tap("Final interview");
            screen.Tap("Area | Clinic Salzburg");
            Assert.True(Eventually(screen, "tap: clinic.example.org"), screen.ToString());
            screen.Tap("tap: clinic.example.org");
            // The trailing slash comes from System.Uri printing an empty path as "/".
            Assert.Equal("http://clinic.example.org/", Xamarin.Essentials.Launcher.Opened.Last().ToString());
        }

        /// <summary>Waits up to 5 s for the text, for data that arrives through a subscription the screen cannot wait for.</summary>
        static bool Eventually(Host.Screen screen, string text)
        {
            // 50 tries of 100 ms give the 5 s limit; each try waits for idle so the screen's items
            // are current before checking.
            for (int i = 0; i < 50 && !screen.Shows(text); i++)
            {
                System.Threading.Thread.Sleep(100);
                screen.WaitIdle();
            }
            return screen.Shows(text);
        }

        [Fact]
        public void PracticalTrainingUnitShowsItsAssessment()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("Wound care");
            Assert.True(screen.Shows("label: Surgery"), screen.ToString());
            screen.Tap("Assessment | ");
            // The Assessment tap item showing while the Surgery label is hidden means the pop-up
            // covers the unit page.
            Assert.True(screen.Shows("tap: Assessment") && !screen.Shows("label: Surgery"), screen.ToString()); // the popup over the page
        }

        [Fact]
        public void ChangeLogHasNewChangedAndDeletedAppointments()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            // The move, removal and addition come after sign-in, so the app's log still holds the
            // old state and the push must find all three changes.
            phone.Store.Events.First(e => e.Description == "Pharmacology").Begin = DateTime.Today.AddDays(5).AddHours(7);
            phone.Store.Events.RemoveAll(e => e.Description == "Team day");
            phone.Store.Events.Add(new Server.Event { Id = Guid.NewGuid(), Description = "Nutrition", Begin = DateTime.Today.AddDays(6).AddHours(9),
                End = DateTime.Today.AddDays(6).AddHours(11), Owners = { "c0000000-0000-0000-0000-000000000001" } });
            // A calendar push fetches the range and compares it with the log.
            Assert.Equal("appointment", phone.Push("calendar", $"from:{DateTime.Today:yyyy-MM-dd},to:{DateTime.Today.AddDays(31):yyyy-MM-dd}").Type);
            // Lets the push's fetch and log comparison finish before the updates list is opened.
            screen.WaitIdle();
            screen.Tap("tap: Updates | ");
            Assert.True(screen.Shows("Deleted | Calendar was updated | Event deleted: Team day"), screen.ToString());
            Assert.True(screen.Shows("Updated | Pharmacology was updated | Previous date: "));
            screen.Tap("Created | Calendar was updated"); // the newest: a single new event opens its page
            Assert.True(screen.Shows("Nutrition"), screen.ToString());
        }

        [Fact]
        public void EventPageControlsFollowTheState()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            // The participants and QR share buttons are the buttons without text (the state segments have theirs).
            List<Host.ScreenItem> bare() => screen.Items.Where(i => i.Kind == "button" && i.Text == "").ToList();
            // Scheduled (ahead): scan tool, "Canceled" as third segment, no participants button, the QR section (its share
            // button) below the participants.
            screen.Tap("Talking to relatives (Communication)");
            Assert.True(screen.Shows("toolbar: ") && screen.Shows("label: Scheduled") && screen.Shows("button: Canceled"), screen.ToString());
            // The single bare button lies below the participants label, so it is the QR share
            // button, not a participants button.
            Assert.True(bare().Single().Number > screen.Find("label: Participants").Number);
            // Canceled: no scan tool, no participants button, no QR section.
            screen.Tap("button: Canceled");
            screen.Tap("button: Save");
            // Canceled leaves no bare button at all: neither participants nor share.
            Assert.True(screen.Shows("label: Canceled") && !screen.Shows("toolbar: ") && bare().Count == 0, screen.ToString());
            screen.Back();
            // Unconfirmed (begun): "Suspended" as third segment, the participants button, no scan tool, no QR section.
            screen.Tap("Recent events | 2");
            screen.Tap("Resuscitation (First aid)");
            Assert.True(screen.Shows("label: Unconfirmed") && screen.Shows("button: Suspended") && !screen.Shows("toolbar: "), screen.ToString());
            // Here the bare button lies above the participants label, so it is the participants
            // button.
            Assert.True(bare().Single().Number < screen.Find("label: Participants").Number);
        }
    }
}
