/*
 * Builds a password-change screen and submits the entered passwords through the data managers. The
 * constructor lays out a five-row grid: a header, an optional current-password field, two
 * new-password fields and an abort/confirm button row. Whether a parent view was passed decides
 * which of two modes the page runs in. With a parent, the current password is required, abort pops
 * the page and a successful change pops it too. Without one, no current-password field is built,
 * an empty current password is sent, abort logs out to the login page and success leads to the
 * main page. ConfirmChangesAsync validates, locks the inputs, calls SendPasswordChange and routes
 * the outcome, while HandleException turns thrown service errors into alerts.
 */
using System;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using AppTrainer.Controls;
using AppTrainer.DataController;
using AppTrainer.Elements.Buttons;
using AppTrainer.Elements.Inputs;
using AppTrainer.Exceptions;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages;
using AppTrainer.Tools;
using AppTrainer.Views;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Pages
{
    public class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// Whether this is null decides the page's mode throughout: it gates the current-password
        /// field, the hint text, the abort action, validation, and the pop after a successful
        /// change.
        /// </summary>
        readonly CustomTabbedView _parent;

        /// <summary>
        /// Stays null when the page is built without a parent, because GetPwOldGrid is only called
        /// in parent mode; every later use checks _parent first.
        /// </summary>
        eSInputField currentPasswordInputField;
        eSInputField newPasswordInputField;
        eSInputField newSecondPasswordInputField;

        /// <summary>
        /// A new dialog is created on each confirm and hidden again on the success,
        /// validation-error and exception paths of ConfirmChangesAsync.
        /// </summary>
        private IProgressDialog profileImageWaitingDialog;
        Thickness _margin = new Thickness(20, 10);

        private Grid mainGrid;
        private ScrollView scrollView;

        private eSDefaultButton confirmButton;
        private eSAbortButton abortButton;

        public ChangePasswordPage(CustomTabbedView parent = null)
        {
            // The handler applies the iOS orientation padding on every size change of the page.
            SizeChanged += ChangePasswordPage_SizeChanged;

            _parent = parent;

            this.StyleId = "changePassword_page";
            this.AutomationId = "changePassword_page";

            this.Title = AppResources.change_password;
            // SetAppThemeColor takes a light and a dark value and follows theme switches without
            // extra code.
            this.SetAppThemeColor(BackgroundColorProperty,
              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            mainGrid = new Grid
            {
                StyleId = "changePassword_grid",
                AutomationId = "changePassword_grid",
                Padding = new Thickness(VOs.Register.GlobalPadding, VOs.Register.GlobalPadding, VOs.Register.GlobalPadding, (VOs.Register.GlobalPadding * 2))
            };
            mainGrid.SetAppThemeColor(BackgroundColorProperty,
              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // The five Auto rows hold the header, current password, both new-password fields and
            // the buttons, in that order. When row 1 stays empty because there is no parent, its
            // Auto height collapses, so the other rows need no renumbering.
            Grid rootGrid = new Grid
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
            rootGrid.SetAppThemeColor(BackgroundColorProperty,
              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            rootGrid.Children.Add(GetHeaderStackLayout(), 0, 0);
            if (_parent != null)
                rootGrid.Children.Add(GetPwOldGrid(),       0, 1);
            rootGrid.Children.Add(GetPwNewFirstGrid(),      0, 2);
            rootGrid.Children.Add(GetPwNewSecondGrid(),     0, 3);
            rootGrid.Children.Add(GetConfirmGrid(),         0, 4);

            mainGrid.Children.Add(rootGrid);

            // Wrapping the grid in a ScrollView keeps the lower fields and buttons reachable when
            // the form is taller than the screen.
            scrollView = new ScrollView
            {
                BackgroundColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Content = mainGrid
            };

            Content = scrollView;

            // The status bar colour is chosen once, from the theme active at construction.
            if (App.OSAppTheme == OSAppTheme.Dark)
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor);
            else
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor);
        }

        /// <summary>
        /// Only iOS is handled. In landscape, a frameless non-tablet device gets a 30-unit left
        /// inset, while a tablet or framed device keeps whatever padding it already had. Portrait
        /// always resets the padding to zero.
        /// </summary>
        private void ChangePasswordPage_SizeChanged(object sender, EventArgs e)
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

        private Grid GetConfirmGrid()
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(5, 30, 5, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // This page has not been laid out during construction, so the main page height serves
            // as the size reference. At or below 630 units, the top margin shrinks from 30 to 20.
            if (Application.Current.MainPage.Height <= 630)
            {
                grid.Margin = new Thickness(5, 20, 5, 0);
            }

            abortButton = new eSAbortButton
            {
                Text = AppResources.Abort
            };

            // The command starts ConfirmChangesAsync without awaiting it; that method handles its
            // own errors and re-enabling.
            confirmButton = new eSDefaultButton
            {
                Text = AppResources.accept_changes,
                Margin = new Thickness(5, 0, 0, 0),
                Command = new Command(() => ConfirmChangesAsync())
            };

            if (_parent != null)
            {
                // In parent mode, abort just pops this page and nothing is sent.
                abortButton.Command = new Command(async () => {

                    await Navigation.PopAsync(true);
                });
            }
            else
            {
                // Without a parent, abort clears cached and UI data and logs out before returning
                // to the login page. The awaits use ConfigureAwait(false), so the page switch is
                // posted back to the main thread.
                abortButton.Command = new Command(async () => {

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
            // On iOS, a display at most 1350 pixels tall gets a fixed 120-wide abort column with
            // confirm taking the rest, while taller displays split the row evenly. Other platforms
            // size the abort column to its content.
            if (Device.RuntimePlatform == "iOS")
            {
                if (DeviceDisplay.MainDisplayInfo.Height <= 1350)
                {
                    grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = 120 },
                        new ColumnDefinition { Width = GridLength.Star }
                    };
                }
                else
                {
                    grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    };
                }
            }
            else
            {
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    };
            }

            grid.Children.Add(abortButton, 0, 0);
            grid.Children.Add(confirmButton, 1, 0);

            return grid;
        }

        private StackLayout GetHeaderStackLayout()
        {
            StackLayout stackLayout = new StackLayout
            {
                Margin = new Thickness(0, 30, 0, 20)
            };

            // This uses the same 630 threshold as the button row: the 30/20 vertical margins
            // become 20/10.
            if (Application.Current.MainPage.Height <= 630)
            {
                stackLayout.Margin = new Thickness(0, 20, 0, 10);
            }

            Label header = new Label
            {
                StyleId = "changePassword_headerLabel",
                AutomationId = "changePassword_headerLabel",
                Text = AppResources.change_password,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(5, 0, 0, 5),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            header.SetAppThemeColor(Label.TextColorProperty,
              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            stackLayout.Children.Add(header);

            // The hint text depends on the mode, so the two flows explain themselves differently.
            string message = string.Empty;
            
            if (_parent != null)
            {
                message = AppResources.change_password_hint;
            }
            else
            {
                message = AppResources.change_password_hint2;
            }
            
            Label label = new Label
            {
                StyleId = "changePassword_headerText",
                AutomationId = "changePassword_headerText",
                Text = message,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(5, 0, 10, 5)
            };
            label.SetAppThemeColor(Label.TextColorProperty,
              Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
              Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            stackLayout.Children.Add(label);

            return stackLayout;
        }

        /// <summary>
        /// Returns the field itself and also keeps it in currentPasswordInputField, so
        /// ConfirmChangesAsync can read, disable and clear it later.
        /// </summary>
        private eSInputField GetPwOldGrid()
        {
            currentPasswordInputField = new eSInputField
            {
                StyleIdSuffix = "changePassword_currentPWTextInput",
                Caption = AppResources.current_password,
                Placeholder = AppResources.current_password,
                Hint = AppResources.current_password,
                ShowHint = false,
                Keyboard = Keyboard.Default,
                IsPassword = true
            };

            return currentPasswordInputField;
        }

        /// <summary>
        /// Stored in a field for the same reason: the confirm flow reads its InputText and disables
        /// and clears it.
        /// </summary>
        private eSInputField GetPwNewFirstGrid()
        {
            newPasswordInputField = new eSInputField
            {
                StyleIdSuffix = "changePassword_newPWTextInput",
                Caption = AppResources.new_password,
                Placeholder = AppResources.new_password,
                Hint = AppResources.new_password,
                ShowHint = false,
                Keyboard = Keyboard.Default,
                IsPassword = true
            };

            return newPasswordInputField;
        }

        /// <summary>
        /// The caption, placeholder and hint all append the repetition text in parentheses to the
        /// new-password text.
        /// </summary>
        private eSInputField GetPwNewSecondGrid()
        {
            newSecondPasswordInputField = new eSInputField
            {
                StyleIdSuffix = "changePassword_newSecondPWTextInput",
                Caption = AppResources.new_password + " (" + AppResources.repetition + ")",
                Placeholder = AppResources.new_password + " (" + AppResources.repetition + ")",
                Hint = AppResources.new_password + " (" + AppResources.repetition + ")",
                ShowHint = false,
                Keyboard = Keyboard.Default,
                IsPassword = true
            };

            return newSecondPasswordInputField;
        }

        /// <summary>
        /// Runs as async void from the confirm Command, so nothing awaits it. Errors from the
        /// request are caught inside, and the finally block re-enables the inputs and, in parent
        /// mode after success, pops the page.
        /// </summary>
        private async void ConfirmChangesAsync()
        {
            // Stays false unless SendPasswordChange reports success; the finally block reads it to
            // decide whether to pop the page.
            bool result = false;
            try
            {
                var dialogConfig= new ProgressDialogConfig()
                    .SetTitle(AppResources.NoticeSaveProgress)
                    .SetIsDeterministic(false)
                    .SetAutoShow(false)
                    .SetMaskType(MaskType.Gradient);

                // AutoShow is off in the config, so the dialog appears only through the explicit
                // Show call.
                profileImageWaitingDialog = UserDialogs.Instance.Progress(dialogConfig);
                
                profileImageWaitingDialog.Show();

                // Without a parent, the current password is the empty string; that value is what
                // gets sent, and it keeps the identical-password check below from running.
                string password1 = (_parent != null) ? currentPasswordInputField?.InputText : string.Empty;
                string password2 = newPasswordInputField?.InputText;
                string password3 = newSecondPasswordInputField?.InputText;

                // Collects one message per problem, each ending in a newline, so that several
                // problems appear together in a single alert.
                string error = "";

                if (_parent != null && string.IsNullOrEmpty(password1))
                {
                    error += AppResources.ErrorCurrentPasswordRequired + "\n";
                }

                if (string.IsNullOrEmpty(password2))
                {
                    error += AppResources.ErrorNewPasswordRequired + "\n";
                }

                if (string.IsNullOrEmpty(password3))
                {
                    error += AppResources.ErrorNewPasswordRequired + "\n";
                }

                // The content checks run only when both new entries are present. Example in parent
                // mode: current "abc", new "abc", repeat "abd" adds the not-identical line and the
                // do-not-match line, but no blank line because neither contains a space.
                if (!string.IsNullOrEmpty(password2) && !string.IsNullOrEmpty(password3))
                {
                    if (_parent != null && string.Equals(password1, password2))
                        error += "- " + AppResources.ErrorPasswordsMustNotBeIdentical + "\n";

                    if (!string.Equals(password2, password3))
                        error += AppResources.ErrorPasswordsDoNotMatch + "\n";

                    // A space anywhere counts, so "ab c" fails even though it is otherwise valid.
                    if (password2.Contains(" ") || password3.Contains(" "))
                        error += AppResources.ErrorPasswordContainsBlank + "\n";
                }


                if (string.IsNullOrEmpty(error))
                {

                    try
                    {
                        // Both buttons and every input are disabled while the request runs; the
                        // change is posted to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            confirmButton.IsEnabled = false;
                            abortButton.IsEnabled = false;

                            if (_parent != null)
                                currentPasswordInputField.IsEnabled = false;

                            newPasswordInputField.IsEnabled = false;
                            newSecondPasswordInputField.IsEnabled = false;

                        });

                        DataManagerComp dataManager = DataManagerComp.Instance;
                        DataUiManager dataUiManager = DataUiManager.Instance;
                        // This await has no ConfigureAwait(false), so the code after it resumes on
                        // the captured context and can touch InputText and call DisplayAlert
                        // directly.
                        result = await dataUiManager.SendPasswordChange(password1, password2);
                        
                        profileImageWaitingDialog.Hide();
                        
                        if (!result)
                        {
                            // A failed change is explained from the current user state. If a
                            // password change is still needed, the new password is reported as
                            // identical to the old one; otherwise the current password is reported
                            // as wrong. After ConfigureAwait(false) the alert has to be posted to
                            // the main thread.
                            var authUser = await dataManager.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (authUser.PasswordChangeNeeded)
                                {
                                    ShowError(AppResources.ErrorPasswordsMustNotBeIdentical);

                                }
                                else
                                {
                                    ShowError(AppResources.ErrorCurrentPasswordNotCorrect);
                                }
                            });
                            // Returning here still runs the finally block, which re-enables the
                            // inputs; result is false, so the page stays open.
                            return;
                        }

                        // The fields are cleared only after a successful change, so a failed
                        // attempt leaves the entries in place for correction.
                        if (_parent != null)
                            currentPasswordInputField.InputText = null;
                            
                        newPasswordInputField.InputText = null;
                        newSecondPasswordInputField.InputText = null;

                        // Awaited, so any navigation below waits until the user dismisses the
                        // success alert.
                        await DisplayAlert(AppResources.change_successful, AppResources.saved_changes, AppResources.Ok);

                        dataManager.EsAuthManager.FreshUserRequested(false);

                        // After this ConfigureAwait(false), the rest may run off the main thread,
                        // which is why each page switch below goes through
                        // BeginInvokeOnMainThread.
                        var user = await dataManager.EsAuthManager.GetAuthUserAsync().ConfigureAwait(false);

                        // A user without a contact address is sent to the mail page in either
                        // mode. Otherwise only parentless mode switches to the main page, while
                        // parent mode is popped by the finally block.
                        if (!user.ContactAdressExistent)
                        {
                            Device.BeginInvokeOnMainThread(() => {
                                (Application.Current as App).SwitchToChangeMailPage();
                            });
                        }
                        else
                        {
                            if (_parent == null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                                               (Application.Current as App).SwitchToMainPage()
                                                              );
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the request, the alerts or the user lookup are turned
                        // into alerts by HandleException, and the finally block still re-enables
                        // the inputs.
                        profileImageWaitingDialog?.Hide();
                        HandleException(ex);
                    }

                }
                else
                {
                    profileImageWaitingDialog.Hide();
                    // Validation errors are shown followed by a blank line and the check-entries
                    // hint, and nothing is sent to the server.
                    await DisplayAlert(AppResources.change_not_possible, error + "\n" + AppResources.ErrorCheckEntries, AppResources.Ok);
                }
            }
            finally
            {
                // Runs on every exit, including validation failure and the early return, with
                // re-enabling posted to the main thread. In parent mode, a successful change also
                // pops the page, after the success alert above has been dismissed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    confirmButton.IsEnabled = true;
                    abortButton.IsEnabled = true;

                    if (_parent != null)
                        currentPasswordInputField.IsEnabled = true;

                    newPasswordInputField.IsEnabled = true;
                    newSecondPasswordInputField.IsEnabled = true;

                    if ((_parent != null) && result)
                    {
                        await Navigation.PopAsync(true);
                    }
                });
            }
        }

        /// <summary>
        /// Can be called from a synchronous lambda without awaiting it; a failure while showing the
        /// alert goes to Crashes.TrackError instead of propagating.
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
        /// Maps known service exceptions to alerts: IgnoreException and null are silent; a wrapped
        /// HttpRequestException shows code 1009 for a 500 response and 1010 otherwise; an
        /// esWsCallException with an inner exception shows a generic error. Other exceptions are
        /// tracked and shown as an unknown error.
        /// </summary>
        private async void HandleException(Exception ex)
        {
            try
            {
                if (ex == null)
                    return;

                if (ex is IgnoreException)
                    return;

                // An alert here appears only when an esWsResponseException wraps an
                // HttpRequestException. With no inner exception or another inner type, nothing is
                // shown.
                if (ex is esWsResponseException)
                {
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException is HttpRequestException initialException)
                        {

                            // The message is compared by exact string equality, so any other
                            // wording, for example without the parentheses, takes the E1010
                            // branch.
                            if (initialException.Message.Equals("500 (Internal Server Error)"))
                            {
                                await DisplayAlert(
                                                   AppResources.LoginIsNotPossible,
                                                   $"{AppResources.ErrorInvalidServer}\n\n{AppResources.ErrorAskYourProvider}\n\n(E{1009})",
                                                   AppResources.Ok);
                            }
                            else
                            {
                                await DisplayAlert(
                                                   AppResources.LoginIsNotPossible,
                                                   $"{AppResources.ErrorInvalidServer}\n\n{AppResources.ErrorAskYourProvider}\n\n(E{1010})",
                                                   AppResources.Ok);
                            }
                        }
                    }
                }
                else if (ex is esWsCallException)
                {
                    if (ex.InnerException != null)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.ErrorUnknown, AppResources.Ok);
                    }
                }
                else
                {
                    // Only exceptions outside the known service types are reported to Crashes
                    // before the generic alert.
                    Crashes.TrackError(ex);
                    await DisplayAlert(AppResources.Error, AppResources.ErrorUnknown, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                // Catching here keeps a failure while showing an alert from escaping the async
                // void method; it is only tracked.
                Crashes.TrackError(e);
            }
        }
    }
}
