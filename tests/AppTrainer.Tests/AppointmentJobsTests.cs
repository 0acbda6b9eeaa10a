using System;
using System.Linq;
using Xunit;

namespace AppTrainer.Tests
{
    /// <summary>Dashboard, calendar, appointment details and the event jobs, driven through the screens.</summary>
    public class AppointmentJobsTests
    {
        [Fact]
        public void DashboardShowsCountsAndNextAppointmentsAndATileOpensItsView()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            Assert.True(screen.Shows("Messages | 3"), screen.ToString());
            Assert.True(screen.Shows("Recent events | 2"));
            Assert.True(screen.Shows("Practice visit"));
            screen.Tap("Recent events | 2");
            Assert.True(screen.Shows("label: Recent events"), screen.ToString());
        }

        [Fact]
        public void CalendarDayOpensAnEventWhoseStateChangeTheServerKeeps()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("button: File: menu_white");
            screen.Tap("tap: Calendar");
            var talk = phone.Store.Events.First(e => e.Description == "Communication");
            if (talk.Begin.Month != System.DateTime.Today.Month)
                screen.Tap(screen.Find("label: " + System.DateTime.Today.Year).Number + 1); // the forward arrow
            screen.Tap("tap: " + talk.Begin.Day + " |");
            screen.Tap("Talking to relatives (Communication)");
            Assert.True(screen.Shows("label: Room 3.10"), screen.ToString());
            Assert.True(screen.Shows("label: Scheduled"));
            screen.Tap("tap: Canceled");
            screen.Tap("button: Save");
            Assert.Equal(3, talk.EventStatus);
            Assert.True(screen.Shows("label: Canceled"), screen.ToString());
        }
    }
}
