/*
 * Covers the account jobs by driving a Phone's Screen with taps, typed text and dialog answers,
 * then checking the screen text and the Phone's Store. The jobs are sign-in and login validation,
 * remember-me, log out, first-login password and mail changes, the side menu and settings,
 * password and mail changes, password reset, the About page and the profile picture. Each test
 * builds its own Phone in a using declaration, so it is disposed when the test ends. Alerts are
 * read through Alert and answered with Answer before the next step. Most assertions pass the
 * screen dump as their message, so a failure shows the whole screen.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppTrainer.Localization;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xunit;

namespace AppTrainer.Tests
{
    /// <summary>Account jobs driven through the screens: sign in, first-login changes, menu, settings, log out.</summary>
    public class AccountJobsTests
    {
        /// <summary>
        /// Joins the open dialog's title and message with " - " so Assert.Contains can match text
        /// from either part. It returns null when no AlertArguments dialog is showing.
        /// </summary>
        static string Alert(Phone phone) => phone.Screen.Dialog is AlertArguments a ? a.Title + " - " + a.Message : null;

        [Fact]
        public void J1_SignInReachesTheDashboard()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            Assert.True(phone.Screen.Shows("label: Dashboard"), phone.Screen.ToString());
            // Menu rows read as label and value separated by " | ". Three is the count of the
            // seeded messages that the messages test lists by subject.
            Assert.True(phone.Screen.Shows("Messages | 3"));
        }

        [Fact]
        public void J1_LoginValidationAndErrorCodes()
        {
            using var phone = new Phone();
            // Start only opens the app on the login page, unlike SignIn, so the fields can be
            // filled by hand.
            phone.Start();
            // The server entry is found by its prefilled text and cleared. All three fields are
            // then empty, so one alert must list the heading and every required-field error
            // together.
            phone.Screen.Type("entry: https://", "");
            phone.Screen.Tap("button: Login");
            string alert = Alert(phone);
            Assert.Contains(AppResources.LoginIsNotPossible, alert);
            Assert.Contains(AppResources.ErrorUsernameRequired, alert);
            Assert.Contains(AppResources.ErrorPasswordRequired, alert);
            Assert.Contains(AppResources.ErrorServerRequired, alert);
            phone.Screen.Answer(AppResources.Ok);

            // Empty entries are addressed by their placeholder in parentheses. Once filled, an
            // entry is addressed by its current text instead.
            phone.Screen.Type("entry: (Username)", "trainer");
            phone.Screen.Type("entry: (Password)", "trainer");
            // An http address passes the required check but fails the must-start-with check. The
            // username error must not reappear once a username is given.
            phone.Screen.Type("entry: (Server address)", "http://localhost");
            phone.Screen.Tap("button: Login");
            Assert.Contains(AppResources.ErrorServerMustStartWith, Alert(phone));
            Assert.DoesNotContain(AppResources.ErrorUsernameRequired, Alert(phone));
            phone.Screen.Answer(AppResources.Ok);

            // The password entry is now found by its mask: seven asterisks for the seven letters
            // of "trainer".
            phone.Screen.Type("entry: *******", "wrong");
            // The server entry is found by the value typed above and set to the test server's
            // address. The request now reaches the server, and the wrong password yields the E1000
            // code.
            phone.Screen.Type("entry: http://localhost", phone.Url);
            phone.Screen.Tap("button: Login");
            Assert.Contains("(E1000)", Alert(phone));
            phone.Screen.Answer(AppResources.Ok);

            phone.Screen.Type("entry: " + phone.Url, "https://localhost:1");
            phone.Screen.Tap("button: Login");
            Assert.Contains("(E1011)", Alert(phone));
        }

        [Fact]
        public void J1_RememberMeSignsInAgainAndUntickingForgets()
        {
            using var phone = new Phone();
            phone.Store.RefreshTokenLifetimeSeconds = 121; // the client drops tokens 120 s early: sign-in lasts 1 s
            phone.Store.TokenLifetimeSeconds = 121;
            // With rememberMe the password is kept in SecureStorage under appTrainerPassword, as
            // the next line checks.
            phone.SignIn("trainer", rememberMe: true);
            Assert.Equal("trainer", SecureStorage.GetAsync("appTrainerPassword").Result);
            // Sleeping 1.5 s outlasts the 1 s sign-in, so the next line finds no authenticated
            // user.
            Thread.Sleep(1500);
            Assert.Null(DataController.DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().Result); // not the user held from before
            // Restarting must sign in again from the stored credentials without any typing.
            phone.Start();
            Assert.True(phone.Screen.Shows("label: Dashboard"), phone.Screen.ToString());

            // Changing the password in the store makes the remembered one stale. After another
            // expiry, the automatic sign-in fails with E1000.
            phone.Store.FindUser("trainer").Password = "changed";
            Thread.Sleep(1500);
            phone.Start();
            Assert.Contains("(E1000)", Alert(phone));
            phone.Screen.Answer(AppResources.Ok);
            // Unticking Remember me after the failed sign-in must remove both the stored username
            // and the stored password.
            phone.Screen.Tap("Remember me");
            Assert.Null(SecureStorage.GetAsync("appTrainerPassword").Result);
            Assert.Null(SecureStorage.GetAsync("appTrainerUsername").Result);
        }

        [Fact]
        public void J31_LogOutClearsEverythingForTheNextUser()
        {
            using var phone = new Phone();
            phone.SignIn("trainer", rememberMe: true);
            phone.Screen.Tap("button: File: menu_white");
            phone.Screen.Tap("tap: Logout");
            // Logout asks for confirmation first, and only the OK answer signs out and clears the
            // stored password.
            phone.Screen.Answer(AppResources.Ok);
            Assert.True(phone.Screen.Shows("button: Login"), phone.Screen.ToString());
            Assert.Null(SecureStorage.GetAsync("appTrainerPassword").Result);

            // A second user signs in on the same Phone. Their menu must show their own name and
            // none of the previous user's name or appointment, so no data may carry over.
            phone.SignIn("aduser");
            phone.Screen.Tap("button: File: menu_white");
            Assert.True(phone.Screen.Shows("Dieter Adler"), phone.Screen.ToString());
            Assert.False(phone.Screen.Shows("Anna Berger") || phone.Screen.Shows("Practice visit"), phone.Screen.ToString());

            // The server is stopped by blocking on StopAsync run through Task.Run. The following
            // logout must still reach the login page.
            Task.Run(() => phone.Server.StopAsync()).GetAwaiter().GetResult(); // offline: the deregistration fails
            phone.Screen.Tap("tap: Logout");
            phone.Screen.Answer(AppResources.Ok);
            Assert.True(phone.Screen.Shows("button: Login"), phone.Screen.ToString());
        }

        [Fact]
        public void J3_J5_FirstLoginAsksForANewPasswordOrAContactMail()
        {
            using var phone = new Phone();
            phone.SignIn("newbie");
            // Both entries start with the same placeholder, and the second one continues with "
            // (". Their item numbers are taken before typing because typing changes the labels.
            int first = phone.Screen.Find("entry: (New password)").Number, second = phone.Screen.Find("entry: (New password (").Number;
            // "new pass" contains a blank, which the first check rejects.
            phone.Screen.Type(first, "new pass");
            phone.Screen.Type(second, "new pass");
            phone.Screen.Tap("button: " + AppResources.accept_changes);
            Assert.Contains(AppResources.ErrorPasswordContainsBlank, Alert(phone));
            phone.Screen.Answer(AppResources.Ok);
            // Only the first entry changes, so the two values differ and the mismatch error
            // follows.
            phone.Screen.Type(first, "secret1");
            phone.Screen.Tap("button: " + AppResources.accept_changes);
            Assert.Contains(AppResources.ErrorPasswordsDoNotMatch, Alert(phone));
            phone.Screen.Answer(AppResources.Ok);
            phone.Screen.Type(second, "secret1");
            phone.Screen.Tap("button: " + AppResources.accept_changes);
            // The success alert must be answered before the dashboard shows. The store then holds
            // the new password.
            phone.Screen.Answer(AppResources.Ok);
            Assert.True(phone.Screen.Shows("label: Dashboard"), phone.Screen.ToString());
            Assert.Equal("secret1", phone.Store.FindUser("newbie").Password);
        }

        [Fact]
        public void J5_NoContactMailAsksForOneAbortSignsOutAndAValidMailLeadsOn()
        {
            using var phone = new Phone();
            phone.SignIn("nomail");
            // This user has no contact mail, so the mail-change page with its hint comes first
            // instead of the dashboard.
            Assert.True(phone.Screen.Shows(AppResources.change_verification_mail_hint), phone.Screen.ToString());
            phone.Screen.Tap("button: " + AppResources.Abort);
            Assert.True(phone.Screen.Shows("button: Login"), phone.Screen.ToString());
            // Aborting signs out completely: the login page shows and no authenticated user is
            // held.
            Assert.Null(DataController.DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().Result);

            phone.Screen.Type("entry: (Password)", "nomail"); // user name and server stay filled in
            phone.Screen.Tap("button: Login");
            phone.Screen.Type("entry: (Email address)", "dora@example.org");
            phone.Screen.Tap("button: " + AppResources.accept_changes);
            // A valid mail is saved and confirmed by an alert. The dashboard appears only after
            // that alert is answered.
            Assert.Contains(AppResources.saved_changes, Alert(phone));
            phone.Screen.Answer(AppResources.Ok);
            Assert.True(phone.Screen.Shows("label: Dashboard"), phone.Screen.ToString());
        }

        [Fact]
        public void J9_SideMenuSwitchesTheView()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            // Each pair is a menu entry and a text that must appear after tapping it. The menu is
            // opened again before each entry.
            foreach (var (entry, shows) in new[] { ("Updates", "Updates"), ("More", AppResources.Logout), ("Dashboard", "Practice visit") })
            {
                phone.Screen.Tap("button: File: menu_white");
                phone.Screen.Tap(entry);
                Assert.True(phone.Screen.Shows(shows), entry + ":\n" + phone.Screen);
            }
        }

        [Fact]
        public void J30_SettingsShowVersionsTestPushAndPushSwitch()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            phone.Screen.Tap("button: File: menu_white");
            phone.Screen.Tap("More");
            // The settings page shows the version labels and, for this user, the change-password
            // row.
            Assert.True(phone.Screen.Shows("label: 1.0.0 (10000)") && phone.Screen.Shows("label: 2021/27") && phone.Screen.Shows("button: Change password"), phone.Screen.ToString());
            phone.Screen.Tap("button: Test push notification");
            // The store records exactly one test push per tap, and the page confirms it.
            Assert.Single(phone.Store.TestPushes);
            Assert.True(phone.Screen.Shows("The test notification was sent successfully."), phone.Screen.ToString());
            phone.Screen.Back();

            // The push switch deregisters the phone's token and registers it again.
            phone.Screen.Tap("switch: on");
            // The switch is addressed by its current state. Turning it off leaves no registration
            // in the store, and turning it on again restores exactly one.
            Assert.Empty(phone.Store.PushRegistrations);
            phone.Screen.Tap("switch: off");
            Assert.Single(phone.Store.PushRegistrations);
        }

        [Fact]
        public void J4_J6_PasswordAndMailRowsAreHiddenForActiveDirectoryUsers()
        {
            using var phone = new Phone();
            phone.SignIn("aduser");
            phone.Screen.Tap("button: File: menu_white");
            phone.Screen.Tap("More");
            Assert.True(phone.Screen.Shows("button: Logout"), phone.Screen.ToString());
            // For this user the Logout row shows, but neither the password row nor the mail row
            // does.
            Assert.False(phone.Screen.Shows("button: Change password") || phone.Screen.Shows("button: Change email address"), phone.Screen.ToString());
        }

        [Fact]
        public void J4_ChangePasswordFromSettings()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            phone.Screen.Tap("button: File: menu_white");
            phone.Screen.Tap("More");
            phone.Screen.Tap("button: Change password");
            // Each triple sets the current password in entry 5 and the same new password in
            // entries 7 and 9. A current password equal to the new one, a wrong current password,
            // and then the right one give the three expected messages in turn.
            foreach (var (current, message) in new[] { ("secret1", AppResources.ErrorPasswordsMustNotBeIdentical), ("wrong", AppResources.ErrorCurrentPasswordNotCorrect), ("trainer", AppResources.saved_changes) })
            {
                phone.Screen.Type(5, current);
                phone.Screen.Type(7, "secret1");
                phone.Screen.Type(9, "secret1");
                phone.Screen.Tap("button: " + AppResources.accept_changes);
                Assert.Contains(message, Alert(phone));
                phone.Screen.Answer(AppResources.Ok);
            }
            // After the save, the settings page with its version label shows again, and the store
            // holds the new password.
            Assert.True(phone.Screen.Shows("label: 2021/27"), phone.Screen.ToString());
            Assert.Equal("secret1", phone.Store.FindUser("trainer").Password);
        }

        [Fact]
        public void J6_ChangeMailFromSettings()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            phone.Screen.Tap("button: File: menu_white");
            phone.Screen.Tap("More");
            phone.Screen.Tap("button: Change email address");
            // A mail equal to the current one is rejected first, then a wrong password, and then
            // the valid pair is saved.
            foreach (var (mail, password, message) in new[] { ("anna.berger@example.org", "trainer", AppResources.ErrorVerificationMailEqual), ("anna@example.org", "wrong", AppResources.ErrorPasswordNotCorrect), ("anna@example.org", "trainer", AppResources.saved_changes) })
            {
                phone.Screen.Type(7, mail);
                phone.Screen.Type(9, password);
                phone.Screen.Tap("button: " + AppResources.accept_changes);
                Assert.Contains(message, Alert(phone));
                phone.Screen.Answer(AppResources.Ok);
            }
            Assert.True(phone.Screen.Shows("button: Change email address"), phone.Screen.ToString());
            // The store's contact with this id is the signed-in trainer's, whose mail must now be
            // the new one.
            Assert.Equal("anna@example.org", phone.Store.Contact("c0000000-0000-0000-0000-000000000001").EMail);
        }

        [Fact]
        public void J2_ResetPasswordFromTheLoginPage()
        {
            using var phone = new Phone();
            phone.Start();
            phone.Screen.Tap("Forgot your password?");
            // Entry 9, the server address, is set once and kept for every attempt in the loop.
            phone.Screen.Type(9, phone.Url);
            // A mail without a domain fails locally, and an unknown user gets E1000 from the
            // server. Only the valid user and mail pair gets the receive-mail message.
            foreach (var (user, mail, message) in new[] { ("trainer", "anna.berger@", AppResources.ErrorInvalidMail), ("nobody", "a@b.org", "(E1000)"), ("trainer", "anna.berger@example.org", AppResources.receive_mail) })
            {
                phone.Screen.Type(5, user);
                phone.Screen.Type(7, mail);
                phone.Screen.Tap("button: Reset password");
                Assert.Contains(message, Alert(phone));
                phone.Screen.Answer(AppResources.Ok);
            }
            Assert.True(phone.Screen.Shows("button: Login"), phone.Screen.ToString());
            // The store lists only one reset, so neither failed attempt was recorded as a reset.
            Assert.Equal(new[] { "trainer" }, phone.Store.PasswordResets);
        }

        [Fact]
        public void J7_J8_AboutShowsTheVersionOpensLinksAndTheIntro()
        {
            using var phone = new Phone();
            phone.SignIn("trainer");
            phone.Screen.Tap("button: File: menu_white");
            phone.Screen.Tap("Info");
            // The WebView is not a screen item, so it is found by walking the page's descendants.
            // Its HTML source must carry the version.
            var web = ((Xamarin.Forms.IElementController)phone.Screen.Page).Descendants().OfType<Xamarin.Forms.WebView>().Single();
            Assert.Contains("Version 1.0.0 (10000)", ((Xamarin.Forms.HtmlWebViewSource)web.Source).Html);
            // A simulated link navigation must be cancelled in the view and the address handed to
            // Launcher, which records it in Opened.
            var link = new Xamarin.Forms.WebNavigatingEventArgs(Xamarin.Forms.WebNavigationEvent.NewPage, null, "https://example.org/");
            web.SendNavigating(link);
            Assert.True(link.Cancel);
            Assert.Contains(new System.Uri("https://example.org/"), Launcher.Opened);
            phone.Screen.Tap("button: Show introduction");
            Assert.True(phone.Screen.Shows("title: Introduction"), phone.Screen.ToString());
        }

        [Fact]
        public void J28_J29_ProfileShowsTheContactAndThePictureIsTakenSavedAndDeleted()
        {
            using var phone = new Phone();
            var screen = phone.SignIn("trainer");
            screen.Tap("button: File: menu_white");
            screen.Tap("Anna Berger");
            Assert.True(screen.Shows("Street | Ringstrasse 1") && screen.Shows("Place | Vienna"), screen.ToString());

            // A 40 x 30 PNG is written into the phone's data folder as the picture the camera will
            // deliver.
            string photo = System.IO.Path.Combine(phone.Data, "photo.png");
            using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
            using (var file = System.IO.File.Create(photo))
                bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
            screen.Tap("Change profile picture");
            Plugin.Permissions.CrossPermissions.Granted.Remove(Plugin.Permissions.Abstractions.Permission.Storage); // on Android the storage permission decides
            // The last screen item opens the picture actions. Without the storage permission,
            // choosing TakeImage gives the no-camera alert.
            screen.Tap(screen.Items.Last().Number);
            screen.Answer(AppResources.TakeImage);
            Assert.Contains(AppResources.NoCameraContent, Alert(phone));
            screen.Back();
            Plugin.Permissions.CrossPermissions.Granted.Add(Plugin.Permissions.Abstractions.Permission.Storage);

            // HostApp.Photo hands the prepared file to the camera, so TakeImage returns it.
            AppTrainer.Host.HostApp.Photo(photo);
            screen.Tap(screen.Items.Last().Number);
            screen.Answer(AppResources.TakeImage);
            screen.Tap("button: Save");
            Assert.Contains(AppResources.ImageSavedContent, Alert(phone));
            // Images is keyed by contact id. 1000 x 750 is exactly 25 times 40 x 30, so the 4:3
            // aspect is kept.
            var saved = SkiaSharp.SKBitmap.Decode(phone.Store.Images["c0000000-0000-0000-0000-000000000001"]);
            Assert.Equal((1000, 750), (saved.Width, saved.Height)); // 40 x 30 scaled, no centring offsets
            screen.Answer(AppResources.Ok);
            Assert.True(screen.Shows("Street | Ringstrasse 1"), screen.ToString()); // back on My profile

            screen.Tap("Change profile picture");
            screen.Tap(screen.Items.Last().Number);
            // Deleting the picture removes the contact's entry from Images and is confirmed by an
            // alert.
            screen.Answer(AppResources.DeleteImage);
            Assert.Contains(AppResources.ImageDeletedContent, Alert(phone));
            Assert.False(phone.Store.Images.ContainsKey("c0000000-0000-0000-0000-000000000001"));
        }
    }
}
