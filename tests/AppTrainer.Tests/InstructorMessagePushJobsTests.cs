/*
 * Covers instructor dates (listing, load more, create, edit, swipe-delete, repetitions,
 * pull-to-refresh, range hint), messages (order, unread marks, detail, attachments, links) and
 * push (registration, pushes, starts from a notification). Most tests sign in as trainer and open
 * a side-menu entry through OpenMenu, then work on the returned Screen. They check both the screen
 * text and the server-side Store the Phone exposes. Controls that are not screen items, such as
 * the list view, pull-to-refresh, web view and images, are reached through Descendants. Typed and
 * Iso give the two date formats the pickers accept, depending on whether a picker already shows a
 * date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppTrainer.Host;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace AppTrainer.Tests
{
    /// <summary>Instructor dates (J21-J24), messages (J11) and push (J27), driven through the screens.</summary>
    public class InstructorMessagePushJobsTests
    {
        /// <summary>
        /// Signs in as trainer and opens the named menu entry. It returns the same Screen so the
        /// caller can continue on the opened page.
        /// </summary>
        static Screen OpenMenu(Phone phone, string entry)
        {
            var screen = phone.SignIn("trainer");
            screen.Tap("button: File: menu_white");
            screen.Tap(entry);
            return screen;
        }

        /// <summary>
        /// Invariant culture keeps the text independent of the test machine's culture.
        /// </summary>
        static string Typed(DateTime day) => day.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture); // as the pickers show dates

        static string Iso(DateTime day) => day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture); // a picker that shows no date yet

        /// <summary>
        /// Lists the element first and then, depth-first, every logical child and its descendants.
        /// </summary>
        static IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

        [Fact]
        public void J21J22_ListGroupedByMonthLoadsMoreAndAWeeklyDateCreatedThroughThePopup()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Instructor dates");
            // The list is grouped under month headers. Next month's header is shown at once, while
            // the header fourteen months ahead appears only after Load more.
            Assert.True(screen.Shows("label: " + DateTime.Today.AddMonths(1).ToString("MMMM yyyy")), screen.ToString());
            string later = "label: " + DateTime.Today.AddMonths(14).ToString("MMMM yyyy");
            Assert.False(screen.Shows(later), screen.ToString());
            screen.Tap("button: Load more");
            Assert.True(screen.Shows(later), screen.ToString());

            screen.Tap("button: New instructor date");
            screen.Type("editor: (Reason)", "Course prep");
            // The repetition picker is addressed by its current value "never". Choosing weekly
            // brings up the weekday picker.
            screen.Type("picker: never", "weekly");
            screen.Type("picker: " + DateTime.Today.DayOfWeek, "Tuesday"); // it starts on the begin date's (today's) weekday
            screen.Type(6, "09:00");
            screen.Type(8, "10:00");
            // The first Tuesday at least 21 days ahead starts the series. The end is 52 days later
            // (7 weeks and 3 days), so Tuesdays fall at offsets 0, 7 and so on up to 49. That
            // gives the eight rows counted below.
            var first = DateTime.Today.AddDays(21);
            while (first.DayOfWeek != DayOfWeek.Tuesday)
                first = first.AddDays(1);
            var end = first.AddDays(7 * 7 + 3);
            // The begin and end date pickers show no date yet here, so they take the yyyy-MM-dd
            // text.
            screen.Type(12, Iso(first));
            screen.Type(14, Iso(end));
            screen.Tap("button: Save");

            Assert.Equal(8, screen.Items.Count(i => i.Text.Contains("| 09:00 - 10:00 | Course prep")));
            var series = phone.Store.Series.Values.Single(s => s.Reason == "Course prep");
            // The server's weekday numbering starts with Sunday = 1.
            Assert.Equal((byte)3, series.StartWeekDay);
            // The end date reaches the store unchanged, not rounded to the last Tuesday.
            Assert.Equal(end, series.EndSeriesDate);
        }

        [Fact]
        public void OpeningInstructorDatesLogsNoDeletedAppointments()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Instructor dates");
            screen.Tap("button: File: menu_white");
            screen.Tap("tap: Updates");
            // Merely loading the list must not put any "Deleted" entry into Updates.
            Assert.False(screen.Shows("Deleted"), screen.ToString());
        }

        [Fact]
        public void J23J24_TapUpdatesADateAndSwipeDeletesOneAfterConfirming()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Instructor dates");
            // Tapping the single date opens its editor, whose reason editor is addressed by the
            // current text. The saved row keeps its 14:00 - 16:00 time with the new reason.
            screen.Tap("Doctor's appointment");
            screen.Type("editor: Doctor's appointment", "Dentist");
            screen.Tap("button: Save");
            Assert.True(screen.Shows("| 14:00 - 16:00 | Dentist"), screen.ToString());
            Assert.Contains(phone.Store.Series.Values, s => s.Reason == "Dentist");

            // The swipe needs the SfListView itself, found in the page tree, and the bound
            // InstructorDate taken from DisplayItems by its description.
            var list = Descendants(screen.Page).OfType<SfListView>().First();
            var holiday = list.DataSource.DisplayItems.OfType<AppTrainer.VOs.InstructorDate>().First(d => d.Description == "Holiday");
            Assert.True(list.Swipe(holiday));
            // Waiting for idle lets the swipe actions appear before Delete is tapped. Deleting
            // still needs the OK in the confirmation.
            screen.WaitIdle();
            screen.Tap("tap: Delete");
            Assert.True(screen.Shows("Do you really want to delete this instructor date?"), screen.ToString());
            screen.Tap("button: OK");
            Assert.False(screen.Shows("Holiday"), screen.ToString());
            Assert.DoesNotContain(phone.Store.Series.Values, s => s.Reason == "Holiday");
        }

        [Fact]
        public void J11_MessagesNewestFirstUnreadMarkedDetailMarksReadAttachmentKeptWhileItsChecksumMatches()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Messages");
            // Message rows are the "tap" items. The second " | " field is the subject, and the
            // expected order is newest first.
            var rows = screen.Items.Where(i => i.Kind == "tap").Select(i => i.Text).ToList();
            Assert.Equal(new[] { "Trainer meeting", "New room plan", "Equipment check" }, rows.Select(r => r.Split(" | ")[1]));
            // Each of the three messages shows its visible unread icon, counted by StyleId.
            Assert.Equal(3, Descendants(screen.Page).OfType<Image>().Count(i => i.StyleId == "message_page_listViewEntry_unread" && i.IsVisible));

            screen.Tap("Trainer meeting");
            Assert.True(screen.Shows("title: Message") && screen.Shows("label: Dr. Iris Novak"), screen.ToString());
            var html = (HtmlWebViewSource)Descendants(screen.Page).OfType<WebView>().Single().Source;
            Assert.Contains("Please find the agenda attached.", html.Html);
            // Opening the detail stores a read flag in the form user|message id.
            Assert.Contains("trainer|m1", phone.Store.ReadFlags);

            string kept = Path.Combine(phone.Data, "files", "agenda.txt");
            var seed = phone.Store.Messages.Single(m => m.Id == "m1").Attachments[0].Bytes;
            screen.Tap("agenda.txt");
            // The first tap downloads the attachment into files under the data folder with the
            // seeded bytes, then opens it through the document-open event.
            Assert.Equal(seed, File.ReadAllBytes(kept));
            Assert.Contains("open document: " + kept + " (Open file with)", Services.Events);

            // A second open uses the kept file; a file whose checksum no longer matches is fetched again.
            var old = new DateTime(2020, 1, 1);
            // After backdating the file, a second tap must leave the timestamp unchanged, which
            // shows the file was reused and not written again. Changed content breaks the
            // checksum, so the third tap restores the seeded bytes.
            File.SetLastWriteTime(kept, old);
            screen.Tap("agenda.txt");
            Assert.Equal(old, File.GetLastWriteTime(kept));
            File.WriteAllText(kept, "changed");
            screen.Tap("agenda.txt");
            Assert.Equal(seed, File.ReadAllBytes(kept));
        }

        [Fact]
        public void J27_SignInRegistersThePushTokenAndPushesReloadAndWriteUpdates()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            // The seed's push behaviour 1: the token is registered for the existing subscriber.
            Assert.Matches("^gcm\\|[^|]+\\|a0000000-0000-0000-0000-000000000001\\|phone-", Assert.Single(phone.Store.PushRegistrations));

            // A new public message in the store and a "messages" push give a push of type message.
            // After idle, the menu count rises from 3 to 4.
            phone.Store.Messages.Add(new AppTrainer.Server.Message { Id = "m9", Subject = "Room change", Content = "Room 2", SenderName = "Office", IsPublic = true, DateCreation = DateTime.Now, LastModified = DateTime.Now });
            Assert.Equal("message", phone.Push("messages", "").Type);
            screen.WaitIdle();
            Assert.True(screen.Shows("Messages | 4"), screen.ToString());

            var visit = phone.Store.SingleAppointments.First(a => a.Description == "Practice visit");
            // Moving the visit by two hours and pushing a one-day calendar range for its day gives
            // an appointment push. Updates then lists this change and the earlier message.
            visit.Begin = visit.Begin.AddHours(2);
            visit.End = visit.End.AddHours(2);
            string day = visit.Begin.ToString("yyyy-MM-dd");
            Assert.Equal("appointment", phone.Push("calendar", $"from:{day},to:{day}").Type);
            screen.WaitIdle();
            screen.Tap("Updates | ");
            Assert.True(screen.Shows("Practice visit was updated"), screen.ToString());
            Assert.True(screen.Shows("A new message was received."), screen.ToString());
        }

        [Fact]
        public void RepetitionsReachTheServerAsMonthDayAndDayMonthRange()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Instructor dates");
            screen.Tap("button: New instructor date");
            screen.Type("editor: (Reason)", "Monthly");
            screen.Type("picker: never", "monthly");
            screen.Type("day of the month of", "15th day of the month");
            screen.Type(6, "09:00");
            screen.Type(8, "10:00");
            // The first day of the month two months ahead, with an end one day short of three
            // months later, holds exactly three 15ths. That gives the three rows checked below.
            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(2);
            screen.Type(12, Iso(month));
            screen.Type(14, Iso(month.AddMonths(3).AddDays(-1)));
            screen.Tap("button: Save");
            screen.Tap("button: New instructor date");
            screen.Type("editor: (Reason)", "Annual");
            screen.Type("picker: never", "annually");
            var summer = DateTime.Today.AddMonths(3);
            // The annual form takes its dates at entries 11 and 13, which already show a date, so
            // they take the dd/MM/yyyy text.
            screen.Type(11, Typed(summer));
            screen.Type(13, Typed(summer.AddDays(13)));
            screen.Tap("button: Save");

            var monthly = phone.Store.Series.Values.Single(s => s.Reason == "Monthly");
            // The monthly series reaches the server as day 15 of the month with no weekday.
            Assert.Equal(((short?)15, (byte?)null), (monthly.StartMonthDay, monthly.StartWeekDay));
            Assert.Equal(3, screen.Items.Count(i => i.Text.Contains("| 09:00 - 10:00 | Monthly")));
            var annual = phone.Store.Series.Values.Single(s => s.Reason == "Annual");
            // The annual series is stored as month and day only, 13 days apart.
            Assert.Equal((summer.Month, summer.Day, summer.AddDays(13).Month, summer.AddDays(13).Day), (annual.StartDayMonth?.Month, annual.StartDayMonth?.Day, annual.EndDayMonth?.Month, annual.EndDayMonth?.Day));
        }


        [Fact]
        public void J21_PullToRefreshReloadsTheListFromTheServer()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Instructor dates");
            var added = new AppTrainer.Server.InstructorSeries { Id = Guid.NewGuid(), Owner = "c0000000-0000-0000-0000-000000000001" };
            // A single-date series is put straight into the store, so the open list does not show
            // it until refreshed.
            added.Apply(new Dictionary<string, string> { ["reason"] = "Added on the server", ["startSingleDate"] = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd") });
            phone.Store.Series[added.Id] = added;
            Assert.False(screen.Shows("Added on the server"));

            // Starting the pull-to-refresh control reloads from the server. A date with no times
            // shows as "all day".
            Descendants(screen.Page).OfType<Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh>().Single().StartRefresh();
            screen.WaitIdle();
            Assert.True(screen.Shows("| all day | Added on the server"), screen.ToString());
        }

        [Fact]
        public void J22_ADateBeyondTheShownRangeGivesAHintAndCancellingChangesAsksFirst()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Instructor dates");
            screen.Tap("button: New instructor date");
            screen.Type("editor: (Reason)", "Sabbatical");
            // The seed's period is 26 weeks.
            var far = DateTime.Today.AddDays(200);
            // Entries 5 and 7 are the begin and end date. 200 days lies past the 26-week period of
            // 182 days, so the save succeeds but gives the hint.
            screen.Type(5, Typed(far));
            screen.Type(7, Typed(far));
            screen.Tap("button: Save");
            Assert.True(screen.Shows("This instructor date is not visible to others."), screen.ToString());
            Assert.Contains(phone.Store.Series.Values, s => s.Reason == "Sabbatical" && s.StartSingleDate == far);
            screen.Tap("button: OK");

            screen.Tap("button: New instructor date");
            screen.Type("editor: (Reason)", "Draft");
            // Cancelling after something has been typed asks before discarding.
            screen.Tap("button: Cancel");
            Assert.True(screen.Shows("Discard the new instructor date?"), screen.ToString());
        }

        [Fact]
        public void J23_ASeriesEntryGivesTheEditHint()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Instructor dates");
            screen.Tap("Team meeting");
            // Tapping a date that belongs to a series shows the edit hint.
            Assert.True(screen.Shows(AppTrainer.Localization.AppResources.instructordate_edit), screen.ToString());
        }

        [Fact]
        public void J11_HttpsLinksInAMessageOpenInTheBrowserOthersStayInTheView()
        {
            using var phone = new Phone();
            var screen = OpenMenu(phone, "Messages");
            screen.Tap("Trainer meeting");
            // The web view controller is used to raise navigation as a tapped link would.
            var web = (IWebViewController)Descendants(screen.Page).OfType<WebView>().Single();
            var link = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://example.org/agenda");
            web.SendNavigating(link);
            // An https link is cancelled in the view and opened through Launcher.
            Assert.True(link.Cancel);
            Assert.Equal(new Uri("https://example.org/agenda"), Xamarin.Essentials.Launcher.Opened.Last());

            var plain = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "http://example.org/plain");
            web.SendNavigating(plain);
            // An http link is not cancelled and is not passed to Launcher, so it loads inside the
            // view.
            Assert.False(plain.Cancel);
            Assert.DoesNotContain(new Uri("http://example.org/plain"), Xamarin.Essentials.Launcher.Opened);
        }

        [Fact]
        public void J27_AStartFromANotificationOpensTheMessagesOrTheUpdates()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            // The notification type decides the page of the next Start: message opens Messages,
            // and appointment opens Updates without the message list.
            HostApp.OpenNotification("message");
            var screen = phone.Start();
            Assert.True(screen.Shows("label: Messages") && screen.Shows("Trainer meeting"), screen.ToString());

            HostApp.OpenNotification("appointment");
            screen = phone.Start();
            Assert.True(screen.Shows("label: Updates"), screen.ToString());
            Assert.False(screen.Shows("Trainer meeting"), screen.ToString());
        }

        [Fact]
        public void PushBehaviourChoosesNewSubscriberOrNoRegistration()
        {
            // Each run uses its own Phone. The subscribers are cleared first, so behaviour 0 must
            // add the subscriber itself, while behaviour 2 must leave both lists empty.
            foreach (var (behaviour, registered) in new[] { (0, true), (2, false) })
            {
                using var phone = new Phone();
                phone.Store.Options.PushBehavior = behaviour;
                phone.Store.PushSubscribers.Clear();
                phone.SignIn("trainer");
                // 0: the phone is sent as a new mobile subscriber; any other value but 1 registers nothing.
                Assert.Equal(registered, phone.Store.PushSubscribers.Contains("a0000000-0000-0000-0000-000000000001"));
                Assert.Equal(registered, phone.Store.PushRegistrations.Count == 1);
            }
        }
    }
}
