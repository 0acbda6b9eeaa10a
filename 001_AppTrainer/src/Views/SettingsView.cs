/*
 * Builds the settings tab as a scrollable accordion with four sections: profile, attachment cache,
 * information and logout. Each Get...Section method wraps row grids from the Get...Grid helpers in
 * an item from GetBaseItem. Rows either bind to the SettingsViewModel set as BindingContext
 * (cleanup switch, days box, version strings) or start an action such as navigation, cache
 * clearing, a push test or logout. Shared state ties the parts together: _contact and _contactName
 * are filled at build time and again from the "ContactChanged" message, and _usedSpace is written
 * by UpdateUsedFileSize. pushRegistrationSwitch drives remote push registration and
 * deregistration, and popupLayout keeps the latest push-test popup so size changes can resize it.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppTrainer.Controls;
using AppTrainer.DataController;
using DataReceivedEventArgs = AppTrainer.DataController.DataReceivedEventArgs;
using AppTrainer.Elements;
using AppTrainer.Elements.Buttons;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages;
using AppTrainer.Tools;
using AppTrainer.VOs;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.Accordion;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Expander;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfNumericTextBox.XForms;

namespace AppTrainer.Views
{
    public class SettingsView : TabContentView
    {
        /// <summary>
        /// Starts as a detached label and is replaced in GetContactGrid by the label actually
        /// placed in the layout. Text written before that replacement goes to this detached
        /// instance and is not shown.
        /// </summary>
        private Label _contactName = new Label();
        /// <summary>
        /// Assigned in GetUsedSpaceGrid. That runs on every platform because GetClearCacheSection
        /// is always built, even though its section is only attached on iOS.
        /// </summary>
        Label _usedSpace;
        /// <summary>
        /// Stays null until DataUiManager has a contact. ShowProfileDetails passes it as is to
        /// ProfileContentPage, so a tap before a contact loads hands that page null.
        /// </summary>
        VOs.Contact _contact = null;
        /// <summary>
        /// Handed on to the password and verification-mail pages when they are pushed.
        /// </summary>
        private readonly CustomTabbedView _parent;
        /// <summary>
        /// Holds the popup most recently created by GetPopupLayout and is null until the first push
        /// test. Each new popup overwrites it, and both SettingsView_SizeChanged and the popup's
        /// close button read this field, so they act on the latest popup only.
        /// </summary>
        SfPopupLayout popupLayout;
        /// <summary>
        /// Assigned in GetPushRegistrationGrid. SwitchButton_PropertyChanged and PushInspection
        /// read its IsOn state.
        /// </summary>
        eSSwitch pushRegistrationSwitch;

        /// <summary>
        /// Builds the whole layout eagerly in the constructor. Later refreshes only change
        /// individual labels and bindings, not the structure.
        /// </summary>
        public SettingsView(CustomTabbedView parent)
        {
            _parent = parent;
            StyleId = "settings_view";
            AutomationId = "settings_view";
            // Default margin for portrait. SettingsView_SizeChanged restores this same value when
            // an iOS device returns to portrait.
            Margin = new Thickness(Register.GlobalPadding, 0, Register.GlobalPadding, 2 * Register.GlobalPadding);
            // The view model is set before any row is built, so the SetBinding paths used later
            // (AutomaticDataCleanup, AutomaticDataCleanupAfterDays, AppVersionString and the rest)
            // resolve against it through inherited BindingContext.
            BindingContext = new ViewModels.SettingsViewModel();

            // Pages pushed from this view show an empty back-button title.
            NavigationPage.SetBackButtonTitle(this, "");

            // Any existing ContactChanged subscription for this instance is removed before adding
            // one, so OnContactChanged is registered only once per view.
            MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, "ContactChanged");
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "ContactChanged", OnContactChanged);
            // Re-evaluates the margins and the popup size whenever the view's size changes, for
            // example after a rotation.
            SizeChanged += SettingsView_SizeChanged;

            var mainGrid = new Grid
            {
                StyleId = "changeMail_grid",
                AutomationId = "changeMail_grid",
            };

            // SetAppThemeColor picks the light or dark hex value from the app configuration for
            // the current theme. The same pattern colors nearly every element in this view.
            mainGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // MultipleOrNone lets sections open and close independently. Together with IsExpanded
            // = true in GetBaseItem, every section starts open.
            var accordion = new SfAccordion
            {
                BackgroundColor = Color.Transparent,
                ExpandMode = Syncfusion.XForms.Accordion.ExpandMode.MultipleOrNone,
            };

            // All four sections are built here on every platform. Building the cache section still
            // assigns _usedSpace even where that section is never shown.
            var profile = GetProfileSection();
            var cache = GetClearCacheSection();
            var about = GetAboutSection();
            var logout = GetLogoutSection();

            accordion.Items.Add(profile);

            // The attachment-cache section is attached only on iOS. UpdateUsedFileSize also does
            // its work only on iOS.
            if(Device.RuntimePlatform == Device.iOS)
                accordion.Items.Add(cache);

            accordion.Items.Add(about);
            accordion.Items.Add(logout);

            mainGrid.Children.Add(accordion);

            // The accordion sits inside a ScrollView so that all expanded sections stay reachable
            // on small screens.
            var _scrollView = new ScrollView() { Content = mainGrid };

            Grid grid = new Grid();
            grid.Children.Add(_scrollView);

            this.Content = grid;
        }

        /// <summary>
        /// Applies margins on iOS and sizes the popup for phones. Tablets keep the popup size set
        /// in GetPopupLayout (height 300, width 400).
        /// </summary>
        void SettingsView_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // In iOS landscape the margin changes to 40/5/10/5 only on frameless non-tablet
                // devices. Other landscape devices keep whatever margin they had before.
                if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
                {
                    if (Xamarin.Forms.DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                        this.Margin = new Thickness(40, 5, 10, 5);
                }
                else
                {
                    Margin = new Thickness(Register.GlobalPadding, 0, Register.GlobalPadding, 2 * Register.GlobalPadding);
                }
            }

            // popupLayout is null until the first push test, so no sizing happens before then.
            if (popupLayout != null)
            {
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    // A phone in landscape gets a 600 wide by 300 high popup. The early return
                    // skips the portrait block below.
                    if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 300;
                        popupLayout.PopupView.WidthRequest = 600;
                        return;
                    }
                }

                // Reached by phones only in portrait, because landscape phones returned above.
                // Those phones get a 300 wide by 400 high popup.
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation != Xamarin.Essentials.DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 400;
                        popupLayout.PopupView.WidthRequest = 300;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the profile section. The contact row is always present; the password and
        /// verification-mail rows are added only when GetADAuthUser returns false. Otherwise rows 1
        /// and 2 stay empty, and their Auto height collapses them.
        /// </summary>
        AccordionItem GetProfileSection()
        {
            var accordionItem = GetBaseItem(AppResources.settings_profil);

            var grid = new Grid
            {
                RowDefinitions =
                        {
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto}
                        }
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(GetContactGrid(), 0, 0);

            if (!DataManagerComp.GetADAuthUser())
            {
                grid.Children.Add(GetPasswordGrid(), 0, 1);
                grid.Children.Add(GetVerMailGrid(), 0, 2);
            }

            accordionItem.Content = grid;

            return accordionItem;
        }

        /// <summary>
        /// Builds the cache section with four rows, top to bottom: automatic cleanup switch,
        /// cleanup-after-days box, used storage, and the clear button.
        /// </summary>
        AccordionItem GetClearCacheSection()
        {
            var accordionItem = GetBaseItem(AppResources.settings_attachments);

            var grid = new Grid
            {
                RowDefinitions =
                        {
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto}
                        }
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(GetAutomaticCacheClearingGrid(), 0, 0);
            grid.Children.Add(GetAutomaticCacheClearingAfterDaysGrid(), 0, 1);
            grid.Children.Add(GetUsedSpaceGrid(), 0, 2);
            grid.Children.Add(GetClearCacheButtonGrid(), 0, 3);

            accordionItem.Content = grid;

            return accordionItem;
        }

        /// <summary>
        /// Builds the information section. It starts with four Auto rows for app version, API
        /// version, push registration and about.
        /// </summary>
        AccordionItem GetAboutSection()
        {
            var accordionItem = GetBaseItem(AppResources.settings_information_and_more);

            var grid = new Grid
            {
                RowDefinitions =
                        {
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto}
                        }
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(GetAppVersionGrid(), 0, 0);
            grid.Children.Add(GetApiVersionGrid(), 0, 1);
            grid.Children.Add(GetPushRegistrationGrid(), 0, 2);

            // The push test row appears only when CurrentApiVersion is at least 2030. With 2029
            // the about link sits in row 3; with 2030 the push test takes row 3 and the about link
            // moves to row 4.
            if(Helpers.Settings.CurrentApiVersion >= 2030)
            {
                grid.Children.Add(GetPushInspectionGrid(), 0, 3);
                // Adds the fifth Auto row for the about link, because the initializer declared
                // only four.
                grid.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
                grid.Children.Add(GetAboutGrid(), 0, 4);
            }
            else
            {
                grid.Children.Add(GetAboutGrid(), 0, 3);
            }

            accordionItem.Content = grid;

            return accordionItem;
        }

        /// <summary>
        /// Builds the logout section, which has one row holding the logout button.
        /// </summary>
        AccordionItem GetLogoutSection()
        {
            var accordionItem = GetBaseItem(AppResources.Logout);

            var grid = new Grid
            {
                RowDefinitions =
                        {
                            new RowDefinition{Height = GridLength.Auto}
                        }
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(GetLogoutGrid(), 0, 0);

            accordionItem.Content = grid;

            return accordionItem;
        }

        /// <summary>
        /// Wraps a section in an accordion item whose header text is the label upper-cased and
        /// which starts expanded. Both the header background and the expand icon color use
        /// Background.Main.
        /// </summary>
        AccordionItem GetBaseItem(string label)
        {
            var item = new AccordionItem
            {
                Header = GetHeaderGrid(label.ToUpper()),
                IsExpanded = true,
            };

            item.SetAppThemeColor(AccordionItem.HeaderBackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            item.SetAppThemeColor(AccordionItem.IconColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            return item;
        }

        /// <summary>
        /// Builds the header as a single-line label, truncated at the tail and aligned to the
        /// bottom, with a transparent background so the item's header color shows through.
        /// </summary>
        Grid GetHeaderGrid(string label)
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0, 0, 5),
                BackgroundColor = Color.Transparent,
            };

            var _label = new Label
            {
                Text = label,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 15, 0, 5),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            _label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(_label);

            return grid;
        }

        /// <summary>
        /// Builds the contact row: the name on the left and a chevron on the right. A separator row
        /// is added only when the user is not an AD user; AD users instead get a top margin of 10
        /// in place of 5.
        /// </summary>
        Grid GetContactGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_contact_grid",
                AutomationId = "settings_contact_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            if (!DataManagerComp.GetADAuthUser())
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            else
                grid.Margin = new Thickness(15, 10, 10, 0);

            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            innerGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Replaces the field's detached label with the one placed in the layout. It shows
            // settings_no_name until a contact with a display name is known.
            _contactName = new Label
            {
                Text = AppResources.settings_no_name,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "settings_contact_name",
                AutomationId = "settings_contact_name"
            };

            _contactName.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // When a contact is already loaded, it is cached in _contact for ShowProfileDetails
            // and its Displayname is shown at once, without waiting for a ContactChanged message.
            if (DataUiManager.Instance.Contact != null)
            {
                _contact = DataUiManager.Instance.Contact;

                _contactName.Text = _contact.Displayname;
            }

            // The chevron is 16 units square on phones and 32 on every other idiom.
            var chevron = new Image
            {
                StyleId = "settings_contact_chevron",
                AutomationId = "settings_contact_chevron",
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = Device.Idiom == TargetIdiom.Phone ? 16 : 32,
                WidthRequest = Device.Idiom == TargetIdiom.Phone ? 16 : 32,
                Margin = new Thickness(0, 5, 0, 0)
            } ;


            // The same chevron icon is used for both light and dark themes.
            chevron.SetOnAppTheme<FileImageSource>(Image.SourceProperty,
                                App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name,
                                App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name);

            innerGrid.Children.Add(_contactName);
            innerGrid.Children.Add(chevron);

            grid.Children.Add(innerGrid, 0, 0);

            if (!DataManagerComp.GetADAuthUser())
            {
                // The separator is only needed when the password and mail rows follow; AD users
                // have no further rows in this section.
                var separator = new BoxView
                {
                    StyleId = "settings_contact_separator",
                    AutomationId = "settings_contact_separator",
                    Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                    HeightRequest = 1,
                    Opacity = .75,
                    Margin = new Thickness(0, 4, 0, 0)
                };

                separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

                grid.Children.Add(separator, 0, 1);
            }


            // This row has no button, so this tap recognizer on the whole grid is its only way to
            // open the profile details.
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                ShowProfileDetails();
            };

            grid.GestureRecognizers.Add(tgr);

            return grid;
        }
        /// <summary>
        /// Builds the password row. The button's Command and a tap recognizer on the enclosing grid
        /// both call ShowSetPassword, so taps on the row outside the button also navigate.
        /// </summary>
        Grid GetPasswordGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_password_grid",
                AutomationId = "settings_password_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new eSDefaultListButton
            {
                Text = AppResources.change_password,
                Margin = new Thickness(0, 8, 0, 4),

                StyleIdSuffix = "password",

                Command = new Command(() =>
                {
                    ShowSetPassword();
                })
            };

            grid.Children.Add(label, 0, 0);

            var separator = new BoxView
            {
                StyleId = "settings_password_separator",
                AutomationId = "settings_password_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 3, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                ShowSetPassword();
            };

            grid.GestureRecognizers.Add(tgr);

            return grid;
        }
        /// <summary>
        /// Builds the verification-mail row. As with the password row, both the button command and
        /// a grid tap call ShowSetVerMail.
        /// </summary>
        Grid GetVerMailGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_mail_grid",
                AutomationId = "settings_mail_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new eSDefaultListButton
            {
                Text = AppResources.change_verification_mail,
                Margin = new Thickness(0, 12, 0, 12),

                StyleIdSuffix = "verMail",

                Command = new Command(() =>
                {
                    ShowSetVerMail();
                })
            };

            // On Android the button uses a tighter 6/8 vertical margin in place of 12/12.
            if (Device.RuntimePlatform == Device.Android)
                label.Margin = new Thickness(0, 6, 0, 8);

            grid.Children.Add(label, 0, 0);

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                ShowSetVerMail();
            };

            grid.GestureRecognizers.Add(tgr);

            return grid;
        }
        /// <summary>
        /// Builds the row for the automatic-cleanup switch, followed by a separator.
        /// </summary>
        Grid GetAutomaticCacheClearingGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_automatic_cache_clearing_grid",
                AutomationId = "settings_automatic_cache_clearing_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            innerGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new Label
            {
                Text = AppResources.settings_automatic_cleanup,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 100, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "settings_automatic_cache_clearing_label",
                AutomationId = "settings_automatic_cache_clearing_label",
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var swit = new eSSwitch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 6),

                StyleIdSuffix = "automatic_cache_clearing"
            };

            // Binds the inner SfSwitch to AutomaticDataCleanup. The days box binds its IsEnabled
            // to the same property, so turning this switch off disables that box.
            swit.SwitchButton.SetBinding(SfSwitch.IsOnProperty, "AutomaticDataCleanup");

            // On iOS a negative right margin of 10 pulls the switch further toward the edge.
            if (Device.RuntimePlatform == Device.iOS)
                swit.Margin = new Thickness(0, 0, -10, 0);

            innerGrid.Children.Add(label);
            innerGrid.Children.Add(swit);

            grid.Children.Add(innerGrid, 0, 0);

            var separator = new BoxView
            {
                StyleId = "settings_automatic_cache_clearing_separator",
                AutomationId = "settings_automatic_cache_clearing_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 4, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            return grid;
        }
        /// <summary>
        /// Builds the cleanup-after-days row. The number box gets a fixed 135-unit column and the
        /// label takes the remaining width.
        /// </summary>
        Grid GetAutomaticCacheClearingAfterDaysGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_automatic_cache_clearing_after_days_grid",
                AutomationId = "settings_automatic_cache_clearing_after_days_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 135 }
                }
            };

            innerGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new Label
            {
                Text = AppResources.settings_by_days,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "settings_automatic_cache_clearing_after_days_label",
                AutomationId = "settings_automatic_cache_clearing_after_days_label",
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The number box accepts whole numbers only (no decimal digits) within Minimum 1 and
            // Maximum 365, and may be cleared to null. Parsing uses the culture returned by
            // ILocale.
            var entry = new SfNumericTextBox
            {
                MaximumNumberDecimalDigits = 0,
                AllowNull = true,
                Minimum = 1,
                Maximum = 365,
                ReturnType = ReturnType.Default,
                SelectAllOnFocus = false,
                BorderColor = Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                WidthRequest = 100,
                TextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 3, 0, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Culture = DependencyService.Get<ILocale>().GetCurrentCultureInfo(),
                ParserMode = Syncfusion.SfNumericTextBox.XForms.Parsers.Decimal
            };

            entry.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Value, enabled state and text color all come from the view model. The color can
            // therefore change with the cleanup switch through AutomaticDataCleanupTextColor.
            entry.SetBinding(SfNumericTextBox.ValueProperty, "AutomaticDataCleanupAfterDays");
            entry.SetBinding(IsEnabledProperty, "AutomaticDataCleanup");
            entry.SetBinding(SfNumericTextBox.TextColorProperty, "AutomaticDataCleanupTextColor");

            innerGrid.Children.Add(label, 0, 0);
            innerGrid.Children.Add(entry, 1, 0);

            grid.Children.Add(innerGrid, 0, 0);

            var separator = new BoxView
            {
                StyleId = "settings_automatic_cache_clearing_after_days_separator",
                AutomationId = "settings_automatic_cache_clearing_after_days_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 4, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            return grid;
        }
        /// <summary>
        /// Builds the used-storage row. _usedSpace shows "0 B" until UpdateUsedFileSize writes a
        /// computed size, which happens only on iOS.
        /// </summary>
        Grid GetUsedSpaceGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_used_space_grid",
                AutomationId = "settings_used_space_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                { 
                     new RowDefinition{Height = GridLength.Auto},
                     new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            innerGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new Label
            {
                Text = AppResources.settings_currently_used_storage_space,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 100, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "settings_used_space_label",
                AutomationId = "settings_used_space_label",
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Stored in the field so that UpdateUsedFileSize can rewrite its text later from the
            // main thread.
            _usedSpace = new Label
            {
                StyleId = "settings_used_space_entry",
                AutomationId = "settings_used_space_entry",
                Text = "0 B",
                Margin = new Thickness(0, 3, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            _usedSpace.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            innerGrid.Children.Add(label);
            innerGrid.Children.Add(_usedSpace);

            grid.Children.Add(innerGrid, 0, 0);

            var separator = new BoxView
            {
                StyleId = "settings_used_space_separator",
                AutomationId = "settings_used_space_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 4, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            return grid;
        }
        /// <summary>
        /// Builds the clear-cache row. The button command and a grid tap both start
        /// ClearCacheAsync.
        /// </summary>
        Grid GetClearCacheButtonGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_clear_cache_button_grid",
                AutomationId = "settings_clear_cache_button_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new eSDefaultListButton
            {
                Text = AppResources.settings_free_storage_space,
                Margin = new Thickness(0, 12, 0, 12),

                StyleIdSuffix = "clearCache",

                Command = new Command(() =>
                {
                    // ClearCacheAsync is async void, so this returns immediately. Its errors are
                    // caught and tracked inside that method.
                    ClearCacheAsync();
                })
            };

            grid.Children.Add(label);

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                ClearCacheAsync();
            };

            grid.GestureRecognizers.Add(tgr);

            return grid;
        }

        /// <summary>
        /// Builds the about row. The button command and a grid tap both push AboutPage.
        /// </summary>
        Grid GetAboutGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_about_grid",
                AutomationId = "settings_about_grid",
                Padding = new Thickness(0),
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new eSDefaultListButton
            {
                Text = AppResources.settings_about_this_app,
                Margin = new Thickness(0, 12, 0, 12),

                StyleIdSuffix = "about",

                Command = new Command(() =>
                {
                    ShowAbout();
                })
            };

            // On Android the button uses a 6/8 vertical margin in place of 12/12.
            if (Device.RuntimePlatform == Device.Android)
                label.Margin = new Thickness(0, 6, 0, 8);

            grid.Children.Add(label);

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                ShowAbout();
            };

            grid.GestureRecognizers.Add(tgr);

            return grid;
        }
        /// <summary>
        /// Builds the app-version row. The value label is bound to AppVersionString, and its
        /// initial "0" is replaced by the binding.
        /// </summary>
        Grid GetAppVersionGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_app_version_grid",
                AutomationId = "settings_app_version_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                }
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            innerGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new Label
            {
                Text = AppResources.settings_app_version,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 250, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "settings_app_version_label",
                AutomationId = "settings_app_version_label",
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            if(Device.RuntimePlatform == Device.Android)
                label.Margin = new Thickness(0, 3, 150, 0);

            var entry = new Label
            {
                StyleId = "settings_app_version_entry",
                AutomationId = "settings_app_version_entry",
                Text = "0",
                Margin = new Thickness(0, 3, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            entry.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            entry.SetBinding(Label.TextProperty, "AppVersionString");

            innerGrid.Children.Add(label);
            innerGrid.Children.Add(entry);

            grid.Children.Add(innerGrid, 0, 0);

            var separator = new BoxView
            {
                StyleId = "settings_app_version_separator",
                AutomationId = "settings_app_version_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 4, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            return grid;
        }
        /// <summary>
        /// Builds the API-version row, which follows the app-version layout. Its value is bound to
        /// ApiVersionString, and the caption's right margin is 200, or 100 on Android.
        /// </summary>
        Grid GetApiVersionGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_api_version_grid",
                AutomationId = "settings_api_version_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 4, 0, 4),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            innerGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new Label
            {
                Text = AppResources.settings_api_version,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 200, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "settings_api_version_label",
                AutomationId = "settings_api_version_label",
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            if (Device.RuntimePlatform == Device.Android)
                label.Margin = new Thickness(0, 3, 100, 0);

            var entry = new Label
            {
                StyleId = "settings_api_version_entry",
                AutomationId = "settings_api_version_entry",
                Text = "0",
                Margin = new Thickness(0, 3, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            entry.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            entry.SetBinding(Label.TextProperty, "ApiVersionString");

            innerGrid.Children.Add(label);
            innerGrid.Children.Add(entry);

            grid.Children.Add(innerGrid, 0, 0);

            var separator = new BoxView
            {
                StyleId = "settings_api_version_separator",
                AutomationId = "settings_api_version_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 4, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            return grid;
        }

        /// <summary>
        /// Builds the push-notification row with a switch whose changes register or deregister this
        /// device remotely through SwitchButton_PropertyChanged.
        /// </summary>
        Grid GetPushRegistrationGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_push_registration_grid",
                AutomationId = "settings_push_registration_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            innerGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new Label
            {
                Text = AppResources.notifications,
                TextColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 100, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "settings_push_registration_label",
                AutomationId = "settings_push_registration_label",
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The theme binding overrides the fixed light-mode TextColor from the initializer
            // whenever the theme applies.
            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            pushRegistrationSwitch = new eSSwitch
            {
                StyleIdSuffix = "push_registration",

                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 6)
            };

            if (Device.RuntimePlatform == Device.iOS)
                pushRegistrationSwitch.Margin = new Thickness(0, 0, -10, 0);

            // The initial state comes from DataUiManager.Instance.PushBehavior. It is set before
            // the PropertyChanged handler is attached, so seeding the switch sends no registration
            // request.
            pushRegistrationSwitch.IsOn = DataUiManager.Instance.PushBehavior;
            pushRegistrationSwitch.SwitchButton.PropertyChanged += SwitchButton_PropertyChanged;

            innerGrid.Children.Add(label);
            innerGrid.Children.Add(pushRegistrationSwitch);

            grid.Children.Add(innerGrid, 0, 0);

            var separator = new BoxView
            {
                StyleId = "settings_push_registration_separator",
                AutomationId = "settings_push_registration_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 4, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            return grid;
        }

        /// <summary>
        /// Builds the push-test row, shown only for API versions of 2030 and above. The button
        /// command and a grid tap both run PushInspection.
        /// </summary>
        Grid GetPushInspectionGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_pushinspection_grid",
                AutomationId = "settings_pushinspection_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new eSDefaultListButton
            {
                Text = AppResources.TestPush,
                Margin = new Thickness(0, 8, 0, 4),

                StyleIdSuffix = "inspection",

                Command = new Command(() =>
                {
                    PushInspection();
                })
            };

            grid.Children.Add(label, 0, 0);

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                PushInspection();
            };

            grid.GestureRecognizers.Add(tgr);

            var separator = new BoxView
            {
                StyleId = "settings_password_separator",
                AutomationId = "settings_password_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = .75,
                Margin = new Thickness(0, 3, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            grid.Children.Add(separator, 0, 1);

            return grid;
        }

        /// <summary>
        /// Runs only for IsOn changes and ignores every other property change. It is async void, so
        /// an exception is caught here and sent to Crashes.TrackError rather than surfacing to the
        /// caller.
        /// </summary>
        async void SwitchButton_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SfSwitch.IsOnProperty.PropertyName)
            {
                try
                {
                    bool result;
                    // The branch follows the switch state at the time of the event: on calls
                    // RegisterRemote, off calls DeregisterRemote. Both return false on any failure
                    // and do not throw.
                    if (pushRegistrationSwitch.IsOn)
                    {
                        result = await RegisterRemote();
                    }
                    else
                    {
                        result = await DeregisterRemote();
                    }

                    // When registration or deregistration fails, the switch is forced off. Setting
                    // IsOn to false re-enters this handler and sends a deregistration, and the
                    // branch that follows sends one again for the switch that is now off.
                    // Changes to this block need care so the two requests do not undo each other.
                    if (!result)
                    {
                        pushRegistrationSwitch.IsOn = false;
                        
                        if (pushRegistrationSwitch.IsOn)
                            await RegisterRemote();
                        else
                            await DeregisterRemote();
                    }
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Sends the stored push token to the server. It returns true only when a non-empty token
        /// exists and SendPushRegistration reports success; a missing token returns false without
        /// contacting the server.
        /// </summary>
        async Task<bool> RegisterRemote()
        {
            try
            {
                // Reads "trainer_push_token" from the UserAccount cache. Catch turns any read
                // error, including a missing key, into an empty string so the check below handles
                // it.
                var token = await Akavache.JsonSerializationMixin.GetObject<string>(Akavache.BlobCache.UserAccount, "trainer_push_token")
                                .Catch(Observable.Return(string.Empty));

                if (!string.IsNullOrEmpty(token))
                {
                    // ConfigureAwait(false) lets the remaining work, including the settings write
                    // and the cache insert, continue off the UI thread.
                    bool success = await DataUiManager.Instance.SendPushRegistration(token).ConfigureAwait(false);

                    Debug.WriteLine(string.Format("Sending push token: {0}", success ? "success" : "unauthorized or no network connection"));

                    if (success)
                    {
                        // After a successful registration this sets Settings.PushBehavior to true
                        // and writes true under "token_sent".
                        Helpers.Settings.PushBehavior = true;

                        await Akavache.JsonSerializationMixin.InsertObject<bool>(Akavache.BlobCache.UserAccount, "token_sent", true);
                    }

                    return success;
                }

                return false;
            }
            catch (Exception)
            {
                // Every exception, whether from the cache, the network call or the insert, becomes
                // a false result, which makes the caller force the switch off.
                return false;
            }
        }
        /// <summary>
        /// Mirrors RegisterRemote but calls SendPushDeregistration. On success it sets
        /// Settings.PushBehavior to false and also writes true under "token_sent"; a missing token
        /// or any exception yields false.
        /// </summary>
        async Task<bool> DeregisterRemote()
        {
            try
            {
                var token = await Akavache.JsonSerializationMixin.GetObject<string>(Akavache.BlobCache.UserAccount, "trainer_push_token")
                                .Catch(Observable.Return(string.Empty));

                if (!string.IsNullOrEmpty(token))
                {
                    bool success = await DataUiManager.Instance.SendPushDeregistration(token).ConfigureAwait(false);

                    Debug.WriteLine(string.Format("Sending push token: {0}", success ? "success" : "unauthorized or no network connection"));

                    if (success)
                    {
                        Helpers.Settings.PushBehavior = false;

                        await Akavache.JsonSerializationMixin.InsertObject<bool>(Akavache.BlobCache.UserAccount, "token_sent", true);
                    }

                    return success;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the logout row. The eSDangerButton command and a grid tap both call Logout.
        /// </summary>
        Grid GetLogoutGrid()
        {
            var grid = new Grid
            {
                StyleId = "settings_logout_grid",
                AutomationId = "settings_logout_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                },
            };

            grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var label = new eSDangerButton
            {
                Text = AppResources.Logout,
                Margin = new Thickness(0, 14, 0, 10),
                Command = new Command(() =>
                {
                    Logout();
                })
            };

            grid.Children.Add(label);

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                Logout();
            };

            grid.GestureRecognizers.Add(tgr);

            return grid;
        }

        /// <summary>
        /// Pushes the profile page with the cached contact, which may be null. PushAsync is not
        /// awaited, so the method returns as soon as navigation starts.
        /// </summary>
        void ShowProfileDetails()
        {
            this.Navigation.PushAsync(new ProfileContentPage(_contact));
        }

        /// <summary>
        /// Pushes the change-password page, passing the owning tab view. The push is not awaited.
        /// </summary>
        void ShowSetPassword()
        {
            this.Navigation.PushAsync(new ChangePasswordPage(_parent));
        }

        /// <summary>
        /// Pushes the change-mail page, passing the owning tab view. The push is not awaited.
        /// </summary>
        void ShowSetVerMail()
        {
            this.Navigation.PushAsync(new ChangeMailPage(_parent));
        }

        /// <summary>
        /// Pushes the about page. The push is not awaited.
        /// </summary>
        void ShowAbout()
        {
            this.Navigation.PushAsync(new AboutPage());
        }

        /// <summary>
        /// Runs the push test. It shows an indeterminate progress dialog and fetches the server
        /// inspection code. For certain codes or an empty result it adds local checks, then shows a
        /// popup whose message is chosen from the final code string.
        /// </summary>
        async void PushInspection()
        {
            // The progress dialog is created with auto-show off and no mask, then shown explicitly
            // below. It is hidden again before the popup appears.
            ProgressDialogConfig pushInspectionWaiting = new ProgressDialogConfig()
                .SetTitle(AppResources.TestPush + "... ")
                .SetIsDeterministic(false)
                .SetAutoShow(false)
                .SetMaskType(Acr.UserDialogs.MaskType.None);

            var pushInspectionWaitingDialog = Acr.UserDialogs.UserDialogs.Instance.Progress(pushInspectionWaiting);

            pushInspectionWaitingDialog.Show();

            string result = null;
            try
            {
                result = await DataUiManager.Instance.GetPushInspectionAsync(false);

                // Local checks run only when the server answer is exactly E2008, E2009 or E2103,
                // or is empty. Any other code goes straight to popup selection unchanged.
                if (string.Equals(result, "E2008") || string.Equals(result, "E2009") || string.Equals(result, "E2103") || string.IsNullOrEmpty(result))
                {
                    if (pushRegistrationSwitch.IsOn)
                    {
                        // With the switch on and the device registered for notifications, a test
                        // push is sent. A non-empty reply is appended after ", ", or replaces an
                        // empty result.
                        if (DependencyService.Get<INotifications>().registeredForNotifications())
                        {
                            string pushTestResult = await DataUiManager.Instance.SendTestPushAsync();

                            if (!string.IsNullOrEmpty(pushTestResult))
                                result = string.IsNullOrEmpty(result) ? pushTestResult : result + ", " + pushTestResult;
                        }
                        else
                        {
                            // With the switch on but the device not registered, E2105 is appended.
                            // For example, "E2008" becomes "E2008, E2105", and an empty result
                            // becomes "E2105".
                            result = string.IsNullOrEmpty(result) ? "E2105" : result + ", E2105";
                        }
                    }
                    else
                    {
                        // With the switch off, E2104 is appended. For example, "E2103" becomes
                        // "E2103, E2104".
                        result = string.IsNullOrEmpty(result) ? "E2104" : result + ", E2104";
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including one from SendTestPushAsync, discards the codes gathered
                // so far and leaves exactly "E2100".
                result = "E2100";
            }
            
            pushInspectionWaitingDialog.Hide();

            // Branches are tested in order and the first match wins, using substring checks on the
            // possibly comma-joined string. For example, "E2008, E2105" misses every branch before
            // the E2105 check and shows ErrorPushF5.
            if (result.Contains("E2001") || result.Contains("E2002") || result.Contains("E2003") || result.Contains("E2004") ||
                result.Contains("E2005") || result.Contains("E2006") || result.Contains("E2007") || result.Contains("E2010"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF1 + "\n\n(" + result + ")").Show(false);
            }
            else if (result.Contains("E2102"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF2 + "\n\n(" + result + ")").Show(false);
            }
            else if (result.Contains("E2103") && result.Contains("E2104"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF3 + "\n\n(" + result + ")").Show(false);
            }
            else if (result.Contains("E2103"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF2 + "\n\n(" + result + ")").Show(false);
            }
            else if (result.Contains("E2011"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF4 + "\n\n(" + result + ")").Show(false);
            }
            else if (result.Contains("E2104"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF3 + "\n\n(" + result + ")").Show(false);
            }
            else if (result.Contains("E2105"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF5 + "\n\n(" + result + ")").Show(false);
            }
            else if (result.Contains("E2106"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF4 + "\n\n(" + result + ")").Show(false);
            }
            else if (string.Equals(result, "E2100"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF6 + "\n\n(" + result + ")").Show(false);
            }
            else if (string.Equals(result, "E2008") || string.Equals(result, "E2009"))
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF7 + "\n\n(" + result + ")").Show(false);
            }
            else if (string.IsNullOrEmpty(result)){
                GetPopupLayout(AppResources.TestPushPopupTitle, AppResources.ErrorPushF8).Show(false);
            }
            else
            {
                GetPopupLayout(AppResources.TestPushPopupTitle, "(" + result + ")").Show(false);
            }
        }

        /// <summary>
        /// Creates a new popup on every call and stores it in popupLayout so that
        /// SettingsView_SizeChanged can resize it. Height starts at 300; tablets get width 400,
        /// while phone sizes are only set by SettingsView_SizeChanged.
        /// </summary>
        SfPopupLayout GetPopupLayout(string headerText, string contentText)
        {
            popupLayout = new SfPopupLayout() { PopupView = { HeightRequest = 300 } };

            if (Device.Idiom == TargetIdiom.Tablet)
                popupLayout.PopupView.WidthRequest = 400;

            var headerExtra = DependencyService.Get<IDeviceSettings>().SizeCategory();

            // Header height grows by 10 for each SizeCategory step above 3. For example, category
            // 5 gives 45 + 2 * 10 = 65, and category 2 gives 45 + 0 = 45.
            popupLayout.PopupView.HeaderHeight = 45 + Math.Max(headerExtra - 3, 0) * 10;

            // The footer and the built-in close button are hidden. The header template below
            // supplies its own close button instead.
            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowHeader = true;
            popupLayout.PopupView.ShowCloseButton = false;
            popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

            popupLayout.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayout.PopupView.AnimationMode = AnimationMode.None;

            // The header template puts the bold title in the star column and an eSCloseButton in
            // the Auto column.
            var header = new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(15, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Auto }
                        }
                };

                grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var label = new Label
                {
                    StyleId = "settings_popup_header",
                    AutomationId = "settings_popup_header",

                    Text = headerText,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // On iOS the title sits at a top margin of 13 with no right margin.
                if (Device.RuntimePlatform == Device.iOS)
                    label.Margin = new Thickness(0, 13, 0, 0);

                var closeButton = new eSCloseButton
                {
                    Command = new Command(() =>
                    {
                        // Reads the popupLayout field when the button is tapped, so it dismisses
                        // whichever popup was created most recently.
                        popupLayout.Dismiss();
                    }),
                    Margin = new Thickness(0, 5, 0, 0)
                };

                grid.Children.Add(label, 0, 0);
                grid.Children.Add(closeButton, 1, 0);

                return grid;
            });

            popupLayout.PopupView.HeaderTemplate = header;

            // The message label is wrapped in a ScrollView so that long texts stay readable inside
            // the fixed-height popup.
            var content = new DataTemplate(() =>
            {
                var label = new Label
                {
                    StyleId = "settings_popup_item",
                    AutomationId = "settings_popup_item",

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    Text = contentText
                };

                label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                var scrollView = new ScrollView() { VerticalOptions = LayoutOptions.Start, Content = label };

                var grid = new Grid
                {
                    Padding = new Thickness(15, 10, 15, 15),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center
                };

                grid.SetAppThemeColor(Grid.BackgroundColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                grid.Children.Add(scrollView);

                return grid;
            });

            popupLayout.PopupView.ContentTemplate = content;

            // Returned unshown. Callers in PushInspection call Show(false) on it.
            return popupLayout;
        }

        /// <summary>
        /// Logout is handled elsewhere: this only broadcasts a MessagingCenter message with
        /// Application.Current as sender, the localized AppResources.Logout string as the message
        /// name and true as its argument. Receivers must subscribe under that same string.
        /// </summary>
        public void Logout()
        {
            try
            {
                // Exceptions thrown while sending the message are tracked with Crashes.TrackError
                // and not rethrown.
                MessagingCenter.Send(Xamarin.Forms.Application.Current, AppResources.Logout, true);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Calls DeleteOldFiles(0) on a thread-pool thread and shows a success or failure toast
        /// depending on its boolean result. It is async void, so failures are only tracked with
        /// Crashes.TrackError.
        /// </summary>
        async void ClearCacheAsync()
        {
            try
            {
                await Task.Run(() => 
                { 
                    if (DependencyService.Get<IFileStorage>().DeleteOldFiles(0))
                    {
                        // Recomputes the displayed size after a successful delete.
                        // UpdateUsedFileSize marshals its own label update to the main thread, so
                        // calling it from this background task is allowed.
                        UpdateUsedFileSize();

                        // The toasts are shown through BeginInvokeOnMainThread because this code
                        // runs inside Task.Run.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessage>().ShortAlert(AppResources.settings_cleanup_success);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessage>().ShortAlert(AppResources.settings_cleanup_fail);
                        });
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// On iOS, adds up the Value of every entry returned by GetFilesInfo and shows the total
        /// through StringHelper.BytesToString. For example, entries of 1024 and 2048 give 3072. A
        /// null collection gives 0. Other platforms leave the label untouched.
        /// </summary>
        void UpdateUsedFileSize()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                long fileSize = 0;
                var files = DependencyService.Get<IFileStorage>().GetFilesInfo();
                if (files != null)
                {
                    foreach (var file in files)
                    {
                        fileSize += file.Value;
                    }
                }

                // The label is updated on the main thread because callers include the background
                // task in ClearCacheAsync.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _usedSpace.Text = StringHelper.BytesToString(fileSize);
                });
            }
        }

        /// <summary>
        /// Handles only complete ContactChanged events with a non-null contact. In every other case
        /// the previous _contact and the displayed name stay as they were.
        /// </summary>
        void OnContactChanged(DataUiManager dataManager, DataReceivedEventArgs args)
        {
            if (args.IsComplete)
            {
                if (DataUiManager.Instance.Contact != null)
                {
                    _contact = DataUiManager.Instance.Contact;

                    // The text change is marshalled to the main thread, because the message
                    // handler runs on whatever thread sends it.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        _contactName.Text = _contact.Displayname ;
                    });
                }
            }
        }

        /// <summary>
        /// Recomputes the used size on the calling thread, then on a background task loads the
        /// profile image and afterwards starts the contact load without awaiting it. The displayed
        /// name changes only when OnContactChanged runs.
        /// </summary>
        public override void OnResume()
        {
            UpdateUsedFileSize();

            Task.Run(async () =>
            {
                await DataUiManager.Instance.LoadProfileImage();
                DataUiManager.Instance.LoadContactAsync();
            });
        }

        /// <summary>
        /// Same sequence as OnResume, but passes true to both the image load and the contact load.
        /// The background task is started and not awaited.
        /// </summary>
        public override void RefreshContent()
        {
            UpdateUsedFileSize();

            Task.Run(async () =>
            {
               await DataUiManager.Instance.LoadProfileImage(true);
               DataUiManager.Instance.LoadContactAsync(true);
            });
        }
    }
}
