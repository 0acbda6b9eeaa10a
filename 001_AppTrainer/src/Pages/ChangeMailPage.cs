/*
 * Builds a page for entering a verification mail address and submitting it, in two modes chosen by
 * whether a parent tabbed view is passed in. With a parent, the page also shows the current
 * address read-only and asks for a password. In that mode, abort pops the page and a successful
 * change pops it too. Without a parent, only the new address is asked for; abort logs the user out
 * and switches to the login page, and success switches to the main page. The constructor builds
 * the layout through the Get* helpers, which store the inputs and buttons in fields that
 * ConfirmChangesAsync later reads, disables and re-enables, handing its failures to
 * HandleException or ShowError.
 */
using AppTrainer.DataController;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using AppTrainer.VOs;
using AppTrainer.CustomControls;
using System.Net.Http;
using System.Runtime.CompilerServices;
using AppTrainer.Views;
using AppTrainer.Exceptions;
using AppTrainer.Elements.Inputs;
using Xamarin.Essentials;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using Acr.UserDialogs;
using AppTrainer.Elements.Buttons;

namespace AppTrainer.Pages
{
    /// <summary>
    /// Keeps references to its inputs and buttons so the confirm flow can read and lock them. The
    /// password and current-mail fields stay null when no parent is given, which is why every later
    /// use of them is either guarded by a parent check or uses a null-conditional access.
    /// </summary>
    public class ChangeMailPage : ContentPage
    {
        private eSInputField passwordInputField;
        private eSInputField currentMailInputField;
        private eSInputField changeMailInputField;
        /// <summary>
        /// A non-null parent switches the page into its in-app mode; the value is only ever
        /// compared against null and is not otherwise used.
        /// </summary>
        private readonly CustomTabbedView _parent;
        private ScrollView scrollView;
        /// <summary>
        /// The progress dialog is created anew on each confirm and hidden before any alert that the
        /// confirm flow shows.
        /// </summary>
        private IProgressDialog profileImageWaitingDialog;
        private eSDefaultButton confirmButton;
        private eSAbortButton abortButton;

        public ChangeMailPage(CustomTabbedView parent = null)
        {
            _parent = parent;

            StyleId = "changeMail_page";
            AutomationId = "changeMail_page";

            Title = AppResources.verification_mail;

            this.SetAppThemeColor(BackgroundColorProperty,
        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // The handler only touches scrollView, which is assigned further down in this
            // constructor, before the page can be laid out.
            SizeChanged += ChangeMailPage_SizeChanged;
            // This local named Content shadows the page's Content property, so base.Content is
            // used below to set what the page actually shows.
            Grid Content = new Grid
            {
                StyleId = "changeMail_grid",
                AutomationId = "changeMail_grid",
                Padding = new Thickness(VOs.Register.GlobalPadding, VOs.Register.GlobalPadding, VOs.Register.GlobalPadding, 2 * VOs.Register.GlobalPadding)
            };

            Content.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // The five auto-height rows hold the header, current mail, new mail, password and
            // buttons. Rows 1 and 3 stay empty without a parent, and an auto row with no child
            // collapses to zero height.
            Grid innerGrid = new Grid
            {
                Padding = new Thickness(VOs.Register.GlobalPadding, VOs.Register.GlobalPadding, VOs.Register.GlobalPadding, VOs.Register.GlobalPadding),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            innerGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            innerGrid.Children.Add(GetHeaderStackLayout(), 0, 0);
            if (_parent != null)
            {
                innerGrid.Children.Add(GetCurrentMailGrid(), 0, 1);
            }
            innerGrid.Children.Add(GetMailGrid(), 0, 2);
            if (_parent != null)
            {
                innerGrid.Children.Add(GetPwGrid(), 0, 3);
            }
            innerGrid.Children.Add(GetConfirmGrid(), 0, 4);

            Content.Children.Add(innerGrid);

            scrollView = new ScrollView
            {
                Content = Content
            };
            base.Content = scrollView;

            // The status bar colour is picked once from the theme at construction, unlike the
            // backgrounds, which SetAppThemeColor keeps in step with theme changes.
            if (App.OSAppTheme == OSAppTheme.Dark)
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor);
            }
            else
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor);
            }
        }

        /// <summary>
        /// Only acts on iOS. In portrait, the padding is reset to zero. In landscape, frameless
        /// phones get 30 units of left padding, while tablets and framed devices keep whatever
        /// padding they already had.
        /// </summary>
        private void ChangeMailPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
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

        /// <summary>
        /// Returns the row holding the abort and confirm buttons and wires their commands for the
        /// current mode. Pages 630 units tall or less get a smaller top margin.
        /// </summary>
        private Grid GetConfirmGrid()
        {
            Grid theGridConfirm = new Grid
            {
                Margin = new Thickness(5, 30, 5, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            if (Application.Current.MainPage.Height <= 630)
            {
                theGridConfirm.Margin = new Thickness(5, 10, 5, 0);
            }

            abortButton = new eSAbortButton { Text = AppResources.Abort };
            confirmButton = new eSDefaultButton
            {
                Text = AppResources.accept_changes,
                Margin = new Thickness(5, 0, 0, 0),
                Command = new Command(() =>
                {
                    // ConfirmChangesAsync is async void, so the command returns at once; the
                    // buttons are only locked later inside that method, after validation has
                    // passed.
                    ConfirmChangesAsync();
                })
            };
            if (_parent != null)
            {
                abortButton.Command = new Command(async () =>
                {
                    await Navigation.PopAsync(true);
                });
            }
            else
            {
                // Logs out in a fixed order: clear the cache, log out, call IsFirstExecution, then
                // clear UI data. Because ConfigureAwait(false) may resume off the UI thread, the
                // page switch is sent back with BeginInvokeOnMainThread.
                abortButton.Command = new Command(async () =>
                {
                    DataManagerComp dataManager = DataManagerComp.Instance;
                    DataUiManager dataUiManager = DataUiManager.Instance;

                    dataManager.ClearCache();

                    await dataManager.EsAuthManager.LogoutAsync().ConfigureAwait(false);
                    await dataManager.IsFirstExecution().ConfigureAwait(false);

                    dataUiManager.ClearData();

                    Device.BeginInvokeOnMainThread(() =>
                        (Application.Current as App).SwitchToLoginPage()
                    );

                });
            }

            // On iOS, displays 1350 pixels tall or shorter fix the abort column at 120 and give
            // the rest to confirm, while taller ones split the width evenly. Other platforms size
            // the abort column to fit its button.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (DeviceDisplay.MainDisplayInfo.Height <= 1350)
                {
                    theGridConfirm.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = 120 },
                        new ColumnDefinition { Width = GridLength.Star }
                    };
                }
                else
                {
                    theGridConfirm.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    };
                }
            }
            else
            {
                theGridConfirm.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                };
            }

            theGridConfirm.Children.Add(abortButton, 0, 0);
            theGridConfirm.Children.Add(confirmButton, 1, 0);

            return theGridConfirm;
        }

        /// <summary>
        /// Builds the title and hint labels; as in the other helpers, a page 630 units tall or less
        /// gets tighter margins.
        /// </summary>
        private StackLayout GetHeaderStackLayout()
        {
            StackLayout theStackLayout = new StackLayout
            {
                Margin = new Thickness(0, 30, 0, 20)
            };

            if (Application.Current.MainPage.Height <= 630)
            {
                theStackLayout.Margin = new Thickness(0, 20, 0, 10);
            }

            // The title may wrap to two lines, after which it is cut off at the end.
            Label theLabelHeader = new Label
            {
                StyleId = "changeMail_headerLabel",
                AutomationId = "changeMail_headerLabel",
                Text = AppResources.change_verification_mail,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(5, 0, 0, 5),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            theLabelHeader.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            Label theLabelText = new Label
            {
                StyleId = "changeMail_headerText",
                AutomationId = "changeMail_headerText",
                Text = AppResources.change_verification_mail_hint,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(5, 0, 10, 5)
            };

            theLabelText.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            theStackLayout.Children.Add(theLabelHeader);
            theStackLayout.Children.Add(theLabelText);

            return theStackLayout;
        }

        /// <summary>
        /// The password input hides its text and is only created in parent mode.
        /// </summary>
        private eSInputField GetPwGrid()
        {
            passwordInputField = new eSInputField
            {
                StyleIdSuffix = "changeMail_mailEntry_password",
                Caption = AppResources.PasswordPlaceholder,
                Placeholder = AppResources.PasswordPlaceholder,
                Hint = AppResources.PasswordPlaceholder,
                ShowHint = false,
                Keyboard = Keyboard.Default,
                IsPassword = true,
                GridMargin = new Thickness(0, 20, 0, 0)
            };

            return passwordInputField;
        }

        /// <summary>
        /// GetAuthUserSync is called synchronously during construction to prefill this disabled
        /// field. ConfirmChangesAsync compares the new address against this field's text.
        /// </summary>
        private eSInputField GetCurrentMailGrid()
        {
            currentMailInputField = new eSInputField
            {
                StyleIdSuffix = "changeMail_mailEntry_currentMail",
                Caption = AppResources.verification_mail_current,
                Placeholder = AppResources.verification_mail_current,
                Hint = AppResources.verification_mail_current,
                ShowHint = false,
                Keyboard = Keyboard.Email,
                IsPassword = false,
                GridMargin = new Thickness(0, 20, 0, 0),
                InputText = DataManagerComp.Instance.EsAuthManager.GetAuthUserSync().ContactAdress,
                IsEnabled = false,
            };

            if (Application.Current.MainPage.Height <= 630)
            {
                currentMailInputField.Margin = new Thickness(0, 5, 0, 0);
            }

            return currentMailInputField;
        }

        private eSInputField GetMailGrid()
        {
            // With a parent the caption asks for the new address; without one it names the
            // verification address plainly.
            string mailTitle = _parent != null ? AppResources.verification_mail_new : AppResources.verification_mail;
            changeMailInputField = new eSInputField
            {
                StyleIdSuffix = "changeMail_mailEntry_currentMail",
                Caption = mailTitle,
                Placeholder = mailTitle,
                Hint = mailTitle,
                ShowHint = false,
                Keyboard = Keyboard.Email,
                IsPassword = false,
                GridMargin = new Thickness(0, 20, 0, 0),
            };

            if (Application.Current.MainPage.Height <= 630)
            {
                changeMailInputField.Margin = new Thickness(0, 5, 0, 0);
            }

            return changeMailInputField;
        }

        /// <summary>
        /// Checks the inputs and collects every failure message into one text, then either shows
        /// that text or submits the change. A false result from SendMailChange is reported as a
        /// wrong password. The finally block queues re-enabling of the inputs on the main thread on
        /// every exit, and in parent mode also pops the page after a successful change.
        /// </summary>
        private async void ConfirmChangesAsync()
        {
            bool emailChanged = false;

            try
            {
                var config = new ProgressDialogConfig()
                        .SetTitle(AppResources.NoticeSaveProgress)
                        .SetIsDeterministic(false)
                        .SetAutoShow(false)
                        .SetMaskType(MaskType.Clear);

                // The dialog is configured not to auto-show, so it appears only at the explicit
                // Show call; it then stays up through validation as well as the server call.
                profileImageWaitingDialog = UserDialogs.Instance.Progress(config);
                profileImageWaitingDialog.Show();

                // Without a parent, the password is sent as an empty string rather than null.
                string password = _parent != null ? passwordInputField?.InputText : string.Empty;
                string newMail = changeMailInputField?.InputText;

                //  für Validierung aufbauen
                string errorMessage = string.Empty;

                // Messages add up, each ending in a newline, so all problems are shown together.
                // For example, an empty password and an empty mail in parent mode give two lines.
                if (_parent != null && string.IsNullOrEmpty(password))
                {
                    errorMessage += AppResources.ErrorPasswordRequired + "\n";
                }

                if (string.IsNullOrEmpty(newMail))
                {
                    errorMessage += AppResources.ErrorVerificationMailRequired + "\n";
                }
                if (_parent != null)
                {
                    // string.Equals compares ordinally and with case, so the same address typed in
                    // different letter case is not reported as equal.
                    if (string.Equals(newMail, currentMailInputField?.InputText))  //  dasselber nach change
                    {
                        errorMessage += AppResources.ErrorVerificationMailEqual + "\n";
                    }
                }

                // The format check only runs on a non-empty address, so an empty field produces
                // just the required-field message.
                if (!string.IsNullOrEmpty(newMail))     //  Email valid?
                {
                    try
                    {
                        // The pattern is matched case-insensitively with a 250 ms timeout, and a
                        // timeout counts as an invalid address rather than being raised.
                        Regex regex = new Regex("^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                        if (!regex.IsMatch(newMail))
                        {
                            errorMessage += AppResources.ErrorInvalidMail + "\n";
                        }
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        errorMessage += AppResources.ErrorInvalidMail + "\n";
                    }
                }

                if (String.IsNullOrEmpty(errorMessage))
                {
                    try
                    {
                        // This only queues the locking on the main thread, so the server request
                        // below may start before the controls are actually disabled.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            abortButton.IsEnabled = false;
                            confirmButton.IsEnabled = false;
                            if (_parent != null)
                            {
                                passwordInputField.IsEnabled = false;
                            }
                            changeMailInputField.IsEnabled = false;
                        });

                        DataManagerComp dataManager = DataManagerComp.Instance;

                        // The dialog is hidden right after this call returns.
                        emailChanged = await DataUiManager.Instance.SendMailChange(password, newMail);

                        profileImageWaitingDialog.Hide();

                        // Any false result is shown as a wrong-password message. ShowError is not
                        // awaited, so the finally block runs right after the alert is queued.
                        if (!emailChanged)
                        {
                            ShowError(AppResources.ErrorPasswordNotCorrect);
                            return;
                        }

                        if (_parent != null)
                        {
                            passwordInputField.InputText = null;
                        }
                        // Both inputs are cleared before the success alert is awaited.
                        changeMailInputField.InputText = null;
                        DataManagerComp.Instance.EsAuthManager.FreshUserRequested(false);
                        await DisplayAlert(AppResources.change_successful, AppResources.saved_changes, AppResources.Ok);
                        // Without a parent, the app leaves for the main page here; with a parent,
                        // the pop happens in the finally block instead.
                        if (_parent == null)
                        {
                            (Application.Current as App).SwitchToMainPage();
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        // The dialog is hidden before delegating. HandleException is async void,
                        // so this method returns without waiting for its alert.
                        profileImageWaitingDialog?.Hide();
                        HandleException(ex);
                        return;
                    }
                }

                //  dieser Teil ist nur erreicht, falls Eingaben unzureichend
                profileImageWaitingDialog.Hide();
                // Reached only when validation failed; the ErrorCheckEntries text follows the
                // collected messages after a blank line.
                await DisplayAlert(AppResources.change_not_possible, errorMessage + "\n" + AppResources.ErrorCheckEntries, AppResources.Ok);
                return;
            }
            finally
            {
                // Runs after validation failure, server failure and success alike. The page is
                // popped only in parent mode when emailChanged is true, so a failed change keeps
                // the page open with its inputs enabled again.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    abortButton.IsEnabled = true;
                    confirmButton.IsEnabled = true;
                    if (_parent != null)
                    {
                        passwordInputField.IsEnabled = true;
                    }
                    changeMailInputField.IsEnabled = true;

                    if (_parent != null && emailChanged)
                    {
                        await Navigation.PopAsync(true);
                    }
                });
            }
        }

        /// <summary>
        /// Catches alert failures and sends them to crash tracking, so they do not escape this
        /// async void method, where no caller could catch them.
        /// </summary>
        private async void ShowError(string error)
        {
            try
            {
                await DisplayAlert(AppResources.change_not_possible, error, AppResources.Ok);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Reports the known server error types with specific messages; any other exception, or one
        /// without a matching inner exception, is tracked and shown as an unknown error. Failures while showing the alert
        /// are sent to crash tracking instead of being rethrown from this async void method.
        /// </summary>
        private async void HandleException(Exception ex)
        {
            try
            {
                if (ex == null)
                {
                    return;
                }

                // An IgnoreException ends handling with no tracking and no alert.
                if (ex is IgnoreException)
                    return;

                // Only an HttpRequestException as the inner error gets a server alert here. Any
                // other inner exception, or none at all, falls through to tracking and the
                // unknown-error alert.
                if (ex is esWsResponseException)
                {
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException is HttpRequestException httpEx)
                        {
                            // The check compares the whole message text exactly, so any other
                            // wording takes the second alert.
                            if (httpEx.Message.Equals("500 (Internal Server Error)"))
                            {
                                // The braces hold a constant, so the text ends in "(E1009)", and
                                // the next alert ends in "(E1010)".
                                await DisplayAlert(AppResources.LoginIsNotPossible, $"{AppResources.ErrorInvalidServer}\n\n{AppResources.ErrorAskYourProvider}\n\n(E{1009})", AppResources.Ok);
                                return;
                            }

                            //  sonst Standard Serverfehler
                            await DisplayAlert(AppResources.LoginIsNotPossible, $"{AppResources.ErrorInvalidServer}\n\n{AppResources.ErrorAskYourProvider}\n\n(E{1010})", AppResources.Ok);
                            return;
                        }
                    }
                }
                else if (ex is esWsCallException)
                {
                    // A call exception with an inner error shows the unknown-error alert without
                    // being tracked; one without an inner error falls through and is tracked.
                    if (ex.InnerException != null)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.ErrorUnknown, AppResources.Ok);
                        return;
                    }
                }

                // The exception is tracked before the alert is awaited, so it is recorded even if
                // showing the alert fails.
                Crashes.TrackError(ex);
                await DisplayAlert(AppResources.Error, AppResources.ErrorUnknown, AppResources.Ok);
            }
            catch (Exception appEx)
            {
                // A failure while showing any of these alerts is tracked instead of rethrown.
                Crashes.TrackError(appEx);
            }
        }
    }
}
