using Xunit;

namespace AppTrainer.Tests
{
    /// <summary>The phone stand-in starts the real App: intro on a first start, then the login page, then a sign-in.</summary>
    public class HostStartTests
    {
        [Fact]
        public void FirstStartShowsTheIntroThenTheLoginPageSignsInToTheDashboard()
        {
            using var phone = new Phone();
            var screen = phone.Start(closeIntro: false);
            Assert.True(screen.Shows("title: Introduction"), screen.ToString());
            screen.Back();
            Assert.True(screen.Shows("button: Login"), screen.ToString());

            phone.SignIn("trainer");
            Assert.True(screen.Shows("label: Dashboard"), screen.ToString());
            Assert.True(screen.Shows("Messages | 3"), screen.ToString());
        }
    }
}
