/*
 * Builds a scrollable form that collects a username, a verification mail address and a server URL,
 * and asks the backend to send a password reset mail. The constructor creates the input fields
 * through the Get…Grid helpers and stores them in fields. It then starts PageInit, which fills in
 * the stored username and server without blocking the constructor. The confirm button runs
 * ConfirmChangesAsync, which validates the entries locally, checks the server through
 * CheckServerUrlAsync and only then calls SendPasswordReset. Failures become alerts built from the
 * collected validation texts, from a non-empty server-check result via ShowError, or from thrown
 * exceptions mapped by HandleException.
 */
using System;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using AppTrainer.Controls;
using AppTrainer.DataController;
using AppTrainer.Elements.Buttons;
using AppTrainer.Elements.Inputs;
using AppTrainer.Exceptions;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Pages
{
    /// <summary>
    /// The page is pushed onto a navigation stack: the abort button pops it with
    /// Navigation.PopAsync, and the success path of a confirm pops it too.
    /// </summary>
    public class ResetPasswordPage : ContentPage
    {
        /// <summary>
        /// The input fields are kept as fields because PageInit writes stored values into them and
        /// ConfirmChangesAsync reads, disables and re-enables them. They are assigned while the
        /// layout is built, before PageInit runs.
        /// </summary>
        private eSInputField usernameInputField;
        private eSInputField mailInputField;
        private eSInputField serverUrlInputField;
        private ScrollView scrollView;
        /// <summary>
        /// Progress overlay for a confirm; each confirm creates a new one. The result branches hide
        /// it before showing their alert.
        /// </summary>
        private IProgressDialog profileImageWaitingDialog;

        private eSDefaultButton confirmButton;
        private eSAbortButton abortButton;

        private Thickness _margin = new Thickness(20, 10);

        public ResetPasswordPage()
        {
            // Subscribed in the constructor, so the landscape padding handler also runs on the
            // first size pass.
            SizeChanged += ResetPasswordPage_SizeChanged;

            StyleId = "resetPassword_page";
            AutomationId = "resetPassword_page";
            Title = AppResources.reset_password;

            // Colors are bound per OS theme, so a theme switch at runtime recolors the page
            // without rebuilding it.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // The outer grid pads the card by one GlobalPadding on the top, left and right sides
            // and by two on the bottom.
            Grid grid = new Grid
            {
                StyleId = "resetPassword_grid",
                AutomationId = "resetPassword_grid",
                Padding = new Thickness(Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding, 2 * Register.GlobalPadding)
            };
            grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            Grid backgroundGrid = new Grid
            {
                Padding = new Thickness(Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding)
            };
            // Five auto-sized rows, one per section added below in the order header, username,
            // mail, server, buttons. Adding a section needs another row definition.
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            backgroundGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            backgroundGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            backgroundGrid.Children.Add(GetHeaderStackLayout(), 0, 0);
            backgroundGrid.Children.Add(GetUserNameGrid(), 0, 1);
            backgroundGrid.Children.Add(GetMailGrid(), 0, 2);
            backgroundGrid.Children.Add(GetServerUrlGrid(), 0, 3);
            backgroundGrid.Children.Add(GetConfirmGrid(), 0, 4);

            // Runs after the three Get…Grid calls above, so the input fields it writes to already
            // exist. It is async void and not awaited, so the page can appear before the stored
            // values arrive.
            PageInit();
            grid.Children.Add(backgroundGrid);
            scrollView = new ScrollView
            {
                Content = grid
            };
            Content = scrollView;

            // The status bar color is picked once from the theme active at construction. Unlike
            // the SetAppThemeColor bindings, it is not updated here on a later theme change.
            if (App.OSAppTheme == OSAppTheme.Dark)
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor);
            else
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor);
        }

        /// <summary>
        /// Only iOS is handled. In landscape on a frameless device that is not a tablet, the scroll
        /// view gets 30 units of left padding, and returning to portrait resets it to 0. Landscape
        /// on other devices leaves the current padding unchanged.
        /// </summary>
        private void ResetPasswordPage_SizeChanged(object sender, EventArgs e)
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


        /// <summary>
        /// Builds the button row. Confirm goes into column 1 and abort into column 0, so abort sits
        /// on the left.
        /// </summary>
        private Grid GetConfirmGrid()
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(5, 30, 5, 0)
            };
            // Small screens, with a main page height of 630 units or less, get a 20-unit top
            // margin instead of 30. GetHeaderStackLayout uses the same threshold.
            if (Application.Current.MainPage.Height <= 630)
            {
                grid.Margin = new Thickness(5, 20, 5, 0);
            }
            abortButton = new eSAbortButton
            {
                Text = AppResources.Abort,
                Command = new Command(async () =>
                {
                    await Navigation.PopAsync(true);
                }),
            };
            confirmButton = new eSDefaultButton
            {
                Text = AppResources.reset_password,
                Margin = new Thickness(5, 0, 0, 0),
                Command = new Command(() =>
                {
                    // The command does not await the async void method, so a second tap can start
                    // another confirm until the buttons are disabled inside it.
                    ConfirmChangesAsync();
                }),
            };
            if (Device.RuntimePlatform == "iOS")
            {
                // DeviceDisplay height is in physical pixels, not layout units. For example, a
                // 1334-pixel-high display falls under 1350 and gets a fixed 150-unit abort column,
                // while taller displays split the row into two equal columns.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1350)
                {
                    grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = 150},
                        new ColumnDefinition {Width = GridLength.Star}
                    };
                }
                else
                {
                    grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = GridLength.Star}
                    };
                }
            }
            else
            {
                // Other platforms size the abort column to its button and give the remaining width
                // to confirm.
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                };
            }
            grid.Children.Add(confirmButton, 1, 0);
            grid.Children.Add(abortButton, 0, 0);

            return grid;
        }

        private StackLayout GetHeaderStackLayout()
        {
            StackLayout stackLayout = new StackLayout
            {
                Margin = new Thickness(0, 30, 0, 20)
            };
            // Uses the same 630-unit threshold as the button row and shrinks the top and bottom
            // margins from 30/20 to 20/10.
            if (Application.Current.MainPage.Height <= 630)
            {
                stackLayout.Margin = new Thickness(0, 20, 0, 10);
            }
            // Header text is capped at two lines and truncated at the end if it is longer.
            Label headerLabel = new Label
            {
                StyleId = "resetPassword_headerLabel",
                AutomationId = "resetPassword_headerLabel",
                Text = AppResources.reset_password,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(5, 0, 0, 5),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            Label descriptionLabel = new Label
            {
                StyleId = "resetPassword_DescriptionLabel",
                AutomationId = "resetPassword_DescriptionLabel",
                Text = AppResources.reset_password_hint,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(5, 0, 10, 5)
            };
            descriptionLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            stackLayout.Children.Add(headerLabel);
            stackLayout.Children.Add(descriptionLabel);

            return stackLayout;
        }

        /// <summary>
        /// The username, mail and server fields differ only in suffix, captions, keyboard type and
        /// margin. The server field has no GridMargin set.
        /// </summary>
        private eSInputField GetUserNameGrid()
        {
            usernameInputField = new eSInputField
            {
                StyleIdSuffix = "userName",
                Caption = AppResources.UsernamePlaceholder,
                Placeholder = AppResources.UsernamePlaceholder,
                Hint = AppResources.UsernamePlaceholder,
                ShowHint = false,
                Keyboard = Keyboard.Default,
                IsPassword = false,
                GridMargin = new Thickness(0, 20, 0, 0)
            };

            return usernameInputField;
        }

        private eSInputField GetMailGrid()
        {
            mailInputField = new eSInputField
            {
                StyleIdSuffix = "mail",
                Caption = AppResources.verification_mail,
                Placeholder = AppResources.verification_mail,
                Hint = AppResources.verification_mail,
                ShowHint = false,
                Keyboard = Keyboard.Email,
                IsPassword = false,
                GridMargin = new Thickness(0, 20, 0, 0)
            };
            return mailInputField;
        }

        private eSInputField GetServerUrlGrid()
        {
            serverUrlInputField = new eSInputField
            {
                StyleIdSuffix = "url",
                Caption = AppResources.server,
                Placeholder = AppResources.ServerAddressPlaceholder,
                Hint = AppResources.server,
                ShowHint = false,
                Keyboard = Keyboard.Url,
                IsPassword = false,
            };

            return serverUrlInputField;
        }

        private async void PageInit()
        {
            try
            {
                // ConfigureAwait(false) lets the continuations run off the UI thread, which is why
                // every write to an input field is marshalled back with BeginInvokeOnMainThread.
                string username = await DataManagerComp.Instance.EsAuthManager.GetAuthUsernameAsync().ConfigureAwait(false);
                if (usernameInputField != null && !string.IsNullOrEmpty(username))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        usernameInputField.InputText = username;
                    });
                }

                // The server is prefilled only when the app configuration has no fixed server.
                // With a configured server the field is left empty, and ConfirmChangesAsync then
                // skips server validation under the same condition.
                if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                {
                    string server = await DataManagerComp.Instance.EsAuthManager.GetAuthServerAsync().ConfigureAwait(false);

                    if (serverUrlInputField != null && !string.IsNullOrEmpty(server))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            serverUrlInputField.InputText = server;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            serverUrlInputField.InputText = @"https://";
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures to read stored values are only reported to App Center, and the form
                // stays usable with empty fields.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Validation appends one localized line per problem to errorDialogText, so several
        /// problems are reported together. For example, an empty username and an empty mail produce
        /// two lines and no server call is made. Only an empty errorDialogText lets the request
        /// proceed.
        /// </summary>
        private async void ConfirmChangesAsync()
        {
            string strResult = string.Empty;
            string errorDialogText = string.Empty;

            bool result = false;

            try
            {
                ProgressDialogConfig progressDialogConfig = new ProgressDialogConfig()
                .SetTitle(AppResources.NoticePasswordReset)
                .SetIsDeterministic(false)
                .SetAutoShow(false)
                .SetMaskType(MaskType.Gradient);
                // AutoShow is false, so the dialog is created hidden and shown explicitly on the
                // next line.
                profileImageWaitingDialog = UserDialogs.Instance.Progress(progressDialogConfig);
                profileImageWaitingDialog.Show();

                string user = usernameInputField?.InputText;
                string mail = mailInputField?.InputText;
                string serverUrl = serverUrlInputField?.InputText;

                if (string.IsNullOrEmpty(user))
                {
                    errorDialogText += AppResources.ErrorUsernameRequired + "\n";
                }

                if (string.IsNullOrEmpty(mail))
                {
                    errorDialogText += AppResources.ErrorVerificationMailRequired + "\n";
                }
                else
                {
                    try
                    {
                        // IgnoreCase lets upper-case letters pass the lower-case character
                        // classes. The 250 ms match timeout is caught below and treated like a
                        // non-matching address instead of propagating.
                        Regex emailRegex = new Regex(
                            @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                            @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                            RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

                        if (!emailRegex.IsMatch(mail))
                        {
                            errorDialogText += AppResources.ErrorInvalidMail + "\n";
                        }
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        errorDialogText += AppResources.ErrorInvalidMail + "\n";
                    }
                }

                if (string.IsNullOrEmpty(App.AppConfiguration.AppEnvironment.Server))
                {
                    if (string.IsNullOrEmpty(serverUrl))
                    {
                        errorDialogText += AppResources.ErrorServerRequired + "\n";
                    }
                    else
                    {
                        if (!serverUrl.StartsWith(@"https://"))
                        {
                            errorDialogText += AppResources.ErrorServerMustStartWith + "\n";
                        }
                        else
                        {
                            if (Uri.IsWellFormedUriString(serverUrl, UriKind.RelativeOrAbsolute) == false)
                            {
                                errorDialogText += AppResources.ErrorInvalidServer + "\n";
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(errorDialogText))
                {
                    try
                    {
                        // Inputs and buttons are locked on the UI thread while the server check
                        // and reset request run. The finally block unlocks them on every path,
                        // including the early returns below.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            confirmButton.IsEnabled = false;
                            abortButton.IsEnabled = false;
                            usernameInputField.IsEnabled = false;
                            mailInputField.IsEnabled = false;
                            serverUrlInputField.IsEnabled = false;
                        });

                        // CheckServerUrlAsync signals success with an empty or null string, and
                        // any other text is shown to the user as the error. The check receives the
                        // trimmed URL, while SendPasswordReset below receives the URL as typed.
                        strResult = await DataManagerComp.Instance.EsAuthManager.CheckServerUrlAsync(user, serverUrl?.Trim());

                        profileImageWaitingDialog.Hide();

                        if (string.IsNullOrEmpty(strResult))
                        {
                            result = await DataUiManager.Instance.SendPasswordReset(user, mail, serverUrl);
                            if (result)
                            {
                                // On success the app switches to the login page. The finally block
                                // still runs afterwards, and since result is true and both error
                                // strings are empty, it also pops this page.
                                await DisplayAlert(AppResources.change_successful, AppResources.receive_mail, AppResources.Ok);
                                (Application.Current as App).SwitchToLoginPage();
                                return;
                            }
                            else
                            {
                                await DisplayAlert(AppResources.change_not_possible, errorDialogText + "\n" + AppResources.ErrorCheckEntries, AppResources.Ok);
                                return;
                            }
                        }

                        // Reached only when the server check returned a message.
                        ShowError(strResult);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the check or from the reset request hide the overlay and
                        // are turned into alerts by HandleException. The finally block still
                        // re-enables the form.
                        profileImageWaitingDialog.Hide();
                        HandleException(ex);
                    }
                }
                else
                {
                    profileImageWaitingDialog.Hide();
                    await DisplayAlert(AppResources.change_not_possible, errorDialogText + "\n" + AppResources.ErrorCheckEntries, AppResources.Ok);
                }
            }
            finally
            {
                // Runs after every outcome. With a validation error, errorDialogText is non-empty,
                // so the form is unlocked and the block returns. A server-check message sets
                // strResult and gives the same result. A refused reset leaves result false, so
                // there is no navigation. A sent reset sets result true, which leads to PopAsync.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    confirmButton.IsEnabled = true;
                    abortButton.IsEnabled = true;
                    usernameInputField.IsEnabled = true;
                    mailInputField.IsEnabled = true;
                    serverUrlInputField.IsEnabled = true;

                    if (!string.IsNullOrEmpty(strResult) || !string.IsNullOrEmpty(errorDialogText)) return;

                    if (result)
                    {
                        await Navigation.PopAsync(true);
                    }
                });
            }
        }

        /// <summary>
        /// Callers do not wait for the alert because the method is async void. An exception from
        /// DisplayAlert is reported to App Center instead of escaping.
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
        /// Maps known exception types to localized alerts, most of them with a code in parentheses.
        /// IgnoreException and esUnauthorizedAccessException produce no alert. The same holds for
        /// any type not listed and for an esWsCallException without an inner exception.
        /// </summary>
        private void HandleException(Exception ex)
        {
            if (ex == null) return;

            if (!(ex is IgnoreException))
            {
                // For response exceptions, the inner-exception check and the message check are
                // independent, so one exception can raise two alerts.
                if (ex is esWsResponseException)
                {
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException is System.Net.Http.HttpRequestException exception)
                        {
                            if (exception.Message.Equals("500 (Internal Server Error)"))
                            {
                                ShowError(AppResources.ErrorInvalidServer + "\n\n" + AppResources.ErrorCheckEntries + "\n\n" + "(E1009)");
                            }
                            else
                            {
                                ShowError(AppResources.ErrorInvalidServer + "\n\n" + AppResources.ErrorCheckEntries + "\n\n" + "(E1009)");
                            }
                        }
                    }
                    // Compares the message ordinally against a fixed key rather than against
                    // localized text.
                    if (string.Equals(ex.Message, "functionality_not_yet_supported"))
                    {
                        ShowError(AppResources.functionality_not_yet_supported + "\n\n" + AppResources.ask_your_provider);
                    }
                }
                else if (ex is esUnauthorizedAccessException)
                {
                }
                else if (ex is esNotValidLoginDataException)
                {
                    ShowError(AppResources.ErrorInvalidLoginData + "\n\n" + AppResources.ErrorCheckEntries + "\n\n" + "(E1000)");
                }
                else if (ex is esServerNotFoundException)
                {
                    ShowError(AppResources.ErrorInvalidServer + "\n\n" + AppResources.ErrorCheckEntries + "\n\n" + "(E1011)");
                }
                else if (ex is esWsCallException)
                {
                    if (ex.InnerException != null)
                    {
                        // A cancelled task and a failed HTTP request map to different codes. Any
                        // other inner exception gives the generic unknown-error text.
                        if (ex.InnerException is System.Threading.Tasks.TaskCanceledException)
                        {
                            ShowError(AppResources.ErrorInvalidServer + "\n\n" + AppResources.ErrorCheckEntries + "\n\n" + "(E1012)");
                        }
                        else if (ex.InnerException is System.Net.Http.HttpRequestException)
                        {
                            ShowError(AppResources.ErrorInvalidServer + "\n\n" + AppResources.ErrorCheckEntries + "\n\n" + "(E1011)");
                        }
                        else
                        {
                            ShowError(AppResources.ErrorUnknown);
                        }
                    }
                }
            }
        }
    }
}
