/*
 * Builds the app's main screen: a navigation drawer whose content is a header row (menu button and
 * title) above a CustomTabbedView, and whose drawer holds a profile header, a main menu list and a
 * footer menu list. Taps on either list go through listView_ItemTapped, which highlights the entry
 * via ChangeMenuEntry and asks the tabbed view to switch content, while MessagingCenter messages
 * let other code highlight entries or start the logout flow. Header labels and the avatar are
 * filled when DataUiManager publishes ContactChanged and ProfileImageChanged. MainPage_SizeChanged
 * recomputes drawer heights, menu item size and the iOS header geometry from page height,
 * platform, orientation and the device size category.
 */
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppTrainer.DataController;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.VOs;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppTrainer.Views;
using Microsoft.AppCenter.Crashes;
using System.Reactive.Linq;
using Akavache;

namespace AppTrainer.Pages
{
    /// <summary>
    /// Root page after sign-in; every view it shows is hosted either inside the tabbed view or
    /// pushed on the navigation stack.
    /// </summary>
    public class MainPage : ContentPage
    {
        /// <summary>
        /// Receives every content switch from the menu, from push handling and from RefreshPage; it
        /// is built with a reference back to this page.
        /// </summary>
        private readonly CustomTabbedView customTabbedView;
        private readonly Syncfusion.SfNavigationDrawer.XForms.SfNavigationDrawer navigationDrawer;
        /// <summary>
        /// Both lists share listView_ItemTapped, and ChangeMenuEntry walks their
        /// DataSource.DisplayItems to recolor entries, so both must exist before any tap or menu
        /// message arrives.
        /// </summary>
        private Syncfusion.ListView.XForms.SfListView menuListView, additionalMenuListView;
        /// <summary>
        /// Each run of an item template replaces these fields, so they refer to the icon of the
        /// cell created most recently, not to every cell.
        /// </summary>
        private Image iconMenuEntry, iconAdditionalMenuEntry;
        private readonly Label labelName;
        private readonly Label labelMail;
        /// <summary>
        /// Row height shared by both menu lists; starts at 40 and is recomputed on every size
        /// change, then pushed to both lists.
        /// </summary>
        private int itemHeight = 40;
        /// <summary>
        /// Only read in the constructor for the iOS header margins, where it still holds 15; the
        /// larger values written in MainPage_SizeChanged are not read afterwards.
        /// </summary>
        private int drawerHeaderMarginTop = 15;
        /// <summary>
        /// Last contact taken from DataUiManager when a complete ContactChanged message arrives.
        /// </summary>
        private Contact _contact;
        private readonly Syncfusion.XForms.AvatarView.SfAvatarView image;
        /// <summary>
        /// Top margin for menu icons; 0 until MainPage_SizeChanged derives it on Android, and read
        /// by the item templates when each cell is created.
        /// </summary>
        private int iconMargin;
        /// <summary>
        /// Public so other code can change the header text; it starts with the Dashboard string.
        /// </summary>
        public Label title;
        private Button menuButton;
        private StackLayout layout;

        public MainPage()
        {
            // Subscribed first so the size handler runs on the first layout pass and every
            // rotation, where it sets drawer heights and item sizes that the constructor leaves at
            // defaults.
            SizeChanged += MainPage_SizeChanged;

            // SlideOnTop lets the drawer cover the content instead of pushing it aside; tablets
            // get a wider drawer just below.
            navigationDrawer = new Syncfusion.SfNavigationDrawer.XForms.SfNavigationDrawer()
            {
                DrawerWidth = 300,
                Transition = Syncfusion.SfNavigationDrawer.XForms.Transition.SlideOnTop,
                Orientation = StackOrientation.Vertical,
            };
            navigationDrawer.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                navigationDrawer.DrawerWidth = 350;
            }

            // Row 0 (Auto) holds the custom header, row 1 (Star) gives the tabbed view all
            // remaining height.
            var grid = new Grid { StyleId = "main_page_grid", AutomationId = "main_page_grid" };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // Hand-built toolbar replacing the navigation bar, which is hidden further down; its
            // colors follow the light or dark toolbar setting.
            layout = new StackLayout { StyleId = "main_page_header", AutomationId = "main_page_header", Orientation = StackOrientation.Horizontal };
            layout.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Toolbar.ToolbarBackgroundColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Toolbar.ToolbarBackgroundColor));

            // The negative left margin pulls the button toward the screen edge; on iOS the margin
            // is overwritten in MainPage_SizeChanged.
            menuButton = new Button
            {
                StyleId = "main_page_menu_button",
                AutomationId = "main_page_menu_button",
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(-24, 1, 0, 0)
            };
            // The same white menu icon is passed for both light and dark themes.
            menuButton.SetOnAppTheme<FileImageSource>(Button.ImageSourceProperty, App.AppConfiguration.AppStyle.Icons.Menu_White.Name, App.AppConfiguration.AppStyle.Icons.Menu_White.Name);
            menuButton.Clicked += menuButton_Clicked;
            // On iOS the button is centered in its slot and its exact position is then set by
            // margins in MainPage_SizeChanged.
            menuButton.HorizontalOptions = Device.RuntimePlatform == Device.iOS ? LayoutOptions.Center : LayoutOptions.Start;

            // One line with tail truncation keeps long localized titles from wrapping and pushing
            // the header taller.
            title = new Label
            {
                StyleId = "main_page_title",
                AutomationId = "main_page_title",
                VerticalTextAlignment = TextAlignment.Center,
                Text = Localization.AppResources.Dashboard,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(1, 1, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            title.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            // iOS gets its system text font, a fixed button height and a centered, expanding
            // title; the margins used there are later set in MainPage_SizeChanged.
            if (Device.RuntimePlatform == Device.iOS)
            {
                title.FontFamily = ".SFUIText-Regular";
                menuButton.HeightRequest = 25;
                title.HorizontalOptions = LayoutOptions.CenterAndExpand;
                title.Padding = new Thickness(0, 5, 0, 0);
            }

            layout.Children.Add(menuButton);
            layout.Children.Add(title);

            // Passing this page lets the tabbed view call back into it; it must exist before
            // CheckPushStart, which switches its content.
            customTabbedView = new CustomTabbedView(this);

            grid.Children.Add(layout, 0, 0);
            grid.Children.Add(customTabbedView, 0, 1);

            // From here on the drawer owns the grid; the page content is set to the drawer near
            // the end of the constructor.
            navigationDrawer.ContentView = grid;

            //Tap Gesture for NavigationDrawer header
            var headerTappedTapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            // Tapping anywhere in the drawer header opens the profile page.
            headerTappedTapGestureRecognizer.Tapped += HeaderTapped_Tapped;

            //Navigation drawer header
            var headerView = new Grid
            {
                StyleId = "main_page_menu_header", AutomationId = "main_page_menu_header",
                BackgroundColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                VerticalOptions = LayoutOptions.Center
            };
            // Header background follows the primary color of the current theme; the initializer
            // above only seeds the light value.
            headerView.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            headerView.GestureRecognizers.Add(headerTappedTapGestureRecognizer);

            // A 50 by 50 avatar with corner radius 25 renders as a circle; it shows initials until
            // a profile image arrives.
            image = new Syncfusion.XForms.AvatarView.SfAvatarView
            {
                StyleId = "main_page_profile_image",
                AutomationId = "main_page_profile_image",
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = new Thickness(30, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BorderWidth = 1,
                CornerRadius = 25
            };

            image.SetAppThemeColor(Syncfusion.XForms.AvatarView.SfAvatarView.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            image.SetAppThemeColor(Syncfusion.XForms.AvatarView.SfAvatarView.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                        
            //Grid for contact data
            var contactGrid = new Grid { StyleId = "main_page_contact", AutomationId = "main_page_contact", BackgroundColor = Color.Transparent, Margin = new Thickness(10, 0, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            // Name sits in the Auto row and the mail address in the Star row below it.
            contactGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contactGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // On iOS both header parts get an extra top margin, taken from drawerHeaderMarginTop
            // (15 at this point), to clear the status bar area.
            if (Device.RuntimePlatform == Device.iOS)
            {
                image.Margin = new Thickness(30, drawerHeaderMarginTop, 0, 0);
                contactGrid.Margin = new Thickness(10, drawerHeaderMarginTop, 0, 0);
            }

            // Placeholder name until OnContactChanged writes the real display name.
            labelName = new Label
            {
                StyleId = "main_page_contact_name",
                AutomationId = "main_page_contact_name",
                Text = Localization.AppResources.settings_no_name,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(0, 0, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // Mail stays empty until a contact arrives, and is cleared again when the contact
            // becomes null.
            labelMail = new Label
            {
                StyleId = "main_page_contact_mail",
                AutomationId = "main_page_contact_mail",
                Text = "",
                HorizontalTextAlignment =TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                Margin = new Thickness(0, 0, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelMail.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            contactGrid.Children.Add(labelName, 0, 0);
            contactGrid.Children.Add(labelMail, 0, 1);

            // Bottom-aligned row inside the header; Android gets a larger bottom margin below.
            var grid2 = new Grid
            {
                StyleId = "main_page_menu_header2", AutomationId = "main_page_menu_header2",
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 20),
            };
            grid2.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            if (Device.RuntimePlatform == Device.Android)
            {
                grid2.Margin = new Thickness(0, 0, 0, 35);
            }
            // Fixed 80-unit column for the avatar (50 wide plus its 30 left margin), Auto column
            // for the text block.
            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            grid2.Children.Add(image, 0, 0);
            grid2.Children.Add(contactGrid, 1, 0);

            headerView.Children.Add(grid2, 0, 0);
            navigationDrawer.DrawerHeaderView = headerView;

            //SfListView to DrawerContentView
            Syncfusion.DataSource.DataSource listViewDataSource = new Syncfusion.DataSource.DataSource
            {
                Source = new MenuList()
            };

            // StartAndExpand keeps the main menu at the top of the drawer body.
            var stackMenuList = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // The device size category returned here is used directly as the spacing between menu
            // rows, and MainPage_SizeChanged reads the same value to scale sizes.
            int itemSpacing = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // Transparent selection background hides the list's own selection; the active entry is
            // shown by ChangeMenuEntry recoloring text and icon instead.
            menuListView = new Syncfusion.ListView.XForms.SfListView
            {
                StyleId = "main_page_menu_listview", AutomationId = "main_page_menu_listview",
                SelectionBackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 20, 0, 0),
                ItemSpacing = itemSpacing,
                ItemSize = itemHeight
            };
            // Each cell is a 20-unit icon column plus a label, bound to EntryIconName, EntryName
            // and EntryColor, the properties ChangeMenuEntry rewrites.
            menuListView.ItemTemplate = new DataTemplate(() =>
            {
                var grid = new Grid {
                    StyleId = "main_page_menu_entry", AutomationId = "main_page_menu_entry",
                    Margin = new Thickness(20, 0, 0, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Uses iconMargin as it is at cell creation time and stores the icon in the field
                // so MainPage_SizeChanged can adjust it later.
                iconMenuEntry = new Image { StyleId = "main_page_menu_entry_icon",
                                            AutomationId = "main_page_menu_entry_icon",
                                            Margin = new Thickness(0, iconMargin, 0, 0),
                                            VerticalOptions = LayoutOptions.Center };
                iconMenuEntry.SetBinding(Image.SourceProperty, "EntryIconName");
                Label label = new Label
                {
                    StyleId = "main_page_menu_entry_label", AutomationId = "main_page_menu_entry_label",
                    Margin = new Thickness(20, 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                label.SetBinding(Label.TextProperty, "EntryName");
                label.SetBinding(Label.TextColorProperty, "EntryColor");
                grid.Children.Add(iconMenuEntry, 0 ,0);
                grid.Children.Add(label, 1, 0);
               
                return new ViewCell { View = grid };
            });

            // The list shows the DisplayItems view of a DataSource wrapping MenuList.
            menuListView.ItemsSource = listViewDataSource.DisplayItems;
            // Same handler as the footer list; it tells the two apart by the item type.
            menuListView.ItemTapped += listView_ItemTapped;

            stackMenuList.Children.Add(menuListView);
            // The drawer body gets the same primary background as the drawer itself.
            navigationDrawer.DrawerContentView = stackMenuList;
            navigationDrawer.DrawerContentView.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            //SfListView to DrawerFooterView
            Syncfusion.DataSource.DataSource additionalListViewDataSource = new Syncfusion.DataSource.DataSource{
                Source = new AdditionalmenuList()
            };

            // EndAndExpand pushes the footer menu to the bottom of its area.
            var additionalStackMenuList = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            // Footer list uses the same spacing and row height as the main list so both rescale
            // together.
            additionalMenuListView = new Syncfusion.ListView.XForms.SfListView
            {
                StyleId = "main_page_additional_menu_listview", AutomationId = "main_page_additional_menu_listview",
                SelectionBackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 10, 0, 0),
                IsScrollingEnabled = true,
                ItemSpacing = itemSpacing,
                ItemSize = itemHeight
            };

            // Same layout as the main menu cell but bound to the Additional* properties, with
            // icons that are not vertically centered.
            additionalMenuListView.ItemTemplate = new DataTemplate(() =>
            {
                var grid = new Grid {
                    StyleId = "main_page_additional_menu_entry", AutomationId = "main_page_additional_menu_entry",
                    Margin = new Thickness(20, 0, 0, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                iconAdditionalMenuEntry = new Image { StyleId = "main_page_additional_menu_icon",
                                                      AutomationId = "main_page_additional_menu_icon",
                                                      Margin = new Thickness(0, iconMargin, 0, 0) };
                iconAdditionalMenuEntry.SetBinding(Image.SourceProperty, "AdditionalEntryIconName");
                Label label = new Label
                {
                    StyleId = "main_page_additional_menu_label", AutomationId = "main_page_additional_menu_label",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Margin = new Thickness(20, 0, 0, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Theme text color is set first and then a binding to AdditionalEntryColor is
                // placed on the same property.
                label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                label.SetBinding(Label.TextProperty, "AdditionalEntryName");
                label.SetBinding(Label.TextColorProperty, "AdditionalEntryColor");
                grid.Children.Add(iconAdditionalMenuEntry, 0 ,0);
                grid.Children.Add(label, 1, 0);
               
                return new ViewCell { View = grid };
            });
            
            // Footer entries come from AdditionalmenuList through their own DataSource.
            additionalMenuListView.ItemsSource = additionalListViewDataSource.DisplayItems;
            additionalMenuListView.ItemTapped += listView_ItemTapped;
            // 90 by 1 line separating the footer menu from the main menu above.
            var boxView = new BoxView
            {
                WidthRequest = 90,
                HeightRequest = 1,
                Margin = new Thickness(5,0,5,0)
            };
            boxView.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));
            additionalStackMenuList.Children.Add(boxView);
            additionalStackMenuList.Children.Add(additionalMenuListView);
            // Footer height is not set here; MainPage_SizeChanged assigns it from its computed
            // width value.
            navigationDrawer.DrawerFooterView = additionalStackMenuList;
            navigationDrawer.DrawerFooterView.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


            // The drawer becomes the page content, so the page's Content is the drawer rather than
            // the tabbed view.
            Content = navigationDrawer;

            //Set Status Bar Color for iOS -> iPhone X
            if(App.OSAppTheme == OSAppTheme.Dark)
            {
                // Status bar color is picked once from the theme active at construction; this
                // branch passes the dark toolbar setting.
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor);
            }
            else
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor);
            }

            // The navigation bar is hidden because the page draws its own header row with the menu
            // button and title.
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, false);

            // Runs after customTabbedView exists, because a pending push type switches its content
            // right away.
            CheckPushStart();

            //Events to MainPage
            MessagingCenter.Subscribe<Xamarin.Forms.Application, bool>(this, Localization.AppResources.Logout, Logout);
            // Subscriptions are keyed by localized resource strings, so senders must use the same
            // resource values; the menu handlers only highlight an entry and do not switch the
            // view.
            MessagingCenter.Subscribe<Application, bool>(this, Localization.AppResources.Messages, MenuEntryMessages);
            MessagingCenter.Subscribe<Application, bool>(this, Localization.AppResources.recent_events, MenuEntryParticipationConfirmations);
            MessagingCenter.Subscribe<Application, bool>(this, Localization.AppResources.Calendar, MenuEntryCalendar);
            MessagingCenter.Subscribe<Application, bool>(this, Localization.AppResources.Updates, MenuEntryUpdates);
            // DataUiManager publishes these with DataReceivedEventArgs; only messages with
            // IsComplete set change the header.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "ContactChanged", OnContactChanged);
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "ProfileImageChanged", OnProfileImageChanged);
            MessagingCenter.Subscribe<Application, bool>(this, Localization.AppResources.instructordates, MenuEntryInstructorDates);
        }


        /// <summary>
        /// Reads the application's main page height, not this page's height, and picks a drawer
        /// header height and a footer size, then adjusts them per platform. Example: an
        /// 850-unit-tall page starts from header 130 and footer 180, a 400-unit page from 120 and
        /// 120, anything between from 120 and 160.
        /// </summary>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            int height, width;
            if (Xamarin.Forms.Application.Current.MainPage.Height > 800)
            {
                height = 130;
                drawerHeaderMarginTop = 40;
                width = 180;
            }
            else if (Xamarin.Forms.Application.Current.MainPage.Height < 420)
            {
                height = 120;
                drawerHeaderMarginTop = 40;
                width = 120;
            }
            else
            {
                height = 120;
                width = 160;
            }

            // Same size category used for item spacing in the constructor; it drives every
            // threshold below.
            int itemSpacing = DependencyService.Get<IDeviceSettings>().SizeCategory();
            if (Device.RuntimePlatform == Device.Android)
            {
                // Android categories 5 and 6: row height 42 plus 10 per step above 5 and icon
                // margin 5 times 2 to the power of (category minus 5). Example: category 6 gives
                // row 52, margin 10, header 140.
                if (itemSpacing > 4 && itemSpacing < 7)
                {
                    itemHeight = 42 + (itemSpacing - 5) * 10;
                    iconMargin = (int)(5*Math.Pow(2, (itemSpacing -5)));

                    height = 140;
                }
                // Android categories 7 and up: category 7 gives row 42 + 3*10 = 72, icon margin
                // 5*2 = 10 and header 180; category 8 gives row 82 and margin 20. Categories 4 and
                // below keep the previous row height and margin.
                if (itemSpacing > 6)
                {
                    itemHeight = 42 + (itemSpacing - 4) * 10;
                    iconMargin = (int)(5 * Math.Pow(2, (itemSpacing - 6)));
                    height = 180;
                }
            }
            else
            {
                // Outside Android, portrait and landscape use different footer sizes.
                if(DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                {
                    // Categories 8 and 9 raise the portrait header to 160, and categories 7 to 9
                    // widen the footer value to 200.
                    if(itemSpacing > 7 && itemSpacing < 10)
                    {
                        height = 160;
                    }
                    if(itemSpacing > 6 && itemSpacing < 10)
                    {
                        width = 200;
                    }
                    // Category 10 and up grow both values linearly. Example: category 11 gives
                    // header 180 + 10 = 190 and footer 230 + 20 = 250.
                    if (itemSpacing > 9)
                    {
                        height = 180 + (itemSpacing - 10) * 10;
                        width = 230 + (itemSpacing - 10) * 20;
                    }
                }
                else
                {
                    // Landscape: tablets get 250 and keep the header height, phones get 130 and a
                    // header 20 shorter.
                    width = (Device.Idiom == TargetIdiom.Tablet) ? 250 : 130;
                    height = (Device.Idiom == TargetIdiom.Tablet) ? height : height - 20;
                }

                // Row height outside Android changes only from category 8; below that it keeps its
                // last value (40 at start). Example: category 11 gives 50 + 5 = 55.
                if (itemSpacing > 7 && itemSpacing < 10)
                {
                    itemHeight = 40;
                }
                if (itemSpacing > 9)
                {
                    itemHeight = 50 + (itemSpacing -10) * 5;
                }
            }
            // Size changes can arrive before the lists exist, so the new row height is only
            // applied once they are built.
            if (menuListView != null)
            { 
                menuListView.ItemSize = itemHeight;
                additionalMenuListView.ItemSize = itemHeight;
            }

            // Only the icon most recently created per list is moved here; cells created later read
            // iconMargin when the template runs.
            if(iconMenuEntry != null)
            {
                iconMenuEntry.Margin = new Thickness(0, iconMargin, 0, 0);
                iconAdditionalMenuEntry.Margin = new Thickness(0, iconMargin, 0, 0);
            }

            navigationDrawer.DrawerHeaderHeight = height;
            // The footer height receives the value named width computed above.
            navigationDrawer.DrawerFooterHeight = width;

            // The rest applies only on iOS, where the hand-built header is sized and positioned
            // for notch, orientation and size category.
            if(Device.RuntimePlatform== Device.iOS)
            {
                //Landscape mode
                if(DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // On frameless phones in landscape both lists get 20 units of left padding;
                    // portrait resets it to zero so a rotation back removes it.
                    if(DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        menuListView.Padding = new Thickness(20,0,0,0);
                        additionalMenuListView.Padding = new Thickness(20, 0, 0, 0);
                    }
                }
                else //Portrait mode
                {
                    menuListView.Padding = new Thickness(0,0,0,0);
                    additionalMenuListView.Padding = new Thickness(0, 0, 0, 0);
                }

                // Scale factors start at 1 and are lowered or raised below; they multiply the
                // header height, the button's top margin and the title's bottom margin.
                double heightScale = 1;
                double marginScale = 1;
                double iconMarginScale = 1;

                //Scale iPhone in landscape mode
                if(Device.Idiom == TargetIdiom.Phone && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // Phone in landscape: lower categories shrink the header to half height,
                    // higher ones shrink less. Example: category 10 gives layout height 90*0.75 =
                    // 67.5, button top margin 35*0.37 = 12.95 and title bottom margin 16*0.375 =
                    // 6.
                    if (itemSpacing < 4)
                    {
                        iconMarginScale = .23;
                        marginScale = 0.5;
                        heightScale = 0.5;
                    }
                    else if (itemSpacing < 6)
                    {
                        iconMarginScale = .23;
                        marginScale = 0.375;
                        heightScale = 0.5;
                    }
                    else if (itemSpacing < 9)
                    {
                        iconMarginScale = .37;
                        marginScale = 0.375;
                        heightScale = 0.61;
                    }
                    else if (itemSpacing < 10)
                    {
                        iconMarginScale = .37;
                        marginScale = 0.375;
                        heightScale = 0.68;
                    }
                    else if (itemSpacing < 11)
                    {
                        iconMarginScale = .37;
                        marginScale = 0.375;
                        heightScale = 0.75;
                    }
                    else if (itemSpacing < 12)
                    {
                        iconMarginScale = .37;
                        marginScale = 0.375;
                        heightScale = 0.88;
                    }
                    else if (itemSpacing >= 12)
                    {
                        iconMarginScale = .37;
                        marginScale = 0.375;
                        heightScale = 0.94;
                    }
                }
                else
                {
                    // Portrait or tablet: from category 4 up, the title's bottom margin shrinks
                    // and from category 8 the header grows. Categories below 4 keep all scales at
                    // 1.
                    if (itemSpacing >= 4)
                    {
                        if (itemSpacing < 6)
                        {
                            marginScale = 0.875;
                        }
                        else if (itemSpacing < 8)
                        {
                            marginScale = 0.75;
                        }
                        else if (itemSpacing < 9)
                        {
                            marginScale = 0.75;
                            heightScale = 1.11;
                        }
                        else if (itemSpacing < 10)
                        {
                            marginScale = 0.625;
                            heightScale = 1.11;
                        }
                        else if (itemSpacing < 11)
                        {
                            marginScale = 0.3125;
                            heightScale = 1.11;
                        }
                        else if (itemSpacing < 12)
                        {
                            marginScale = 0.3125;
                            heightScale = 1.22;
                        }
                        else if (itemSpacing >= 12)
                        {
                            marginScale = 0.125;
                            heightScale = 1.33;
                        }
                    }
                }

                // Landscape uses the 90-unit base header with a 35-unit button top margin and a
                // title pulled 50 units left over the button area.
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    layout.HeightRequest = 90*heightScale;
                    title.VerticalOptions = LayoutOptions.End;
                    menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                    menuButton.Margin = new Thickness(-3, 35*iconMarginScale, 0, 0);
                    title.Margin = new Thickness(-50, 0, 0, 16*marginScale);
                }
                else
                {
                    // Portrait pages up to 670 units tall and those between 670 and 800 use the
                    // 65-unit base; only taller pages use the 90-unit base. Example: category 12
                    // on a 700-unit page gives 65*1.33 = 86.45 and a title bottom margin of
                    // 16*0.125 = 2.
                    if (Xamarin.Forms.Application.Current.MainPage.Height <= 670)
                    {
                        layout.HeightRequest = 65 * heightScale;
                        menuButton.Margin = new Thickness(-5, 17 * iconMarginScale, 0, 0);
                        title.Margin = new Thickness(-46, 0, 0, 16 * marginScale);
                        menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                        title.VerticalOptions = LayoutOptions.End;
                    } 
                    else if (Xamarin.Forms.Application.Current.MainPage.Height > 800)
                    {
                        layout.HeightRequest = 90 * heightScale;
                        title.VerticalOptions = LayoutOptions.End;
                        menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                        menuButton.Margin = new Thickness(-3, 35 * iconMarginScale, 0, 0);
                        title.Margin = new Thickness(-46, 0, 0, 16 * marginScale);
                    }
                    else 
                    {
                        layout.HeightRequest = 65 * heightScale;
                        menuButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                        menuButton.Margin = new Thickness(-5, 17*iconMarginScale, 0, 0);
                        title.Margin = new Thickness(-46, 0, 0, 16*marginScale);
                        title.VerticalOptions = LayoutOptions.End;
                    }
                }
                // Frameless phones in landscape move the menu button 30 units right while keeping
                // its other margins. Example: a left margin of -3 becomes 27.
                if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        var backPadding = menuButton.Margin;
                        menuButton.Margin = new Thickness(backPadding.Left + 30, backPadding.Top, backPadding.Right, backPadding.Bottom);
                    }
                }
            }

           
        }


        /// <summary>
        /// Opens contact data page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderTapped_Tapped(object sender, EventArgs e)
        {
            // Opens the profile page with the contact DataUiManager holds at tap time, then
            // toggles the drawer so it closes behind the new page.
            Navigation.PushAsync(new ProfileContentPage(DataUiManager.Instance.Contact));
            navigationDrawer.ToggleDrawer();
        }


        /// <summary>
        /// Opens tapped view by menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Failures anywhere in the dispatch are logged to App Center instead of crashing; a
            // failure before the final toggle leaves the drawer open.
            try
            {
                // Exactly one of these casts succeeds, depending on whether the tap came from the
                // main list or the footer list.
                menuEntries localMenuEntry = (e.ItemData as menuEntries);
                AdditionalmenuEntries localAdditionalMenuEntry = (e.ItemData as AdditionalmenuEntries);
                // If ItemData is neither type, reading the footer name throws and the outer catch
                // logs it.
                string name = localMenuEntry != null ? localMenuEntry.EntryName : localAdditionalMenuEntry.AdditionalEntryName;
                // Highlighting runs before the view switch; Info and Logout are ignored inside
                // ChangeMenuEntry, so the previous highlight stays for them.
                ChangeMenuEntry(name);
                // Entries are matched by their localized display names, so the same resource
                // strings must be used by the menu list data.
                if (localMenuEntry?.EntryName == Localization.AppResources.Dashboard)
                {
                    customTabbedView.SwitchContentView(typeof(DashboardView), Localization.AppResources.Dashboard);
                }
                else if (localMenuEntry?.EntryName == Localization.AppResources.Messages)
                {
                    customTabbedView.SwitchContentView(typeof(MessageView), Localization.AppResources.Messages);
                }
                else if (localMenuEntry?.EntryName == Localization.AppResources.Calendar)
                {
                    // The calendar is opened on today's date each time it is chosen from the menu.
                    customTabbedView.SwitchContentView(typeof(CalendarView), Localization.AppResources.Calendar, DateTime.Today.Date);
                }
                else if (localMenuEntry?.EntryName == Localization.AppResources.instructordates)
                {
                    customTabbedView.SwitchContentView(typeof(InstructorDateView), Localization.AppResources.instructordates);
                }
                else if (localMenuEntry?.EntryName == Localization.AppResources.Updates)
                {
                    customTabbedView.SwitchContentView(typeof(UpdateView), Localization.AppResources.Updates);
                }
                else if (localMenuEntry?.EntryName == Localization.AppResources.recent_events)
                {
                    customTabbedView.SwitchContentView(typeof(UnconfirmedEventsView), Localization.AppResources.recent_events);
                }
                else if (localAdditionalMenuEntry?.AdditionalEntryName == Localization.AppResources.More)
                {
                    // The footer entry More is the only footer item that switches the tabbed view;
                    // Info pushes a separate page.
                    customTabbedView.SwitchContentView(typeof(SettingsView), Localization.AppResources.More);
                }
                else if (localAdditionalMenuEntry?.AdditionalEntryName == Localization.AppResources.Info)
                {
                    Navigation.PushAsync(new AboutPage());
                }
                else if (localAdditionalMenuEntry?.AdditionalEntryName == Localization.AppResources.Logout)
                {
                    try
                    {
                        // Logout is routed through MessagingCenter to this page's own
                        // subscription, which runs the confirmation and sign-out flow; errors
                        // while sending are logged here.
                        MessagingCenter.Send<Xamarin.Forms.Application, bool>(Xamarin.Forms.Application.Current, Localization.AppResources.Logout, true);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                // Each handled tap toggles the drawer, which closes it because the tap came from
                // inside the open drawer.
                navigationDrawer.ToggleDrawer();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Menu button clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuButton_Clicked(object sender, EventArgs e)
        {
            // Opens the drawer when closed and closes it when open.
            navigationDrawer.ToggleDrawer();
        }

        /// <summary>
        /// DataChanged event method for ContactChangeEvent 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnContactChanged(object sender, DataReceivedEventArgs args)
        {
            try
            {
                // Messages without IsComplete are ignored, so partial loads never touch the
                // header.
                if (args.IsComplete)
                {
                    // The contact is read from DataUiManager, not from args, and kept in _contact.
                    _contact = DataUiManager.Instance.Contact;
                    // The local copy is what the UI-thread closure reads, so a later write to
                    // _contact cannot change what this update shows.
                    var contact = _contact;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (contact != null)
                        {
                            labelName.Text = contact.Displayname;
                            labelMail.Text = contact.Mail;
                            // Initials are shown only while no image source is set, so a loaded
                            // profile image is not replaced when contact data arrives later.
                            if (image.ImageSource == null)
                            {
                                image.ContentType = Syncfusion.XForms.AvatarView.ContentType.Initials;
                            }
                        }
                        else
                        {
                            // A null contact restores the placeholder name and clears the mail
                            // line.
                            labelName.Text = Localization.AppResources.settings_no_name;
                            labelMail.Text = string.Empty;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// DataChanged event method for ProfileImageChangeEvent 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnProfileImageChanged(object sender, DataReceivedEventArgs args)
        {
            try
            {
                if (args.IsComplete)
                {
                    // The payload is expected to be a byte array; any other type makes the cast
                    // throw, which the catch logs.
                    var image_data = (byte[])args.Data;
                    // Arrays of length 0 or 1, or null, count as no image and switch the avatar
                    // back to initials.
                    if (image_data != null && image_data.Length > 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The stream factory reads DataUiManager.Instance.ProfileImage each
                            // time the image is loaded, not the array carried in args.
                            image.ImageSource = ImageSource.FromStream(
                                () => new System.IO.MemoryStream(DataUiManager.Instance.ProfileImage));
                            // The border is dropped while a photo is shown; the initials branch
                            // below does not set it again.
                            image.BorderWidth = 0;
                            image.ContentType = Syncfusion.XForms.AvatarView.ContentType.Image;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Clearing the source also lets OnContactChanged keep showing initials
                            // on its next update.
                            image.ImageSource = null;
                            image.ContentType = Syncfusion.XForms.AvatarView.ContentType.Initials;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Logout
        /// </summary>
        private async void Logout(Application args, bool logout)
        {
            try
            {
                // The bool flag carried by the message gates the flow; false does nothing.
                if (logout)
                {
                    // Awaited inside an async void handler, so errors from Logout() are caught
                    // here and logged.
                    await Logout();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Reads the push type stored in settings and opens the matching view once at startup; "-1"
        /// is the default when nothing is stored.
        /// </summary>
        private void CheckPushStart()
        {
            string pushMessageType = CrossSettings.Current.GetValueOrDefault(Register.PUSH_MESSAGE_TYPE, "-1");

            // A null or "-1" value means no pending push, so the page keeps its initial view.
            if (pushMessageType == null || pushMessageType == "-1")
            {
                return;
            }
            // Only the values "message" and "appointment" are acted on; any other value, such as
            // the "-2" written below, falls through both branches and returns.
            if (pushMessageType.Equals("message"))
            {
                // The stored value is overwritten before switching, so a new MainPage built later
                // does not act on the same push again.
                CrossSettings.Current.AddOrUpdateValue(Register.PUSH_MESSAGE_TYPE, "-2");
                try
                {
                    customTabbedView.SwitchContentView(typeof(MessageView), Localization.AppResources.Messages);
                }
                catch (Exception)
                {
                    // A failed switch to the messages view ends the method without logging.
                    return;
                }
                return;
            }
            else if (pushMessageType.Equals("appointment"))
            {
                // Appointment pushes open the updates view; a failed switch is logged before
                // returning.
                CrossSettings.Current.AddOrUpdateValue(Register.PUSH_MESSAGE_TYPE, "-2");
                try
                {
                    customTabbedView.SwitchContentView(typeof(UpdateView), Localization.AppResources.Updates);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    return;
                }
                return;
            }
        }

        /// <summary>
        /// Executes user logout
        /// </summary>
        public async Task Logout()
        {
            // ConfigureAwait(true) keeps the rest on the UI thread until the first
            // ConfigureAwait(false) further down; cancelling the dialog leaves everything
            // untouched.
            bool canLogout = await DisplayAlert(Localization.AppResources.Logout, Localization.AppResources.InfoLogout, Localization.AppResources.Ok, Localization.AppResources.Abort).ConfigureAwait(true);
            if (canLogout)
            {
                try
                {
                    // Both managers are singletons shared with the rest of the app, so the
                    // clearing below affects every screen.
                    var manager = DataManagerComp.Instance;
                    var uiManager = DataUiManager.Instance;
                    // Cache is cleared before the push token is read; the token comes from the
                    // Akavache UserAccount store used below.
                    manager.ClearCache();

                    // Catch turns a missing key or any read error into an empty string, so
                    // deregistration always gets a value.
                    var token = await BlobCache.UserAccount.GetObject<string>("trainer_push_token").Catch(Observable.Return(string.Empty));
                    try
                    {
                        await uiManager.SendPushDeregistration(token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // A failed deregistration, for example while offline, does not stop the
                        // sign-out.
                        Crashes.TrackError(ex);
                    }

                    // After ConfigureAwait(false) the remaining steps may run off the UI thread,
                    // which is why the page switch below is posted to the main thread.
                    await manager.EsAuthManager.LogoutAsync().ConfigureAwait(false);
                    // Awaited before the UI data is cleared, keeping this order of sign-out steps.
                    await manager.IsFirstExecution().ConfigureAwait(false);

                    // UI-side data is cleared only after the server-side sign-out calls above have
                    // been awaited.
                    uiManager.ClearData();
                    // Removes all Xamarin.Essentials secure storage entries of the app, not only
                    // the ones tied to this account.
                    SecureStorage.RemoveAll();
                    // Turning off RememberMe keeps the next start from signing in again
                    // automatically.
                    Settings.RememberMe = false;
                    // Unsubscribing stops this page instance from reacting to menu and data
                    // messages once the login page replaces it.
                    MessagingCenter.Unsubscribe<Xamarin.Forms.Application, bool>(this, Localization.AppResources.Logout);
                    MessagingCenter.Unsubscribe<Application, bool>(this, Localization.AppResources.Messages);
                    MessagingCenter.Unsubscribe<Application, bool>(this, Localization.AppResources.Calendar);
                    MessagingCenter.Unsubscribe<Application, bool>(this, Localization.AppResources.Updates);
                    MessagingCenter.Unsubscribe<Application, bool>(this, Localization.AppResources.instructordates);
                    MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, "ContactChanged");
                    MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, "ProfileImageChanged");
                    // The login page switch must run on the UI thread, and the cast assumes the
                    // running application is App.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var app = Xamarin.Forms.Application.Current as App;
                        app.SwitchToLoginPage();
                    });

                    // Only the local references are cleared; the singletons themselves remain.
                    manager = null;
                    uiManager = null;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Refresh CurrentPage
        /// </summary>
        public void RefreshPage()
        {
            try
            {
                // The loads run on a background task and are not awaited, so the catch below
                // covers only starting the task and the view refresh, not errors inside the loads.
                Task.Run(async () =>
                {
                    await DataUiManager.Instance.LoadProfileImage(true);
                    // This load is started without await, so the option loads after it can begin
                    // before it finishes.
                    DataUiManager.Instance.LoadContactAsync(true);
                    await DataUiManager.Instance.LoadChangeEventsOptionAsync(true);
                    await DataUiManager.Instance.LoadShowEventCodeOptionAsync(true);
                    await DataUiManager.Instance.LoadInstructorCategoryOptionAsync(true);
                });
                // The refresh goes to the tabbed view hosted inside the navigation drawer.
                var view = customTabbedView;
                view?.RefreshCurrentView();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Event will fire when page appears onscreen
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears the same profile, contact and option loads start in the
            // background, plus the push behavior load; the header updates come through the
            // ContactChanged and ProfileImageChanged handlers.
            Task.Run(async () =>
            {
                await DataUiManager.Instance.LoadProfileImage(true);
                DataUiManager.Instance.LoadContactAsync(true);
                await DataUiManager.Instance.LoadChangeEventsOptionAsync(true);
                await DataUiManager.Instance.LoadShowEventCodeOptionAsync(true);
                await DataUiManager.Instance.LoadInstructorCategoryOptionAsync(true);
                // Unlike the other loads, this one is called with false.
                await DataUiManager.Instance.LoadPushBehaviorAsync(false);
            });
        }

        /// <summary>
        /// Enable backbutton globaly
        /// </summary>
        public void EnableBackButton(bool enabled)
        {
            // Sets the back button visibility for this page in its NavigationPage and clears its
            // title text.
            NavigationPage.SetHasBackButton(this, enabled);
            NavigationPage.SetBackButtonTitle(this, "");
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the platform never pops or
        /// closes this page on its own.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {

                // Back handling is delegated to a CustomTabbedView taken from the page content;
                // errors from it are logged.
                var view = Content as CustomTabbedView;
                view?.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return true;
        }

        /// <summary>
        /// Opens the current page in the Navigationbarview
        /// </summary>
        /// <param name="args"></param>
        /// <param name="logout"></param>
        private void MenuEntryMessages(Application args, bool logout)
        {
            // Menu message handlers only change which entry is highlighted; the bool argument is
            // ignored.
            ChangeMenuEntry(Localization.AppResources.Messages);
        }

        /// <summary>
        /// Opens the current page in the Navigationbarview
        /// </summary>
        /// <param name="args"></param>
        /// <param name="logout"></param>
        private void MenuEntryParticipationConfirmations(Application args, bool logout)
        {
            // Highlights the recent_events entry when that message is received.
            ChangeMenuEntry(Localization.AppResources.recent_events);
        }

        /// <summary>
        /// Opens the current page in the Navigationbarview
        /// </summary>
        /// <param name="args"></param>
        /// <param name="logout"></param>
        private void MenuEntryCalendar(Application args, bool logout)
        {
            // Highlights the calendar entry.
            ChangeMenuEntry(Localization.AppResources.Calendar);
        }

        /// <summary>
        /// Opens the current page in the Navigationbarview
        /// </summary>
        /// <param name="args"></param>
        /// <param name="logout"></param>
        private void MenuEntryUpdates(Application args, bool logout)
        {
            // Highlights the updates entry.
            ChangeMenuEntry(Localization.AppResources.Updates);
        }
        
        /// <summary>
        /// Opens the current page in the Navigationbarview
        /// </summary>
        /// <param name="args"></param>
        /// <param name="logout"></param>
        private void MenuEntryInstructorDates(Application args, bool logout)
        {
            // Highlights the instructordates entry.
            ChangeMenuEntry(Localization.AppResources.instructordates);
        }

        /// <summary>
        /// Marks the entry whose display name matches entryName in the main list and resets all
        /// others; in the footer only More can be marked. Colors come from the theme active at call
        /// time, so a later theme change keeps them until the next call.
        /// </summary>
        public void ChangeMenuEntry(string entryName)
        {
            // Logout and Info do not open a view in the tabbed area, so the current highlight is
            // left as it is.
            if(!String.Equals(entryName, Localization.AppResources.Logout) && 
                !String.Equals(entryName, Localization.AppResources.Info))
            {
                //Set var for MenuList
                foreach (var menuEntry in menuListView.DataSource.DisplayItems)
                {
                    // Every display item in the main list is cast to menuEntries; an item of
                    // another type throws here.
                    var localMenuEntry = (menuEntries)menuEntry;
                    if (String.Equals(entryName, localMenuEntry.EntryName))
                    {
                        // The active entry gets the primary color of the current theme.
                        localMenuEntry.EntryColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor);
                        // The suffix is added only once, so repeated calls keep a name like
                        // "calendar_orange" instead of stacking suffixes.
                        if (!localMenuEntry.EntryIconName.EndsWith("_orange"))
                        {
                            localMenuEntry.EntryIconName += "_orange";
                        }

                    }
                    else
                    {
                        // All non-matching entries go back to the primary text color, which also
                        // clears the previous highlight.
                        localMenuEntry.EntryColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary);
                        if (localMenuEntry.EntryIconName.EndsWith("_orange"))
                        {
                            // Replace removes every "_orange" in the name, turning
                            // "calendar_orange" back into "calendar".
                            localMenuEntry.EntryIconName = localMenuEntry.EntryIconName.Replace("_orange", "");
                        }
                    }
                }

                //Set var for AdditionalList
                foreach (var additionalMenuEntry in additionalMenuListView.DataSource.DisplayItems)
                {
                    var localAdditionalMenuEntry = (AdditionalmenuEntries)additionalMenuEntry;
                    // Highlighting needs both a name match and the More entry, so Info and Logout
                    // footer entries are always reset to the normal color.
                    if (String.Equals(entryName, localAdditionalMenuEntry.AdditionalEntryName) && string.Equals(localAdditionalMenuEntry.AdditionalEntryName, Localization.AppResources.More))
                    {
                        localAdditionalMenuEntry.AdditionalEntryColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor);
                        if (!localAdditionalMenuEntry.AdditionalEntryIconName.EndsWith("_orange"))
                        {
                            localAdditionalMenuEntry.AdditionalEntryIconName += "_orange";
                        }
                    }
                    else
                    {
                        // Reset path for the footer: normal text color and the suffix removed from
                        // the icon name.
                        localAdditionalMenuEntry.AdditionalEntryColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary) : Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary);
                        if (localAdditionalMenuEntry.AdditionalEntryIconName.EndsWith("_orange"))
                        {
                            localAdditionalMenuEntry.AdditionalEntryIconName = localAdditionalMenuEntry.AdditionalEntryIconName.Replace("_orange", "");
                        }
                    }
                }
            }
        }
    }
}
