/*
 * Builds and runs the login screen: a centred grid of logo, header, status text, username,
 * password and optional server fields, a remember-me checkbox, login button, forgot-password label
 * and info icon, all wrapped in a scroll view. Each time the page appears, AppInit either sends a
 * first-time user to InfoPage, or locks the inputs, checks for a stored authenticated user and an
 * internet connection, and then routes to the password-change, mail-change or main page, or
 * refills the fields and, with remember-me, logs in on its own. LoginAsync validates the fields,
 * saves username and server, asks the auth manager to check them, stores credentials in
 * SecureStorage and routes the same way. Failures end in HandleException, which maps exception
 * types to alerts carrying numeric codes. The field references set by the Get… builders are shared
 * state for AppInit and LoginAsync, so the constructor's CreateRealContent must run before
 * OnAppearing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppTrainer.Core.DataControllerCore;
using AppTrainer.DataController;
using AppTrainer.Elements.Buttons;
using AppTrainer.Elements.Inputs;
using AppTrainer.Exceptions;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using Microsoft.AppCenter.Crashes;
using TwinTechsForms.NControl;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;

namespace AppTrainer.Pages
{
    /// <summary>
    /// Page shown before authentication; its controls are created once in the constructor and
    /// reused on every appearance.
    /// </summary>
    public class LoginPage : ContentPage
    {
        public View RealContent { get; set; }

        eSInputField userNameInputField;
        eSInputField passwordInputField;
        /// <summary>
        /// Only created when App.AppConfiguration.AppEnvironment.Server is empty, so it stays null
        /// when a fixed server is configured; every access to it is guarded by that same condition
        /// or by a null check.
        /// </summary>
        eSInputField serverAddressInputField;
        eSCheckbox rememberMeCheckbox;

        /// <summary>
        /// Disabled while a login or start-up check runs and enabled again on every failure path.
        /// </summary>
        eSDefaultButton loginButton;

        /// <summary>
        /// Shows the localized "login in progress" notice while controls are locked and is cleared
        /// when they are unlocked.
        /// </summary>
        private Label _statusMessage;
        /// <summary>
        /// The forgot-password label and the info icon are kept as fields only so they can be
        /// disabled during a login, which blocks their tap navigation.
        /// </summary>
        private Label _tapPasswordView;
        private Image _tapImageView;

        /// <summary>
        /// Kept so LoginPage_SizeChanged can change its padding after construction.
        /// </summary>
        private ScrollView scrollView;
        /// <summary>
        /// Counts login timeouts for HandleException: at 0 the next timeout offers a retry and sets
        /// it to 1; at 1 the next timeout shows error 1012 and resets it to 0.
        /// </summary>
        private int _loginTryCounter;

        /// <summary>
        /// The constructor for this page
        /// </summary>
        public LoginPage()
        {
            // StyleId and AutomationId give UI tests and styling a stable name for the page.
            StyleId = "login_page";
            AutomationId = "login_page";

            // The background follows the system theme, reading the light and dark colours as hex
            // strings from the app configuration.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Remove the navbar
            NavigationPage.SetHasNavigationBar(this, false);
            // Remove back button title
            NavigationPage.SetBackButtonTitle(this, "");

            // Builds every control now, so the fields used by AppInit and LoginAsync are set
            // before the page first appears.
            Content = CreateRealContent();

            // Padding depends on orientation, so it is recomputed on each size change instead of
            // once at construction.
            SizeChanged += LoginPage_SizeChanged;
        }

        /// <summary>
        /// On iOS only, a landscape frameless phone gets a 30-unit left inset in the scroll view,
        /// and portrait resets the inset to zero; landscape on a tablet or on a device with a frame
        /// leaves the current padding as it is.
        /// </summary>
        private void LoginPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        scrollView.Padding = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    scrollView.Padding = new Thickness(0, 0, 0, 0);
                }
            }
        }

        #region authentication
        /// <summary>
        /// Is called when view is appearing to determine user authentication status.
        /// </summary>
        protected override void OnAppearing()
        {
            // The base call keeps the Xamarin.Forms page lifecycle intact before the app's own
            // start-up checks run.
            base.OnAppearing();

            // Not awaited because AppInit is async void, so OnAppearing returns at once while the
            // checks go on in the background.
            AppInit();

            // The status bar colour is set on each appearance to match the current theme, because
            // other pages may have changed it.
            if (Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary);
            }
            else
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary);
            }
        }

        /// <summary>
        /// Method for waiting for app config and then check user auth data.
        /// </summary>
        private async void AppInit()
        {
            // Any exception that escapes the steps below lands in the final catch, which only
            // unlocks the controls and shows no message.
            try
            {
                // ConfigureAwait(false) lets the rest of the method run off the UI thread, which
                // is why every control change below goes through Device.BeginInvokeOnMainThread.
                var firstExecution =
                    await DataManagerComp.Instance.IsFirstExecution().ConfigureAwait(false);

                if (firstExecution)
                {
                    // On first execution only InfoPage is pushed; the controls are neither locked
                    // nor unlocked on this path.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new InfoPage());
                    });
                }
                else
                {
                    // Locks every input and shows the in-progress notice so the user cannot start
                    // a manual login while the stored session is checked.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Show notice
                        _statusMessage.Text = string.Format(AppResources.NoticeLoginInProgress);

                        // Disable all required elements
                        loginButton.IsEnabled = false;
                        rememberMeCheckbox.IsEnabled = false;
                        userNameInputField.IsEnabled = false;
                        passwordInputField.IsEnabled = false;
                        _tapPasswordView.IsEnabled = false;
                        _tapImageView.IsEnabled = false;

                        // The server field exists only when no server is configured, so the same
                        // test that decided to create it guards its use here.
                        if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                        {
                            serverAddressInputField.IsEnabled = false;
                        }
                    });

                    // Also refills the username and server fields itself if the stored session is
                    // rejected as unauthorized.
                    var isAuthenticated =
                        await IsUserAuthenticatedAsync().ConfigureAwait(false);

                    // An empty or null string means the connection check passed; any other value
                    // is the text shown to the user in the error branch.
                    var connectionResult =
                        await DataManagerComp.Instance.EsAuthManager
                            .CheckActiveInternetConnectionAsync().ConfigureAwait(false);

                    // Internet is reachable, so the result of the authentication check decides
                    // between routing on and preparing a manual login.
                    if (string.IsNullOrEmpty(connectionResult))
                    {
                        // A stored session exists, so the user is routed on without typing
                        // credentials.
                        if (isAuthenticated)
                        {
                            // User is logged in
                            var authUser =
                                await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync()
                                    .ConfigureAwait(false);

                            // Loading the options and routing run on the UI thread; their errors
                            // go to HandleException so the page shows an alert instead of
                            // crashing.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    // These three options are loaded with the same true argument
                                    // before any page switch, so the next page finds them ready.
                                    await DataUiManager.Instance.LoadChangeEventsOptionAsync(true);
                                    await DataUiManager.Instance.LoadShowEventCodeOptionAsync(true);
                                    await DataUiManager.Instance.LoadInstructorCategoryOptionAsync(true);

                                    // Order matters: a pending password change wins over a missing
                                    // contact address, and Active Directory users skip both and
                                    // always go to the main page.
                                    if (authUser.PasswordChangeNeeded && !authUser.ActiveDirectory)
                                    {
                                        (Application.Current as App)?.SwitchToChangePasswordPage();
                                    }
                                    else if (!authUser.ContactAdressExistent && !authUser.ActiveDirectory)
                                    {
                                        (Application.Current as App)?.SwitchToChangeMailPage();
                                    }
                                    else
                                    {
                                        (Application.Current as App)?.SwitchToMainPage();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // HandleException is async void, so this call returns before
                                    // any alert is closed.
                                    HandleException(ex);
                                }
                            });

                            // The task returned by RegisterRemote is not awaited inside the
                            // lambda, so this await ends once registration reaches its first
                            // asynchronous step; registration errors are caught and tracked inside
                            // RegisterRemote itself.
                            await Task.Run(() =>
                            {
                                // Recheck push registration when wake up
                                RegisterRemote().ConfigureAwait(false);
                            }).ConfigureAwait(false);
                        }
                        else
                        {
                            // Check if RememberMe is checked and credentials are saved in SecureStorage of the device
                            if (Settings.RememberMe)
                            {
                                // SecureStorage can throw on the device, for example when its keys
                                // can no longer be read, and the catch below handles that.
                                try
                                {
                                    // All three values are needed for an automatic login;
                                    // LoginAsync writes password and URL only while RememberMe is
                                    // set.
                                    var secureStorageUsername = await SecureStorage.GetAsync("appTrainerUsername");

                                    var secureStoragePassword = await SecureStorage.GetAsync("appTrainerPassword");

                                    var secureStorageUrl = await SecureStorage.GetAsync("appTrainerUrl");

                                    // Only when username, password and URL are all present is the
                                    // automatic login attempted; otherwise the method falls
                                    // through to the manual-login preparation.
                                    if (!string.IsNullOrEmpty(secureStorageUsername) &&
                                        !string.IsNullOrEmpty(secureStoragePassword) &&
                                        !string.IsNullOrEmpty(secureStorageUrl))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            userNameInputField.InputText = secureStorageUsername;
                                            // The server field is null when a fixed server is
                                            // configured, and LoginAsync then uses the configured
                                            // server instead of the stored URL.
                                            if (serverAddressInputField != null)
                                            {
                                                serverAddressInputField.InputText = secureStorageUrl;
                                            }
                                            passwordInputField.InputText = secureStoragePassword;

                                            // LoginAsync locks the controls itself and unlocks
                                            // them on failure, so this path never reaches the
                                            // unlock step below.
                                            LoginAsync();
                                        });

                                        // Returns early so the fields just filled are not
                                        // overwritten and the controls are not unlocked during the
                                        // automatic login.
                                        return;
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any read failure wipes every SecureStorage entry, and the
                                    // user is then handled as a normal manual login.
                                    SecureStorage.RemoveAll();
                                }
                            }

                            // The username saved by the auth manager is preferred; the
                            // SecureStorage copy is only a fallback when that one is empty or the
                            // field is missing.
                            var username = await DataManagerComp.Instance.EsAuthManager.GetAuthUsernameAsync()
                                .ConfigureAwait(false);

                            if (userNameInputField != null && !string.IsNullOrEmpty(username))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    userNameInputField.InputText = username;
                                });
                            }
                            else
                            {
                                // LoginAsync writes this key on each successful login whatever
                                // RememberMe says, so it can exist without a stored password.
                                var secureStorageUsername = await SecureStorage.GetAsync("appTrainerUsername");

                                if (!string.IsNullOrEmpty(secureStorageUsername))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        userNameInputField.InputText = secureStorageUsername;
                                    });
                                }
                            }

                            // Server prefill only happens when the server field is shown, that is,
                            // when no server is configured.
                            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                            {
                                var server =
                                    await DataManagerComp.Instance.EsAuthManager.GetAuthServerAsync()
                                        .ConfigureAwait(false);

                                if (serverAddressInputField != null && !string.IsNullOrEmpty(server))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        serverAddressInputField.InputText = server;
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        serverAddressInputField.InputText = "https://";
                                    });
                                }
                            }

                            // Ends manual-login preparation: clears the notice and unlocks all
                            // controls, with the server field included only when it exists.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Empty notice
                                _statusMessage.Text = string.Empty;

                                // Enable all required elements
                                loginButton.IsEnabled = true;
                                rememberMeCheckbox.IsEnabled = true;
                                userNameInputField.IsEnabled = true;
                                passwordInputField.IsEnabled = true;
                                _tapPasswordView.IsEnabled = true;
                                _tapImageView.IsEnabled = true;

                                if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                                {
                                    serverAddressInputField.IsEnabled = true;
                                }
                            });
                        }
                    }
                    else
                    {
                        // The connection check failed, so its message is shown and the controls
                        // are unlocked for a later manual attempt.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShowError(connectionResult);

                            // Empty notice
                            _statusMessage.Text = string.Empty;

                            // Enable all required elements
                            loginButton.IsEnabled = true;
                            rememberMeCheckbox.IsEnabled = true;
                            userNameInputField.IsEnabled = true;
                            passwordInputField.IsEnabled = true;
                            _tapPasswordView.IsEnabled = true;
                            _tapImageView.IsEnabled = true;

                            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                            {
                                serverAddressInputField.IsEnabled = true;
                            }
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Unexpected errors during start-up show no message; unlocking the controls is
                // enough for the user to log in by hand.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Empty notice
                    _statusMessage.Text = string.Empty;

                    // Enable all required elements
                    loginButton.IsEnabled = true;
                    rememberMeCheckbox.IsEnabled = true;
                    userNameInputField.IsEnabled = true;
                    passwordInputField.IsEnabled = true;
                    _tapPasswordView.IsEnabled = true;
                    _tapImageView.IsEnabled = true;

                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        serverAddressInputField.IsEnabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Is called to check if user is already authenticated.
        /// </summary>
        /// <returns>have user credentials?</returns>
        public async Task<bool> IsUserAuthenticatedAsync()
        {
            // Returns true when the auth manager yields a non-null user. On errors it returns
            // false, after refilling fields for unauthorized errors and after HandleException for
            // most others.
            try
            {
                // GetAuthUserAsync reports problems by throwing, so a rejected or missing session
                // reaches the catch instead of returning null.
                return await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false) != null;
            }
            catch (Exception ex)
            {
                // An unauthorized session still left username and server on record, so they are
                // copied into the fields to speed up logging in again.
                if (ex is esUnauthorizedAccessException)
                {
                    var username = await DataManagerComp.Instance.EsAuthManager.GetAuthUsernameAsync()
                        .ConfigureAwait(false);

                    // The field is checked for null because this method is public and could be
                    // called before the page's content exists.
                    if (!string.IsNullOrEmpty(username) && userNameInputField != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            userNameInputField.InputText = username;
                        });
                    }

                    // The stored server is only shown when the server field exists, that is, when
                    // no server is configured.
                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        var server = await DataManagerComp.Instance.EsAuthManager.GetAuthServerAsync()
                            .ConfigureAwait(false);

                        if (!string.IsNullOrEmpty(server) && serverAddressInputField != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                serverAddressInputField.InputText = server;
                            });
                        }
                    }
                }

                // A configuration error with no server URL set is expected before the first login,
                // so it returns false without an alert.
                if (ex is esConfigException)
                {
                    var serverConfigUrl =
                        await DataManagerComp.Instance.GetServerUrlAsync().ConfigureAwait(false);

                    // Example: before any server was saved, GetServerUrlAsync gives an empty
                    // string and the method returns false silently; with a URL set, the error goes
                    // on to HandleException.
                    if (string.IsNullOrEmpty(serverConfigUrl))
                    {
                        return false;
                    }
                }

                // Unauthorized errors also pass through here, but HandleException ignores that
                // type, so only the refilled fields are visible.
                HandleException(ex);

                return false;
            }
        }

        /// <summary>
        /// Sends the stored push token to the server at most until one send succeeds, and only when
        /// the PushBehavior setting is on; every error goes to Crashes.TrackError.
        /// </summary>
        private static async Task RegisterRemote()
        {
            try
            {
                // A missing or unreadable cache entry becomes an empty string through Catch, which
                // skips registration.
                var pushToken = await Akavache.JsonSerializationMixin.GetObject<string>(Akavache.BlobCache.UserAccount, "trainer_push_token").Catch(Observable.Return(string.Empty));

                // Without a token from the push service there is nothing to register.
                if (!string.IsNullOrEmpty(pushToken))
                {
                    // Wait() blocks this thread until the cached flag is read; a missing flag
                    // counts as false, so registration is tried.
                    var tokenSent = Akavache.JsonSerializationMixin.GetObject<bool>(Akavache.BlobCache.UserAccount, "token_sent").Catch(Observable.Return(false)).Wait();

                    // The server's push behaviour picks the registration call: 0 uses
                    // SendPushRegistrations, 1 uses SendPushRegistration, and any other value
                    // registers nothing.
                    var pushBehavior = await DataUiManager.Instance.GetPushBehavior();

                    // All three must hold: token not yet sent, server behaviour 0 and push enabled
                    // in the local settings.
                    if (!tokenSent && pushBehavior == 0 && Settings.PushBehavior)
                    {
                        // register mobile subscriber
                        var success = await DataUiManager.Instance.SendPushRegistrations(pushToken).ConfigureAwait(false);

                        // The flag is only set after a confirmed success, so a failed send is
                        // tried again on the next login or start-up.
                        if (success)
                        {
                            // Once token_sent is true, both branches are skipped on every later
                            // call.
                            await Akavache.JsonSerializationMixin.InsertObject(Akavache.BlobCache.UserAccount, "token_sent", true);
                        }
                    }
                    else if (!tokenSent && pushBehavior == 1 && Settings.PushBehavior)
                    {
                        // register existing subscriber
                        var success = await DataUiManager.Instance.SendPushRegistration(pushToken).ConfigureAwait(false);

                        if (success)
                        {
                            await Akavache.JsonSerializationMixin.InsertObject(Akavache.BlobCache.UserAccount, "token_sent", true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registration failures never reach the user; they are only reported to App
                // Center.
                Crashes.TrackError(ex);
            }
        }
        #endregion

        #region login
        /// <summary>
        /// Is called to authenticate user at remote server.
        /// </summary>
        private async void LoginAsync()
        {
            // Any error not caught inside is handled by the outer bare catch, which unlocks the
            // controls without a message.
            try
            {
                // Clears a notice left over from an earlier attempt before validating.
                _statusMessage.Text = string.Empty;

                var strUsername = userNameInputField?.InputText?.Trim();   // important: trim user input
                var strPassword = passwordInputField?.InputText;
                var strServer = serverAddressInputField?.InputText;

                /* Validate user input */
                var strValidationError = "";

                // Messages pile up so one alert lists every problem; example: empty username and
                // password with no server field gives two lines, and with an empty server field
                // three.
                if (string.IsNullOrEmpty(strUsername)) strValidationError += AppResources.ErrorUsernameRequired + "\n";
                if (string.IsNullOrEmpty(strPassword)) strValidationError += AppResources.ErrorPasswordRequired + "\n";

                // Server rules apply only when the user types the server; a configured server is
                // trusted as given.
                if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                {
                    if (string.IsNullOrEmpty(strServer))
                    {
                        strValidationError += AppResources.ErrorServerRequired + "\n";
                    }
                    else if (strServer != null && !strServer.StartsWith("https://"))
                    {
                        strValidationError += AppResources.ErrorServerMustStartWith + "\n";
                    }
                    else if (!Uri.IsWellFormedUriString(strServer, UriKind.RelativeOrAbsolute))
                    {
                        strValidationError += AppResources.ErrorInvalidServer + "\n";
                    }
                }

                // Validation errors are shown together with the ask-your-provider hint, and no
                // request is sent.
                if (!string.IsNullOrEmpty(strValidationError))
                {
                    await DisplayAlert(AppResources.LoginIsNotPossible,
                        strValidationError + '\n' + AppResources.ErrorAskYourProvider, AppResources.Ok);
                }
                else
                {
                    // Login now ...
                    var strResult = string.Empty;

                    // Locks the controls before the network calls so a second tap cannot start a
                    // parallel login.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _statusMessage.Text = AppResources.NoticeLoginInProgress;

                        // Disable all required elements
                        loginButton.IsEnabled = false;
                        rememberMeCheckbox.IsEnabled = false;
                        userNameInputField.IsEnabled = false;
                        passwordInputField.IsEnabled = false;
                        _tapPasswordView.IsEnabled = false;
                        _tapImageView.IsEnabled = false;

                        if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                        {
                            serverAddressInputField.IsEnabled = false;
                        }
                    });

                    // The username is already trimmed; the password is trimmed here too, and that
                    // trimmed value is what is sent and later stored.
                    var authSettings = new AuthSettings
                    {
                        Username = strUsername?.Trim(),
                        Password = strPassword?.Trim()
                    };

                    // A configured server overrides anything typed, because the field does not
                    // exist in that case.
                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        authSettings.ServerUrl = strServer?.Trim();
                    }
                    else
                    {
                        authSettings.ServerUrl = App.AppConfiguration.AppEnvironment.Server.Trim();
                    }

                    try
                    {

                        // GetAuthUsernameAsync and GetAuthServerAsync in AppInit and
                        // IsUserAuthenticatedAsync read these saved values back to prefill the
                        // fields.
                        await DataManagerComp.Instance.EsAuthManager.SaveAuthUsernameAsync(strUsername); // save in case we need it on failed login

                        if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                        {
                            await DataManagerComp.Instance.EsAuthManager.SaveAuthServerAsync(strServer);
                        }
                        else
                        {
                            await DataManagerComp.Instance.EsAuthManager.SaveAuthServerAsync(App.AppConfiguration.AppEnvironment.Server); // save in case we need it on failed login
                        }

                        // An empty result means the credentials were accepted; any other string is
                        // the message shown to the user.
                        strResult = await DataManagerComp.Instance.EsAuthManager.CheckAuthSettingsAsync(authSettings);

                        if (string.IsNullOrEmpty(strResult))
                        {
                            try
                            {
                                // The username is stored on every success, so AppInit can prefill
                                // it even without RememberMe.
                                await SecureStorage.SetAsync("appTrainerUsername", authSettings.Username);

                                // Password and URL are stored only with RememberMe, and AppInit
                                // needs all three values for its automatic login.
                                if (Settings.RememberMe)
                                {
                                    await SecureStorage.SetAsync("appTrainerPassword", authSettings.Password);

                                    await SecureStorage.SetAsync("appTrainerUrl", authSettings.ServerUrl);
                                }
                            }
                            catch (Exception)
                            {
                                // A storage failure wipes all entries; the login itself still goes
                                // on.
                                SecureStorage.RemoveAll();
                            }

                            try
                            {
                                // ConfigureAwait(false) may move the rest off the UI thread, so
                                // the routing below is marshalled back with
                                // BeginInvokeOnMainThread.
                                var authUser = await DataManagerComp.Instance.EsAuthManager.GetAuthUserAsync()
                                    .ConfigureAwait(false);

                                var wsService = DataManagerComp.Instance.EsWsManager;

                                // The same three options are loaded as in AppInit, so both paths
                                // leave identical state before the page switch.
                                await DataUiManager.Instance.LoadChangeEventsOptionAsync(true);
                                await DataUiManager.Instance.LoadShowEventCodeOptionAsync(true);
                                await DataUiManager.Instance.LoadInstructorCategoryOptionAsync(true);

                                // Uses the same routing rules as AppInit: password change first,
                                // then missing contact address, with Active Directory users always
                                // going to the main page.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        if (authUser.PasswordChangeNeeded && !authUser.ActiveDirectory)
                                        {
                                            (Application.Current as App)?.SwitchToChangePasswordPage();
                                        }
                                        else if (!authUser.ContactAdressExistent && !authUser.ActiveDirectory)
                                        {
                                            (Application.Current as App)?.SwitchToChangeMailPage();
                                        }
                                        else
                                        {
                                            (Application.Current as App)?.SwitchToMainPage();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        HandleException(ex);
                                    }
                                });

                                // Push registration runs after routing; its task is not awaited
                                // inside the lambda, and its own catch tracks any error.
                                await Task.Run(() =>
                                {
                                    // Recheck push registration when wake up
                                    RegisterRemote().ConfigureAwait(false);
                                }).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                // The credentials were accepted, but loading the user or options
                                // failed, so the error is shown and the controls are unlocked for
                                // another attempt.
                                HandleException(ex);

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Empty notice
                                    _statusMessage.Text = string.Empty;

                                    // Enable all required elements
                                    loginButton.IsEnabled = true;
                                    rememberMeCheckbox.IsEnabled = true;
                                    userNameInputField.IsEnabled = true;
                                    passwordInputField.IsEnabled = true;
                                    _tapPasswordView.IsEnabled = true;
                                    _tapImageView.IsEnabled = true;

                                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                                    {
                                        serverAddressInputField.IsEnabled = true;
                                    }
                                });
                            }


                        }
                        else
                        {
                            // The server refused the login with a message; it is shown as given
                            // and the form is unlocked.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ShowError(strResult);

                                // Empty notice
                                _statusMessage.Text = string.Empty;

                                // Enable all required elements
                                loginButton.IsEnabled = true;
                                rememberMeCheckbox.IsEnabled = true;
                                userNameInputField.IsEnabled = true;
                                passwordInputField.IsEnabled = true;
                                _tapPasswordView.IsEnabled = true;
                                _tapImageView.IsEnabled = true;

                                if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                                {
                                    serverAddressInputField.IsEnabled = true;
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Storage or auth-manager exceptions, including timeouts, are mapped to
                        // alerts here; a timeout may start LoginAsync again from inside
                        // HandleException.
                        HandleException(ex);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Empty notice
                            _statusMessage.Text = string.Empty;

                            // Enable all required elements
                            loginButton.IsEnabled = true;
                            rememberMeCheckbox.IsEnabled = true;
                            userNameInputField.IsEnabled = true;
                            passwordInputField.IsEnabled = true;
                            _tapPasswordView.IsEnabled = true;
                            _tapImageView.IsEnabled = true;

                            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                            {
                                serverAddressInputField.IsEnabled = true;
                            }
                        });
                    }
                }
            }
            catch
            {
                // Catches anything from validation or the alert itself and only restores the
                // controls.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Empty notice
                    _statusMessage.Text = string.Empty;

                    // Enable all required elements
                    loginButton.IsEnabled = true;
                    rememberMeCheckbox.IsEnabled = true;
                    userNameInputField.IsEnabled = true;
                    passwordInputField.IsEnabled = true;
                    _tapPasswordView.IsEnabled = true;
                    _tapImageView.IsEnabled = true;

                    if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                    {
                        serverAddressInputField.IsEnabled = true;
                    }
                });
            }
        }

        /// <summary>
        /// Async void so it can be started from BeginInvokeOnMainThread without awaiting; if the
        /// alert fails, only App Center gets the error.
        /// </summary>
        private async void ShowError(string error)
        {
            try
            {
                await DisplayAlert(AppResources.LoginIsNotPossible,
                    error,
                    AppResources.Ok);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Maps an exception type to a login alert with a numeric code: the first matching case
        /// wins, and unknown types get the default text with code 1011. Errors while showing an
        /// alert are sent to App Center.
        /// </summary>
        private async void HandleException(Exception ex)
        {
            try
            {
                // A null exception is ignored.
                if (ex == null)
                    return;

                switch (ex)
                {
                    // IgnoreException marks errors that need no alert.
                    case IgnoreException _:
                        break;

                    // For this type an alert appears only when the inner exception is an
                    // HttpRequestException; any other inner type, or none, shows nothing.
                    case esWsResponseException _:
                    {
                        if (ex.InnerException != null)
                        {
                            if (ex.InnerException is HttpRequestException exception)
                            {
                                // Matches the exact message text "500 (Internal Server Error)" to
                                // show code 1009; any other HTTP request message shows 1010.
                                if (exception.Message.Equals("500 (Internal Server Error)"))
                                {
                                    await DisplayAlert(AppResources.LoginIsNotPossible,
                                        string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorInvalidServer,
                                            AppResources.ErrorAskYourProvider, 1009),
                                        AppResources.Ok);
                                }
                                else
                                {
                                    await DisplayAlert(AppResources.LoginIsNotPossible,
                                        string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorInvalidServer,
                                            AppResources.ErrorAskYourProvider, 1010),
                                        AppResources.Ok);
                                }
                            }
                        }

                        break;
                    }

                    case esUnauthorizedAccessException _:
                        // no permission for service
                        // Maybe missing Active Directory permission
                        // DON'T OVERWRITE WITH AD ERROR MESSAGE
                        break;

                    // Wrong login data gets its own message and code 1000.
                    case esNotValidLoginDataException _:
                        await DisplayAlert(AppResources.LoginIsNotPossible,
                            string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorInvalidLoginData, AppResources.ErrorAskYourProvider,
                                1000),
                            AppResources.Ok);
                        break;

                    // Version and licence errors share a message but differ in code, 1001 against
                    // 1002.
                    case esInvalidVersionException _:
                        await DisplayAlert(AppResources.LoginIsNotPossible,
                            string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorMissingLicenseOrInvalidVersion,
                                AppResources.ask_your_provider_2, 1001),
                            AppResources.Ok);
                        break;

                    case esMissingLicenseException _:
                        await DisplayAlert(AppResources.LoginIsNotPossible,
                            string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorMissingLicenseOrInvalidVersion,
                                AppResources.ask_your_provider_2, 1002),
                            AppResources.Ok);
                        break;

                    // An unreachable server shows the invalid-server message with code 1011.
                    case esServerNotFoundException _:
                        await DisplayAlert(AppResources.LoginIsNotPossible,
                            string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorInvalidServer,
                                AppResources.ErrorAskYourProvider, 1011),
                            AppResources.Ok);
                        break;

                    // Call failures are told apart by their inner exception; without one, no alert
                    // is shown.
                    case esWsCallException _:
                    {
                        if (ex.InnerException != null)
                        {
                            // A TaskCanceledException here is treated as a timeout that may be
                            // retried.
                            if (ex.InnerException is TaskCanceledException)
                            {
                                // Trace: first timeout, counter 0 becomes 1 and the user is asked;
                                // the counter stays 1 even after "No", so the next timeout resets
                                // it to 0 and shows error 1012.
                                if (_loginTryCounter == 0)
                                {
                                    _loginTryCounter++;

                                    // DisplayActionSheet gives the text of the chosen button, here
                                    // compared with the localized Yes.
                                    if ((await DisplayActionSheet(AppResources.QuestionLoginTookTooLong, AppResources.No, AppResources.Yes)).Equals(AppResources.Yes))
                                    {
                                        // The retry reads the current field values and runs the
                                        // whole login again.
                                        LoginAsync();
                                    }
                                }
                                else
                                {
                                    _loginTryCounter = 0;

                                    await DisplayAlert(AppResources.LoginIsNotPossible,
                                        string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorInvalidServer,
                                            AppResources.ErrorAskYourProvider, 1012),
                                        AppResources.Ok);
                                }
                            }
                            else if (ex.InnerException is HttpRequestException)
                            {
                                // A network-level failure is shown as an invalid server with code
                                // 1011.
                                await DisplayAlert(AppResources.LoginIsNotPossible,
                                    string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorInvalidServer,
                                        AppResources.ErrorAskYourProvider, 1011),
                                    AppResources.Ok);
                            }
                            else
                            {
                                // Any other inner exception gets the generic unknown-error alert
                                // without a code.
                                await DisplayAlert(AppResources.Error, AppResources.ErrorUnknown, AppResources.Ok);
                            }
                        }

                        break;
                    }

                    // Unmatched exception types show the invalid-login-data message with code
                    // 1011.
                    default:
                        await DisplayAlert(AppResources.LoginIsNotPossible,
                            string.Format("{0}\n\n{1}\n\n(E{2})", AppResources.ErrorInvalidLoginData, AppResources.ErrorAskYourProvider,
                                1011),
                            AppResources.Ok);
                        break;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        #region user interface
        /// <summary>
        /// Is called when content should be created.
        /// </summary>
        /// <returns> a container with a grid</returns>
        View CreateRealContent()
        {
            // Ten auto-height rows hold the controls in a fixed order; row 5 stays empty, and so
            // takes no height, when a server is configured.
            var layout = new Grid
            {
                StyleId = "login_grid",
                AutomationId = "login_grid",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}, // logo
                    new RowDefinition {Height = GridLength.Auto}, // header
                    new RowDefinition {Height = GridLength.Auto}, // status label
                    new RowDefinition {Height = GridLength.Auto}, // username
                    new RowDefinition {Height = GridLength.Auto}, // password
                    new RowDefinition {Height = GridLength.Auto}, // server
                    new RowDefinition {Height = GridLength.Auto}, // rememberMe
                    new RowDefinition {Height = GridLength.Auto}, // login button
                    new RowDefinition {Height = GridLength.Auto}, // request
                    new RowDefinition {Height = GridLength.Auto}, // imagebutton
                }
            };

            // Each Get… builder also stores its control in a field, so these calls must run before
            // AppInit or LoginAsync touch those fields.
            layout.Children.Add(GetLogo(), 0, 0);
            layout.Children.Add(GetHeader(), 0, 1);
            layout.Children.Add(GetStatusLabel(), 0, 2);
            layout.Children.Add(GetUsernameField(), 0, 3);
            layout.Children.Add(GetPasswordField(), 0, 4);
            // The server field is added only when the configuration has no server.
            if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
            {
                layout.Children.Add(GetServerAdressField(), 0, 5);
            }
            layout.Children.Add(GetRememberMeButton(), 0, 6);
            layout.Children.Add(GetLoginButton(), 0, 7);
            layout.Children.Add(GetPasswordLabel(), 0, 8);

            var imageView = GetInfoIcon();
            layout.Children.Add(imageView, 0, 9);

            // Default outer padding is 20 at the sides and 10 at top and bottom; smaller screens
            // lose the top padding.
            var thickness = new Thickness(20, 10, 20, 10);
            // Example: an Android display 1920 pixels high is at or below 1950, so the top padding
            // becomes 0.
            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                thickness = new Thickness(20, 0, 20, 10);
            }

            // iOS uses a lower height limit, 1350, for the same top-padding rule.
            if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == "iOS")
            {
                thickness = new Thickness(20, 0, 20, 10);
            }

            // The outer grid fills the page and carries the padding and theme background, while
            // the inner grid stays centred.
            var rootLayout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "login_grid",
                AutomationId = "login_grid",
                Padding = thickness
            };

            rootLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            rootLayout.Children.Add(layout);

            // The scroll view lets small screens scroll the form, and is stored for the padding
            // change in LoginPage_SizeChanged.
            scrollView = new ScrollView { Content = rootLayout };

            return scrollView;
        }

        /// <summary>
        /// Is called when a status label is build.
        /// </summary>
        /// <returns> a container with a label</returns>
        View GetStatusLabel()
        {
            // The status label wraps at any character so long notices stay inside the centred
            // column.
            _statusMessage = new Label
            {
                StyleId = "login_label_status",
                AutomationId = "login_label_status",
                LineBreakMode = LineBreakMode.CharacterWrap,
                Margin = new Thickness(0, 2, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = true,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            // A negative bottom margin on small Android screens pulls the username field closer to
            // save height.
            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                _statusMessage.Margin = new Thickness(0, 2, 0, -10);
            }

            _statusMessage.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            return _statusMessage;
        }

        /// <summary>
        /// Is called when logo is constructed.
        /// </summary>
        /// <returns> a container with a logo</returns>
        View GetLogo()
        {
            // A default bottom margin of 10; logos whose light-theme name starts with the prefix
            // checked below get a left and top offset instead.
            var thickness = new Thickness(0, 0, 0, 10);
            if (App.AppConfiguration.AppStyle.Logos.LoginLight.Name.StartsWith("valdalor_logo"))
            {
                thickness = new Thickness(30, 15, 0, 10);

                // Small iOS screens, at or below 1350, get a larger top offset of 30.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == "iOS")
                {
                    thickness = new Thickness(30, 30, 0, 10);
                }

                // Small Android screens get a smaller top offset and no bottom margin.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
                {
                    thickness = new Thickness(30, 10, 0, 0);
                }
            }

            // The SVG is loaded from the App assembly's embedded resources at the width and height
            // given in the configuration.
            SvgImageView svgView2 = new SvgImageView
            {
                SvgAssembly = typeof(App).GetTypeInfo().Assembly,
                Margin = thickness,
                WidthRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Width,
                HeightRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Height,
                StyleId = "login_svg_logo",
                AutomationId = "login_svg_logo",
                HorizontalOptions = LayoutOptions.Center
            };

            // Builds embedded resource names from the configured light and dark logo names, so the
            // logo switches with the theme.
            svgView2.SetOnAppTheme<FileImageSource>(SvgImageView.SvgPathProperty,
                $"AppTrainer.ScalableVectorGraphics.{App.AppConfiguration.AppStyle.Logos.LoginLight.Name}",
                $"AppTrainer.ScalableVectorGraphics.{App.AppConfiguration.AppStyle.Logos.LoginDark.Name}");

            // Small Android screens show the logo at three quarters size; example: a configured
            // 200 by 80 logo becomes 150 by 60.
            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                svgView2.WidthRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Width * 0.75;
                svgView2.HeightRequest = App.AppConfiguration.AppStyle.Logos.LoginLight.Height * 0.75;
            }

            return svgView2;
        }

        /// <summary>
        /// Is called when header is built.
        /// </summary>
        /// <returns> a container with label</returns>
        View GetHeader()
        {
            var label = new Label
            {
                StyleId = "login_label_header",
                AutomationId = "login_label_header",
                Text = "Login",
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            // Small Android screens halve the header's bottom margin to 5.
            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                label.Margin = new Thickness(0, 0, 0, 5);
            }

            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            return label;
        }

        /// <summary>
        /// Is called when username field is generated
        /// </summary>
        /// <returns> a container with a input field</returns>
        eSInputField GetUsernameField()
        {
            // Stores the field for AppInit and LoginAsync; caption, placeholder and hint all use
            // the same localized text.
            userNameInputField = new eSInputField
            {
                StyleIdSuffix = "login_username",
                Caption = AppResources.UsernamePlaceholder,
                Placeholder = AppResources.UsernamePlaceholder,
                Hint = AppResources.UsernamePlaceholder,
                Keyboard = Keyboard.Default,
                GridMargin = new Thickness(0)
            };

            // On iOS a bottom margin of 10 separates the fields; the Android rule below is for a
            // different platform, so the two never override each other.
            if (Device.RuntimePlatform == "iOS")
            {
                userNameInputField.Margin = new Thickness(0, 0, 0, 10);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                userNameInputField.Margin = new Thickness(0, 0, 0, 0);
            }

            return userNameInputField;
        }

        /// <summary>
        /// Is called when password field is generated
        /// </summary>
        /// <returns> a container with a input field</returns>
        eSInputField GetPasswordField()
        {
            // IsPassword masks the input; otherwise the field is set up like the username field.
            passwordInputField = new eSInputField
            {
                StyleIdSuffix = "login_password",
                Caption = AppResources.PasswordPlaceholder,
                Placeholder = AppResources.PasswordPlaceholder,
                Hint = AppResources.PasswordPlaceholder,
                Keyboard = Keyboard.Default,
                IsPassword = true,
                GridMargin = new Thickness(0)
            };

            // The same margin rules as the username field keep the column evenly spaced.
            if (Device.RuntimePlatform == "iOS")
            {
                passwordInputField.Margin = new Thickness(0, 0, 0, 10);
            }
            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                passwordInputField.Margin = new Thickness(0, 0, 0, 0);
            }

            return passwordInputField;
        }

        /// <summary>
        /// Is called when sever address field is generated
        /// </summary>
        /// <returns> a container with a input field</returns>
        eSInputField GetServerAdressField()
        {
            serverAddressInputField = new eSInputField
            {
                StyleIdSuffix = "login_server",
                Caption = AppResources.server,
                Placeholder = AppResources.ServerAddressPlaceholder,
                Hint = AppResources.server,
                Keyboard = Keyboard.Url,
                GridMargin = new Thickness(0)
            };

            // Margin rules match the other input fields.
            if (Device.RuntimePlatform == "iOS")
            {
                serverAddressInputField.Margin = new Thickness(0, 0, 0, 10);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                serverAddressInputField.Margin = new Thickness(0, 0, 0, 0);
            }

            return serverAddressInputField;
        }

        /// <summary>
        ///  Is called when rememberMe checkbox is generated
        /// </summary>
        Grid GetRememberMeButton()
        {
            // The checkbox sits in its own grid so negative margins can line it up with the
            // fields; the checks below run in order and the last match wins.
            var grid = new Grid
            {
                Margin = new Thickness(-7, -7, 0, 10)
            };

            // Trace: an iOS phone 1300 pixels high gets (-1,-5,0,0) here, then (-1,-13,0,0) from
            // the next check.
            if (Device.RuntimePlatform == "iOS")
            {
                grid.Margin = new Thickness(-1, -5, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == "iOS")
            {
                grid.Margin = new Thickness(-1, -13, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                grid.Margin = new Thickness(-7, -18, 0, 0);
            }

            // Checked last, so an Android tablet keeps this margin even when its height is at or
            // below 1950.
            if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == "Android")
            {
                grid.Margin = new Thickness(-7, 0, 0, 10);
            }

            // Starts from the saved setting; the handler is attached afterwards, so this initial
            // value does not run it.
            rememberMeCheckbox = new eSCheckbox
            {
                StyleIdSuffix = "login_rememberMe",
                Text = AppResources.rememberMe,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                CustomMargin = new Thickness(5, 0, 0, 0),
                IsChecked = Settings.RememberMe
            };

            // PropertyChanged fires for every property, so the handler filters for IsChecked.
            rememberMeCheckbox.PropertyChanged += Checkbox_StateChanged;

            grid.Children.Add(rememberMeCheckbox);

            return grid;
        }

        /// <summary>
        /// Keeps Settings.RememberMe in step with the checkbox; unchecking also wipes every
        /// SecureStorage entry, the stored username included, so no later automatic login can
        /// happen.
        /// </summary>
        private void Checkbox_StateChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is taken from the Syncfusion ToggleButton's IsChecked property,
            // which the checkbox exposes.
            if (e.PropertyName == Syncfusion.XForms.Buttons.ToggleButton.IsCheckedProperty.PropertyName)
            {
                if (rememberMeCheckbox.IsChecked == true)
                {
                    Settings.RememberMe = true;
                }
                else
                {
                    Settings.RememberMe = false;
                    // Delete credentials from SecureStorage
                    SecureStorage.RemoveAll();
                }
            }
        }

        /// <summary>
        /// Is called when login button is created.
        /// </summary>
        /// <returns> a container with a login button</returns>
        eSDefaultButton GetLoginButton()
        {
            // The command calls the async void LoginAsync, so a tap returns at once and LoginAsync
            // locks the button itself.
            loginButton = new eSDefaultButton
            {
                StyleId = "login_button_label",
                AutomationId = "login_button_label",
                Text = AppResources.Login,
                Margin = new Thickness(5, 0, 10, 0),
                Command = new Command(() =>
                {
                    LoginAsync();
                })
            };

            return loginButton;
        }

        /// <summary>
        /// Is called when info button is generated.
        /// </summary>
        /// <returns> a container with a imageview</returns>
        View GetInfoIcon()
        {
            // Margins are set in order with the last match winning: 10 by default, 20 on iOS, back
            // to 10 on small iOS and 0 on small Android.
            var imgMargin = new Thickness(0, 10, 0, 0);

            if (Device.RuntimePlatform == "iOS")
            {
                imgMargin = new Thickness(0, 20, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1350 && Device.RuntimePlatform == "iOS")
            {
                imgMargin = new Thickness(0, 10, 0, 0);
            }

            if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
            {
                imgMargin = new Thickness(0, 0, 0, 0);
            }

            _tapImageView = new Image
            {
                StyleId = "login_tabsvg_info",
                AutomationId = "login_tabsvg_info",
                Margin = imgMargin,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25
            };

            // Both themes use the same configured icon name.
            _tapImageView.SetOnAppTheme<FileImageSource>(Image.SourceProperty, App.AppConfiguration.AppStyle.Icons.Info_Black.Name, App.AppConfiguration.AppStyle.Icons.Info_Black.Name);

            // A tap opens AboutPage; the back-button settings let the user return to this page,
            // which otherwise hides its navigation bar.
            var gesttureRecognizer = new TapGestureRecognizer();
            gesttureRecognizer.Tapped += (s, e) =>
            {
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetBackButtonTitle(this, "");

                Navigation.PushAsync(new AboutPage());
            };
            _tapImageView.GestureRecognizers.Add(gesttureRecognizer);

            return _tapImageView;
        }

        /// <summary>
        /// Is called when passwordlabel is created.
        /// </summary>
        /// <returns> a container with a label</returns>
        View GetPasswordLabel()
        {
            // Limited to one line that is truncated at the end, so a long translation cannot push
            // the rows below out of place.
            _tapPasswordView = new Label
            {
                StyleId = "login_forgotPassword_label",
                AutomationId = "login_forgotPassword_label",
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = AppResources.forgot_your_password,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            _tapPasswordView.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var gesttureRecognizer = new TapGestureRecognizer();
            // A tap opens ResetPasswordPage with a back button, in the same way as the info icon;
            // the label is disabled during a login, which stops this tap.
            gesttureRecognizer.Tapped += (s, e) =>
            {
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetBackButtonTitle(this, "");

                Navigation.PushAsync(new ResetPasswordPage());
            };

            _tapPasswordView.GestureRecognizers.Add(gesttureRecognizer);

            return _tapPasswordView;
        }
        #endregion
    }
}
