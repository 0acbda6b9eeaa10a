/*
 * Builds and shows the two confirmation popups of the appointment page: one for a training's
 * status and one for a participation's status. It also builds the cancel/save button row that both
 * popups share. Each open method creates a fresh SfPopupLayout in its own field and sizes it from
 * platform, idiom, orientation and main page height. It sets the header height from the device's
 * size category, then installs header and content templates that capture title, intro, text and
 * directChange. Both content templates embed the grid from GetConfirmGrid, whose save command
 * hands directChange to ConfirmChangesAsync, while the close and cancel commands reset the shared
 * newState and segmentedControl.
 */
using System;
using System.Linq;

using AppTrainer.Elements.Buttons;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfListView.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfCalendar.XForms;
using AppTrainer.Interfaces;

namespace AppTrainer.Pages.Appointment
{
    public partial class AppointmentDetailPageEvent : ContentPage
    {
        /// <summary>
        /// Öffnet ein Popup zur Bestätigung der Änderung des Status eines Trainings
        /// </summary>
        private void OpenConfirmPopupState(string title, string intro, string text, bool directChange)
        {
            #region Tweak für die Höhe im Android-Vollbild
            // Starting height before the layout branches below. It stays in effect wherever no
            // branch overrides it, as on an Android tablet, which keeps 300 and gets no explicit
            // width.
            int heightTweakForFullscreenOnNotchDevice = Device.RuntimePlatform == Device.Android ? 300 : 305;
            #endregion

            // A new popup is created on every call and replaces the field. StaysOpen keeps it from
            // closing on an outside tap, so the header close button and the cancel button dismiss
            // it explicitly. The starting height is applied through the nested PopupView
            // initializer.
            popupLayoutState = new SfPopupLayout
            {
                StaysOpen = true,
                PopupView =
                {
                    HeightRequest = heightTweakForFullscreenOnNotchDevice,
                },
            };

            // Non-tablets are split by orientation, tablets by platform. Example: an Android phone
            // in portrait with a main page height of 820 gets 310 high and 300 wide, while the
            // same phone at 780 falls through to 270.
            if (popupLayoutState != null)
            {
                if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // Landscape on a non-tablet: Android with a main page taller than 350 gets
                    // 250, other Android gets 220 and every other platform 240. The width is 600
                    // in all landscape cases.
                    if (Application.Current.MainPage.Height > 350 && Device.RuntimePlatform == Device.Android)
                        popupLayoutState.PopupView.HeightRequest = 250;
                    else
                        popupLayoutState.PopupView.HeightRequest = Device.RuntimePlatform == Device.Android ? 220 : 240;
                    popupLayoutState.PopupView.WidthRequest = 600;
                }
                else if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    // Portrait on a non-tablet: the height threshold is 800 for Android, giving
                    // 310, and 850 for iOS, giving 305. Shorter pages get 270 on Android and 280
                    // elsewhere, and the width is 300 in every portrait case.
                    if (Application.Current.MainPage.Height > 800  && Device.RuntimePlatform == Device.Android)
                        popupLayoutState.PopupView.HeightRequest = 310;
                    else if (Application.Current.MainPage.Height > 850 && Device.RuntimePlatform == Device.iOS)
                        popupLayoutState.PopupView.HeightRequest = 305;
                    else
                        popupLayoutState.PopupView.HeightRequest = Device.RuntimePlatform == Device.Android ? 270 : 280;
                    popupLayoutState.PopupView.WidthRequest = 300;
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // Only iOS tablets get an explicit 290 by 400. Android tablets keep the 300
                    // starting height and the popup's default width.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        popupLayoutState.PopupView.HeightRequest = 290;
                        popupLayoutState.PopupView.WidthRequest = 400;
                    }
                }
            }
            //Abhängig von der Schriftart
            int sysSize = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // The header grows by 10 for each size category step above 3, and Max clamps smaller
            // categories to zero. A category of 5 gives 45 + 20 = 65, while 3 or below gives 45.
            popupLayoutState.PopupView.HeaderHeight = 45 + (Math.Max(sysSize - 3, 0) * 10);

            // The footer is hidden because the action buttons live inside the content template.
            // The built-in close button is hidden because the header template supplies its own,
            // which also resets the page state.
            popupLayoutState.PopupView.ShowFooter = false;
            popupLayoutState.PopupView.ShowHeader = true;
            popupLayoutState.PopupView.ShowCloseButton = false;

            // The overlay color follows the app theme, using the configured light and dark overlay
            // hex values, and 0.7 opacity dims the page behind the popup.
            popupLayoutState.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

            popupLayoutState.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutState.PopupView.AnimationMode = AnimationMode.None;

            // The header template is a two-column grid. The star column holds the title, which
            // takes the remaining width and truncates after one line, and the auto column holds
            // the close button at its natural size. The lambda captures title from the method
            // parameters.
            DataTemplate headerTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid()
                {
                    Padding = new Thickness(15,0,5,0),
                    Margin = new Thickness(0,0,0,0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The header background uses the primary background color of the current theme,
                // the same color the content grid and labels use.
                grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var popupHeader = new Label
                {
                    StyleId = "appointment_event_state_popup_header",
                    AutomationId = "appointment_event_state_popup_header",
                    Text = title,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                popupHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                
                // On iOS the header label gets a smaller top margin of 13 and no right margin,
                // replacing the 0,15,10,0 set above.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    popupHeader.Margin = new Thickness(0, 13, 0, 0);
                }

                // Closing from the header dismisses this popup, resets newState to 0 and sets
                // segmentedControl.SelectedIndex to -1 so no segment stays selected. This matches
                // the page-state reset in the cancel button of GetConfirmGrid.
                var closeImage = new AppTrainer.Elements.Buttons.eSCloseButton
                {
                    Command = new Command(() =>{
                        popupLayoutState.Dismiss();
                        newState = 0;
                        segmentedControl.SelectedIndex = -1;}),
                    Margin = new Thickness(0, 5, 0, 0),
                };

                grid.Children.Add(popupHeader, 0, 0);
                grid.Children.Add(closeImage, 1, 0);

                return grid;
            });

            popupLayoutState.PopupView.HeaderTemplate = headerTemplate;

            // The content is three auto rows: intro, text, then the confirm button row. Wrapping
            // it in a ScrollView lets the rows scroll when the fixed popup height is smaller than
            // their total.
            DataTemplate contentTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid()
                {
                    Padding = new Thickness(15, 20, 15, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // popupText shows intro and carries the _intro ids, while popupIntroText below
                // shows text with the _text ids. Each label is capped at four lines and truncated
                // at the tail.
                var popupText = new Label
                {
                    StyleId = "appointment_event_state_popup_intro",
                    AutomationId = "appointment_event_state_popup_intro",
                    Text = intro,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 4,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 20),
                };
                popupText.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                popupText.SetAppThemeColor(Label.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


                var popupIntroText = new Label
                {
                    StyleId = "appointment_event_state_popup_text",
                    AutomationId = "appointment_event_state_popup_text",
                    Text = text,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 4,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 20),
                    

                };
                popupIntroText.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                popupIntroText.SetAppThemeColor(Label.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // A fresh button grid is built each time the template is inflated, carrying
                // directChange into the save command. It is pinned to the end of its row.
                var buttons = GetConfirmGrid(directChange);
                buttons.VerticalOptions = LayoutOptions.End;
                // Children are placed by row index 0, 1 and 2 in the single column.
                grid.Children.Add(popupText, 0, 0);
                grid.Children.Add(popupIntroText, 0, 1);
                grid.Children.Add(buttons, 0, 2);

                return new ScrollView { Content = grid, Padding = new Thickness(0, 0, 0, 15) };

            });

            popupLayoutState.PopupView.ContentTemplate = contentTemplate;
            // Show(false) displays the popup at the requested size rather than full screen.
            // Because StaysOpen is set, it stays up until a Dismiss call.
            popupLayoutState.Show(false);
        }

        /// <summary>
        /// Öffnet ein Popup zur Bestätigung der Änderung des Status für eine Teilnahme
        /// </summary>
        private void OpenConfirmPopupParticipations(string title, string intro, string text, bool directChange)
        {
            #region Tweak für die Höhe im Android-Vollbild
            // Same starting height as the status popup. Android tablets keep it unchanged, since
            // the tablet branch below only touches iOS.
            int heightTweakForFullscreenOnNotchDevice = Device.RuntimePlatform == Device.Android ? 300 : 305;
            #endregion

            // Mirrors OpenConfirmPopupState but stores the popup in popupLayoutParticipations,
            // which the cancel command of GetConfirmGrid also dismisses.
            popupLayoutParticipations = new SfPopupLayout
            {
                StaysOpen = true,
                PopupView =
                {
                    HeightRequest = heightTweakForFullscreenOnNotchDevice,
                },
            };

            if (popupLayoutParticipations != null)
            {
                // Landscape on a non-tablet matches the status popup, except that non-Android
                // platforms get 250 instead of 240. The width is 600.
                if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (Application.Current.MainPage.Height > 350 && Device.RuntimePlatform == Device.Android)
                        popupLayoutParticipations.PopupView.HeightRequest = 250;
                    else
                        popupLayoutParticipations.PopupView.HeightRequest = Device.RuntimePlatform == Device.Android ? 220 : 250;
                    popupLayoutParticipations.PopupView.WidthRequest = 600;
                }
                else if (Device.Idiom != TargetIdiom.Tablet && DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    // Portrait heights are larger than in the status popup: 330 for Android above
                    // 800 and for iOS above 850, otherwise 290 on Android and 305 elsewhere, with
                    // a width of 300. Example: an iOS phone with a main page height of 900 gets
                    // 330.
                    if (Application.Current.MainPage.Height > 800 && Device.RuntimePlatform == Device.Android)
                        popupLayoutParticipations.PopupView.HeightRequest = 330;
                    else if (Application.Current.MainPage.Height > 850 && Device.RuntimePlatform == Device.iOS)
                        popupLayoutParticipations.PopupView.HeightRequest = 330;
                    else
                        popupLayoutParticipations.PopupView.HeightRequest = Device.RuntimePlatform == Device.Android ? 290 : 305;
                    popupLayoutParticipations.PopupView.WidthRequest = 300;
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // iOS tablets get 290 by 400, as in the status popup.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        popupLayoutParticipations.PopupView.HeightRequest = 290;
                        popupLayoutParticipations.PopupView.WidthRequest = 400;
                    }
                }
            }
            //Abhängig von der Schriftart
            int sysSize = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // Same size-category formula as the status popup: category 6 gives 45 + 30 = 75, and
            // anything at 3 or below stays at 45.
            popupLayoutParticipations.PopupView.HeaderHeight = 45 + (Math.Max(sysSize - 3, 0) * 10);

            popupLayoutParticipations.PopupView.ShowFooter = false;
            popupLayoutParticipations.PopupView.ShowHeader = true;
            popupLayoutParticipations.PopupView.ShowCloseButton = false;

            popupLayoutParticipations.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

            popupLayoutParticipations.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutParticipations.PopupView.AnimationMode = AnimationMode.None;

            // The header layout is identical to the status popup, including the reused header
            // StyleId and AutomationId values.
            DataTemplate headerTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid()
                {
                    Padding = new Thickness(15, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var popupHeader = new Label
                {
                    StyleId = "appointment_event_state_popup_header",
                    AutomationId = "appointment_event_state_popup_header",
                    Text = title,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                popupHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                if (Device.RuntimePlatform == Device.iOS)
                {
                    popupHeader.Margin = new Thickness(0, 13, 0, 0);
                }

                // Dismisses only this participation popup. newState and segmentedControl are
                // shared with the status popup and are reset the same way.
                var closeImage = new AppTrainer.Elements.Buttons.eSCloseButton
                {
                    Command = new Command(() => {
                        popupLayoutParticipations.Dismiss();
                        newState = 0;
                        segmentedControl.SelectedIndex = -1;
                    }),
                    Margin = new Thickness(0, 5, 0, 0),
                };

                grid.Children.Add(popupHeader, 0, 0);
                grid.Children.Add(closeImage, 1, 0);

                return grid;
            });

            popupLayoutParticipations.PopupView.HeaderTemplate = headerTemplate;

            // Same three-row layout as the status popup's content, scrollable inside a ScrollView
            // with 15 bottom padding.
            DataTemplate contentTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid()
                {
                    Padding = new Thickness(15, 20, 15, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var popupText = new Label
                {
                    StyleId = "appointment_event_state_popup_intro",
                    AutomationId = "appointment_event_state_popup_intro",
                    Text = intro,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 4,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 20),
                };
                popupText.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                popupText.SetAppThemeColor(Label.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


                var popupIntroText = new Label
                {
                    StyleId = "appointment_event_state_popup_text",
                    AutomationId = "appointment_event_state_popup_text",
                    Text = text,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 4,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 20),


                };
                popupIntroText.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                popupIntroText.SetAppThemeColor(Label.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // This popup's own button row. Its cancel command still dismisses both popup
                // fields, and its save command forwards this call's directChange.
                var buttons = GetConfirmGrid(directChange);
                buttons.VerticalOptions = LayoutOptions.End;
                grid.Children.Add(popupText, 0, 0);
                grid.Children.Add(popupIntroText, 0, 1);
                grid.Children.Add(buttons, 0, 2);

                return new ScrollView { Content = grid, Padding = new Thickness(0, 0, 0, 15) };

            });

            popupLayoutParticipations.PopupView.ContentTemplate = contentTemplate;

            // Displayed at its requested size rather than full screen, and it stays until
            // dismissed.
            popupLayoutParticipations.Show(false);
        }

        /// <summary>
        /// Builds the cancel/save row used by both content templates. The two ColumnDefinitions set
        /// no width, so they default to star and split the row evenly. directChange is captured by
        /// the save command and passed to ConfirmChangesAsync when tapped.
        /// </summary>
        Grid GetConfirmGrid(bool directChange)
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 30, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                    {
                        new ColumnDefinition { },
                        new ColumnDefinition { }
                    }
            };

            // On short screens with a main page height of 630 or less, the top gap shrinks from 30
            // to 10. For example, a height of 600 gives 10, and 640 keeps 30.
            if (Application.Current.MainPage.Height <= 630)
            {
                grid.Margin = new Thickness(0, 10, 0, 0);
            }

            eSAbortButton cancelButton = new eSAbortButton()
            {
                Text = Localization.AppResources.Abort,
                Command = new Command(() =>
                {
                    // The row does not know which popup hosts it, so it dismisses both fields. The
                    // ?. operator skips a field that is still null because its popup was never
                    // opened, and a field holding an earlier popup gets Dismiss as well.
                    popupLayoutState?.Dismiss();
                    popupLayoutParticipations?.Dismiss();
                    // Same reset as the header close buttons: newState back to 0 and no segment
                    // selected.
                    newState = 0;
                    segmentedControl.SelectedIndex = -1;
                })
            };

            AppTrainer.Elements.Buttons.eSDefaultButton confirmButton = new eSDefaultButton()
            { 
                Text = Localization.AppResources.save,
                Margin = new Thickness(5, 0, 0, 0),
                Command = new Command(() => {
                    // Save neither dismisses the popup nor resets newState here; the command's
                    // single statement forwards directChange to ConfirmChangesAsync.
                    ConfirmChangesAsync(directChange);
                })
            };

            // Cancel sits in the left column and save in the right, with save's left margin of 5
            // as the gap between them.
            grid.Children.Add(cancelButton, 0, 0);
            grid.Children.Add(confirmButton, 1, 0);

            return grid;
        }
    }
}
