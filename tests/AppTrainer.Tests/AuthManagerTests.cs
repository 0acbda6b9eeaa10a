/*
 * Calls the core AuthManager singleton directly against each test's Phone server. A correct
 * sign-in returns an empty string, and once the username is saved the user can be read back. A
 * wrong password and an unreachable URL throw the two exception types the tests check, and a short
 * token lifetime forces a refresh between two token reads.
 */
using System.Threading;
using System.Threading.Tasks;
using AppTrainer.Core.DataControllerCore;
using AppTrainer.DataController;
using AppTrainer.Exceptions;
using Xunit;

namespace AppTrainer.Tests
{
    /// <summary>The core sign-in (003) against the stand-in web service.</summary>
    public class AuthManagerTests
    {
        static AuthManager Auth => DataManagerComp.Instance.EsAuthManager;

        [Fact]
        public async Task SignsInAndReadsTheUser()
        {
            using var phone = new Phone();
            // An empty string is the success answer of CheckAuthSettingsAsync.
            Assert.Equal(string.Empty, await Auth.CheckAuthSettingsAsync(new AuthSettings { Username = "trainer", Password = "trainer", ServerUrl = phone.Url }));
            await Auth.SaveAuthUsernameAsync("trainer");
            var user = await Auth.GetAuthUserAsync();
            Assert.Equal("trainer", user.Username);
            Assert.False(user.PasswordChangeNeeded);
        }

        [Fact]
        public async Task WrongPasswordAndUnreachableServerThrowWhatTheLoginPageMaps()
        {
            using var phone = new Phone();
            await Assert.ThrowsAsync<esNotValidLoginDataException>(() => Auth.CheckAuthSettingsAsync(new AuthSettings { Username = "trainer", Password = "wrong", ServerUrl = phone.Url }));
            // Port 1 on localhost is expected to have nothing listening, which gives the
            // server-not-found exception.
            await Assert.ThrowsAsync<esServerNotFoundException>(() => Auth.CheckAuthSettingsAsync(new AuthSettings { Username = "trainer", Password = "trainer", ServerUrl = "https://localhost:1" }));
        }

        [Fact]
        public async Task ExpiredAccessTokenIsRefreshedWithoutSigningInAgain()
        {
            using var phone = new Phone();
            phone.Store.TokenLifetimeSeconds = 121; // the client treats a token as expired 120 s early
            await Auth.CheckAuthSettingsAsync(new AuthSettings { Username = "trainer", Password = "trainer", ServerUrl = phone.Url });
            await Auth.SaveAuthUsernameAsync("trainer");
            string first = await Auth.GetAuthTokenAsync();
            // With a 121 s lifetime and a 120 s margin the token counts as expired after 1 s, so
            // after 1.5 s the second read must refresh.
            Thread.Sleep(1500);
            string second = await Auth.GetAuthTokenAsync();
            Assert.NotEqual(first, second);
            // The store accepts the new token, so the refresh was issued by the server.
            Assert.NotNull(phone.Store.Authenticate("Bearer " + second));
        }
    }
}
