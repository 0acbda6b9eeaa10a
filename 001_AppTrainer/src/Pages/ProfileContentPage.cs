/*
 * Builds a read-only profile screen for one contact. The screen has a header with name, position
 * and a round avatar, and an accordion with a contact section (phone, mail) and an address section
 * (street, zip, city), all inside a pull-to-refresh control. The constructor creates every widget
 * through the Get... builders, which store the value labels in fields so FillContactData can later
 * write the contact's values into them. While the page is visible it listens for "ContactChanged"
 * from DataUiManager, and a completed change swaps the stored contact, refills the labels on the
 * main thread and reloads messages and a month of appointments. Pulling down reloads contact and
 * profile image and re-checks whether the avatar may be edited, adding or removing the tap that
 * opens ProfileImagePage, while tapping any detail row opens a popup with the field's full value.
 */
using AppTrainer.Elements.Buttons;
using AppTrainer.VOs;
using System;
using Xamarin.Forms;
using Syncfusion.SfCalendar.XForms;
using System.Linq;
using Xamarin.Essentials;
using Syncfusion.SfNumericUpDown.XForms;
using AppTrainer.Configuration;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.PopupLayout;
using AppTrainer.Controls;
using Syncfusion.XForms.Accordion;
using Syncfusion.XForms.Graphics;
using Syncfusion.XForms.Border;
using AppTrainer.Tools;
using AppTrainer.ViewModels;
using AppTrainer.DataController;
using AppTrainer.Localization;
using Microsoft.AppCenter.Crashes;
using AppTrainer.Helpers;
using Syncfusion.XForms.AvatarView;

namespace AppTrainer.Pages
{
    /// <summary>
    /// Every color on this page is set with SetAppThemeColor from the light and dark palettes in
    /// App.AppConfiguration, so it follows the system theme without any code in this class reacting
    /// to theme changes.
    /// </summary>
    public class ProfileContentPage : ContentPage
    {
        /// <summary>
        /// Becomes the page's Content in the constructor. The SizeChanged handler changes its
        /// margin, and the Refreshing handler turns its spinner on and off.
        /// </summary>
        private readonly SfPullToRefresh pullToRefresh;

        /// <summary>
        /// Assigned in GetHeader. SetProfileImage swaps its image, and the tap commands hand its
        /// current ImageSource to ProfileImagePage.
        /// </summary>
        private SfAvatarView profileImage;
        /// <summary>
        /// Assigned in GetHeader and kept so the refresh handler can add or clear the avatar tap
        /// gesture after construction.
        /// </summary>
        private Grid rightGrid;
        /// <summary>
        /// Each label is assigned by its builder (GetHeader, GetStreetGrid and so on) and stays
        /// null until that builder has run, which is why FillContactData checks each one before
        /// writing.
        /// </summary>
        private Label name, position, street, zip, place, phone, mail, editImage;

        /// <summary>
        /// Starts as the constructor argument and is replaced with DataUiManager.Instance.Contact
        /// on every completed ContactChanged. The row tap handlers read it when tapped, so a popup
        /// shows the contact held at that moment.
        /// </summary>
        private Contact contact;
        /// <summary>
        /// Decides whether the avatar area carries a tap to ProfileImagePage and whether the change
        /// label is visible. The refresh handler compares its old and new value to add or remove
        /// that tap exactly once.
        /// </summary>
        private bool isProfileImageEditable;
        /// <summary>
        /// Holds the most recently created popup. The close button built in GetPopupLayout
        /// dismisses whatever this field refers to when it is pressed.
        /// </summary>
        private SfPopupLayout popupLayout;

        /// <summary>
        /// The build order matters: both accordion sections and the header must exist before
        /// FillContactData runs, because they create the labels it fills.
        /// </summary>
        public ProfileContentPage(Contact contact)
        {
            this.contact = contact;
            // Blocks on the async query with .Result and must run before GetHeader below, which
            // reads the flag to decide whether the avatar gets its tap gesture and visible change
            // label.
            this.isProfileImageEditable = DataUiManager.Instance.GetProfileImageChangeable().Result;

            StyleId = "profile_page";
            AutomationId = "profile_page";

            Title = AppResources.MyProfile;
            this.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // An empty back-button title makes pages pushed from here, such as ProfileImagePage,
            // show only the back arrow without text.
            NavigationPage.SetBackButtonTitle(this, "");

            // Fires on every size change, including rotation, so the landscape margin rule in the
            // handler is re-applied each time.
            SizeChanged += ProfileContentPage_SizeChanged;

            // Row 0 (Auto) holds the header and row 1 (Star) the accordion, which takes the
            // remaining height. The bottom padding is twice the global padding, the other sides
            // once.
            Grid grid = new Grid
            {
                StyleId = "profile_grid",
                AutomationId = "profile_grid",
                Padding = new Thickness(Register.GlobalPadding, Register.GlobalPadding,
                Register.GlobalPadding, 2 * Register.GlobalPadding),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // MultipleOrNone lets the contact and address sections be opened and closed
            // independently, including both closed. GetBaseItem starts each one expanded.
            SfAccordion accordion = new SfAccordion
            {
                BackgroundColor = Color.Transparent,
                ExpandMode = Syncfusion.XForms.Accordion.ExpandMode.MultipleOrNone
            };

            AccordionItem accordionItem1 = GetContactSection();
            AccordionItem accordionItem2 = GetAddressSection();

            accordion.Items.Add(accordionItem1);
            accordion.Items.Add(accordionItem2);

            // Rows are given explicitly, so adding the accordion before the header does not change
            // their vertical order.
            grid.Children.Add(accordion, 0, 1);
            grid.Children.Add(GetHeader(), 0, 0);

            // Runs after the builders above have assigned the label fields. Called earlier, every
            // null check would skip and the labels would stay empty until the next ContactChanged.
            FillContactData();

            // The refreshing indicator is 50 by 50, and Push moves the grid down while pulling
            // instead of overlaying it.
            pullToRefresh = new SfPullToRefresh
            {
                StyleId = "profile_pullToRefresh",
                AutomationId = "profile_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.Push,
                IsRefreshing = false,
                PullableContent = grid
            };

            // The spinner stroke uses the global primary color of the current theme.
            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // Only a user pull raises Refreshing here; the handler sets IsRefreshing itself and
            // resets it on both success and failure.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            // The pull-to-refresh control wraps the whole grid, so pulling anywhere on the page
            // starts a refresh.
            Content = pullToRefresh;
        }

        /// <summary>
        /// Acts only on iOS. In landscape, the margin changes only when Frameless() is true and the
        /// device is not a tablet. Landscape on a tablet or with Frameless() false leaves the
        /// margin as it was, and portrait resets it to zero.
        /// </summary>
        void ProfileContentPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Speziell für das iPad
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    // Both conditions must hold. On a tablet the margin is untouched, even if an
                    // earlier rotation set it.
                    if (DependencyService.Get<Interfaces.IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        // Adds a 30-point inset on the left edge only; top, right and bottom stay
                        // 0.
                        pullToRefresh.Margin = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    // Clears any inset set earlier in landscape.
                    pullToRefresh.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Called on every appearance, including the return from a page pushed from here, so the
        /// avatar is rebuilt from whatever bytes DataUiManager holds at that time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reads DataUiManager.Instance.ProfileImage; the refresh handler loads new bytes but
            // does not call this method.
            SetProfileImage();

            // The subscription lives only while the page is visible. Changes published while it is
            // hidden are not received, and the data updates only on a later ContactChanged or a
            // pull.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "ContactChanged", OnContactChanged);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the Subscribe in OnAppearing so that each appearance starts with a single
            // subscription.
            MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, "ContactChanged");
        }

        /// <summary>
        /// Returns a two-column grid: column 0 (Star) stacks name over position, and column 1
        /// (Auto) stacks the avatar over the change label. Along the way it assigns the name,
        /// position, profileImage, editImage and rightGrid fields.
        /// </summary>
        private Grid GetHeader()
        {
            // The 20-point padding on all sides frames the header, and its Primary background sets
            // it apart from the page's Main background.
            Grid topGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 20, 20, 20),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            topGrid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Left side
            Grid leftGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                Padding = new Thickness(0, 30, 0, 0)
            };

            // Right side
            rightGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                Padding = new Thickness(0, 5, 0, 0)
            };

            // Shows up to two lines and truncates at the end. The 20-point right margin keeps long
            // names clear of the avatar column.
            name = new Label
            {
                StyleId = "profile_page_name",
                AutomationId = "profile_page_name",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 0, 20, 0)
            };

            name.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Single line with truncation at the end, below the name in row 1 of the left grid.
            position = new Label
            {
                StyleId = "profile_page_position",
                AutomationId = "profile_page_position",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            position.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // 88 by 88 with a corner radius of 44, half the side, which draws a circle. It starts
            // in Image mode, and SetProfileImage switches it to Custom when no image bytes are
            // present.
            profileImage = new SfAvatarView
            {
                StyleId = "profile_page_image",
                AutomationId = "profile_page_image",
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                HeightRequest = 88,
                WidthRequest = 88,
                CornerRadius = 44,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                ContentType = ContentType.Image
            };

            profileImage.SetAppThemeColor(SfAvatarView.BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel3),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel3));

            // Hidden by default. It is shown only when the avatar is editable, here or after a
            // refresh that makes it editable.
            editImage = new Label
            {
                StyleId = "profile_page_editIimage",
                AutomationId = "profile_page_editImage",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Text = AppResources.change_profile_image2,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                BackgroundColor = Color.Transparent,
                TextDecorations = TextDecorations.Underline,
                IsVisible = false,
            };

            editImage.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            // The tap is attached to rightGrid, not to the avatar, so both the image and the
            // change label open ProfileImagePage. The page receives the avatar's current
            // ImageSource, which is null when SetProfileImage found no image.
            if (isProfileImageEditable)
            {
                var image_tap = new TapGestureRecognizer
                {
                    Command = new Command
                    (() =>
                    {
                        // PushAsync is not awaited, so the command returns at once and each tap
                        // pushes a new ProfileImagePage.
                        this.Navigation.PushAsync(new ProfileImagePage(profileImage.ImageSource));
                    })
                };
                rightGrid.GestureRecognizers.Add(image_tap);
                editImage.IsVisible = true;
            }

            // Name goes in row 0 and position in row 1 of the left column. Avatar and change label
            // are placed the same way on the right.
            leftGrid.Children.Add(name, 0, 0);
            leftGrid.Children.Add(position, 0, 1);
            rightGrid.Children.Add(profileImage, 0, 0);
            rightGrid.Children.Add(editImage, 0, 1);
            topGrid.Children.Add(leftGrid, 0, 0);
            topGrid.Children.Add(rightGrid, 1, 0);

            return topGrid;
        }

        /// <summary>
        /// Sets the profile image if one is saved in the db.
        /// </summary>
        private void SetProfileImage()
        {
            // The whole update is posted to the main thread because it changes properties of a
            // visible view.
            Device.BeginInvokeOnMainThread(() =>
            {
                // FromStream takes a factory, so the MemoryStream is created only when the image
                // is actually loaded, from the bytes ProfileImage holds at that time.
                var userProfileImage = ImageSource.FromStream(() => new System.IO.MemoryStream(DataUiManager.Instance.ProfileImage));

                // A byte array of length 0 or 1 counts as no image. For example, one stored byte
                // clears the avatar to Custom content instead of trying to decode it.
                if (userProfileImage == null || DataUiManager.Instance.ProfileImage.Length == 1 || DataUiManager.Instance.ProfileImage.Length == 0)
                {
                    profileImage.ImageSource = null;
                    profileImage.ContentType = ContentType.Custom;
                }
                else
                {
                    profileImage.ImageSource = userProfileImage;
                    profileImage.ContentType = ContentType.Image;
                }

            });
        }

        /// <summary>
        /// Builds the address section with three Auto rows, in order street, postal code and place.
        /// The place row is last and has no separator. The header text is uppercased.
        /// </summary>
        private AccordionItem GetAddressSection()
        {
            AccordionItem item = GetBaseItem(AppResources.Address.ToUpper());
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The builders assign street, zip and place; FillContactData fills them later.
            grid.Children.Add(GetStreetGrid(), 0, 0);
            grid.Children.Add(GetZipGrid(), 0, 1);
            grid.Children.Add(GetPlaceGrid(), 0, 2);

            item.Content = grid;

            return item;
        }

        /// <summary>
        /// Builds the contact section with two Auto rows: phone with a separator below, then mail
        /// without one as the last row.
        /// </summary>
        private AccordionItem GetContactSection()
        {
            AccordionItem item = GetBaseItem(AppResources.Contact.ToUpper());
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(GetPhoneGrid(), 0, 0);
            grid.Children.Add(GetMailGrid(), 0, 1);

            item.Content = grid;

            return item;
        }

        /// <summary>
        /// Both sections start expanded. The header background and the expand icon use the same
        /// Main background color, so the icon is drawn in the header's own color.
        /// </summary>
        private AccordionItem GetBaseItem(string label)
        {
            AccordionItem item = new AccordionItem()
            {
                Header = GetHeaderGrid(label),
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
        /// Wraps the section title in a transparent grid with 10 points of left padding. The
        /// label's 15-point top margin and bottom-aligned text place the title toward the bottom of
        /// the header.
        /// </summary>
        private Grid GetHeaderGrid(string label)
        {
            Grid grid = new Grid
            {
                Padding = new Thickness(10, 0, 0, 5),
                BackgroundColor = Color.Transparent
            };
            Label itemLabel = new Label
            {
                StyleId = "profile_page_header",
                AutomationId = "profile_page_header",
                Text = label,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 15, 0, 5)
            };

            itemLabel.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(itemLabel);

            return grid;
        }

        /// <summary>
        /// Builds a fresh popup on every call with a header (title and close button) and a content
        /// area (the value), stores it in popupLayout and returns it. The caller shows it at once.
        /// </summary>
        private SfPopupLayout GetPopupLayout(string headerText, string contentText)
        {
            popupLayout = new SfPopupLayout();

            popupLayout.PopupView.HeightRequest = 110;
            // A SizeCategory above 3 adds 10 points per step to both header and popup height. For
            // example, 5 gives a header of 45 + 20 = 65 and a height of 110 + 20 = 130, while 3 or
            // less gives 45 and 110.
            int fontSizeFactor = DependencyService.Get<Interfaces.IDeviceSettings>().SizeCategory();
            popupLayout.PopupView.HeaderHeight = 45 + (Math.Max(fontSizeFactor - 3, 0) * 10);
            popupLayout.PopupView.HeightRequest = 110 + (Math.Max(fontSizeFactor - 3, 0) * 10);
            // Only the header and content areas are shown; the built-in close button is off
            // because the header template adds its own.
            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowHeader = true;
            popupLayout.PopupView.ShowCloseButton = false;
            // The overlay behind the popup is drawn at 70% opacity in the theme's Overlay color,
            // and the popup appears without animation.
            popupLayout.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayout.PopupView.AnimationMode = AnimationMode.None;

            popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));

            popupLayout.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            //Header
            DataTemplate headerDataTemplate = new DataTemplate(() =>
            {

                // Column 0 (Star) holds the title and column 1 (Auto) the close button, so the
                // button keeps its width and the title is truncated instead.
                Grid grid = new Grid
                {
                    Padding = new Thickness(15, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                       new ColumnDefinition { Width = GridLength.Star },
                       new ColumnDefinition { Width = GridLength.Auto },
                    }
                };

                grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // Bold, large and on one line. A long field name is cut with an ellipsis at the
                // end.
                Label header = new Label
                {
                    StyleId = "profile_popup_header",
                    AutomationId = "profile_popup_header",
                    Text = headerText,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                header.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // On iOS the top margin is 13 instead of 15 and the 10-point right margin is
                // dropped.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    header.Margin = new Thickness(0, 13, 0, 0);
                }

                // Its command dismisses the popupLayout field, not a captured local. If another
                // popup has been created since, that later popup is the one dismissed.
                eSCloseButton close_button = new eSCloseButton
                {
                    Command = new Command
                    (() =>
                    {
                        popupLayout.Dismiss();
                    }),
                    Margin = new Thickness(0, 5, 0, 0)
                };
                grid.Children.Add(header, 0, 0);
                grid.Children.Add(close_button, 1, 0);
                return grid;
            });
            // DataTemplate calls the factory when the popup needs the view, so the header is built
            // at show time with the captured headerText.
            popupLayout.PopupView.HeaderTemplate = headerDataTemplate;

            //Content
            DataTemplate dataTemplate = new DataTemplate(() =>
            {

                // Shows the full value passed in, unlike the row labels, which FillContactData
                // shortens to a 25-character limit. Text that still does not fit is cut at the
                // end.
                Label content = new Label
                {
                    StyleId = "profile_popup_item",
                    AutomationId = "profile_popup_item",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Text = contentText
                };

                content.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // The 15-point side padding matches the header grid's 15-point left padding, so
                // title and value start at the same x.
                Grid contentGrid = new Grid
                {
                    Padding = new Thickness(15, 10, 15, 15),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                };

                contentGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                contentGrid.Children.Add(content);
                return contentGrid;
            });
            // Same lazy creation as the header: the label is built when the popup shows, with the
            // captured contentText.
            popupLayout.PopupView.ContentTemplate = dataTemplate;

            return popupLayout;
        }

        /// <summary>
        /// Builds the street row: row 0 holds caption and value, and row 1 holds a one-point
        /// separator. A tap anywhere in the row opens a popup with the street read from contact at
        /// tap time.
        /// </summary>
        Grid GetStreetGrid()
        {
            Grid mainGrid = new Grid
            {
                StyleId = "profile_page_street_grid",
                AutomationId = "profile_page_street_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            mainGrid.SetAppThemeColor(BackgroundColorProperty,
Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Both labels are later added without a cell, so they share cell 0,0. The caption
            // stays at the left, and the value's EndAndExpand option with end-aligned text pushes
            // it to the right edge.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Caption text comes from AppResources.Street, the same string used as the popup
            // title.
            Label sLabel = new Label
            {
                Text = AppResources.Street,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "profile_page_street_label",
                AutomationId = "profile_page_street_label"
            };

            sLabel.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Kept in the street field so FillContactData can write the shortened street into it.
            street = new Label
            {
                StyleId = "profile_page_street",
                AutomationId = "profile_page_street",
                Margin = new Thickness(0, 3, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            street.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(sLabel);
            grid.Children.Add(street);

            // A 1-point line at 75% opacity using the theme's dark separator color. It sits under
            // the value row in row 1.
            BoxView separator = new BoxView
            {
                StyleId = "profile_page_street_separator",
                AutomationId = "profile_page_street_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = 0.75,
                Margin = new Thickness(0, 3, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            mainGrid.Children.Add(grid, 0, 0);
            mainGrid.Children.Add(separator, 0, 1);

            // The handler reads contact.Street when tapped, not when built, so after a
            // ContactChanged the popup shows the new street.
            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += async (object sender, System.EventArgs args) =>
            {
                GetPopupLayout(AppResources.Street, contact.Street).Show(false);
            };
            mainGrid.GestureRecognizers.Add(singleTap);

            return mainGrid;
        }

        /// <summary>
        /// Same layout as the street row, with tighter vertical margins (2 above, 4 below). It
        /// holds the postal code and opens a popup with contact.Postalcode.
        /// </summary>
        Grid GetZipGrid()
        {
            Grid mainGrid = new Grid
            {
                StyleId = "profile_page_zip_grid",
                AutomationId = "profile_page_zip_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            mainGrid.SetAppThemeColor(BackgroundColorProperty,
Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The 2/4 vertical margins sit between the street row's 6/6 and the place row's 6/12.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 2, 0, 4),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Label sLabel = new Label
            {
                Text = AppResources.PLZ,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "profile_page_zip_label",
                AutomationId = "profile_page_zip_label"
            };

            sLabel.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The 100-point left margin keeps the value from starting under the caption, which
            // shares the same cell.
            zip = new Label
            {
                StyleId = "profile_page_zip",
                AutomationId = "profile_page_zip",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(100, 3, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            zip.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(sLabel);
            grid.Children.Add(zip);

            // Separates the postal code row from the place row below it.
            BoxView separator = new BoxView
            {
                StyleId = "profile_page_zip_separator",
                AutomationId = "profile_page_zip_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = 0.75,
                Margin = new Thickness(0, 3, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            mainGrid.Children.Add(grid, 0, 0);
            mainGrid.Children.Add(separator, 0, 1);

            // The popup reuses the PLZ resource string as its title.
            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += async (object sender, System.EventArgs args) =>
            {
                GetPopupLayout(AppResources.PLZ, contact.Postalcode).Show(false);
            };
            mainGrid.GestureRecognizers.Add(singleTap);

            return mainGrid;
        }

        /// <summary>
        /// Last row of the address section: a single row without a separator, with a 12-point
        /// bottom margin that closes the section. It opens a popup with contact.City.
        /// </summary>
        Grid GetPlaceGrid()
        {
            Grid mainGrid = new Grid
            {
                StyleId = "profile_page_place_grid",
                AutomationId = "profile_page_place_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            mainGrid.SetAppThemeColor(BackgroundColorProperty,
Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The 12-point bottom margin takes the place of a separator and gives the last row
            // more room below.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 12),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Label sLabel = new Label
            {
                Text = AppResources.Place,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "profile_page_place_label",
                AutomationId = "profile_page_place_label"
            };

            sLabel.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Shows the city; the field is named place, and the popup reads contact.City.
            place = new Label
            {
                StyleId = "profile_page_place",
                AutomationId = "profile_page_place",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(100, 3, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            place.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(sLabel);
            grid.Children.Add(place);

            mainGrid.Children.Add(grid, 0, 0);

            // The popup reads contact.City at tap time.
            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += async (object sender, System.EventArgs args) =>
            {
                GetPopupLayout(AppResources.Place, contact.City).Show(false);
            };
            mainGrid.GestureRecognizers.Add(singleTap);

            return mainGrid;
        }

        /// <summary>
        /// Builds the phone row, the first in the contact section, with caption, value and a
        /// separator below. A tap opens a popup with contact.Phone.
        /// </summary>
        Grid GetPhoneGrid()
        {
            Grid mainGrid = new Grid
            {
                StyleId = "profile_page_phone_grid",
                AutomationId = "profile_page_phone_grid",
                Margin = new Thickness(15, 5, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            mainGrid.SetAppThemeColor(BackgroundColorProperty,
Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // Uses the same 6/6 vertical margins as the street row, the first row of the other
            // section.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 6),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Label sLabel = new Label
            {
                Text = AppResources.Phone,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "profile_page_phone_label",
                AutomationId = "profile_page_phone_label"
            };

            sLabel.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The 100-point left margin keeps the number from starting under the caption.
            phone = new Label
            {
                StyleId = "profile_page_phone",
                AutomationId = "profile_page_phone",
                Margin = new Thickness(100, 3, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            phone.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(sLabel);
            grid.Children.Add(phone);

            BoxView separator = new BoxView
            {
                StyleId = "profile_page_phone_separator",
                AutomationId = "profile_page_phone_separator",
                Color = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                HeightRequest = 1,
                Opacity = 0.75,
                Margin = new Thickness(0, 3, 0, 0)
            };

            separator.SetAppThemeColor(BoxView.ColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            mainGrid.Children.Add(grid, 0, 0);
            mainGrid.Children.Add(separator, 0, 1);

            // The popup reads contact.Phone when tapped.
            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += async (object sender, System.EventArgs args) =>
            {
                GetPopupLayout(AppResources.Phone, contact.Phone).Show(false);
            };
            mainGrid.GestureRecognizers.Add(singleTap);

            return mainGrid;
        }

        /// <summary>
        /// Builds the mail row, last in the contact section: one row, no separator, 12-point bottom
        /// margin. A tap opens a popup with the full contact.Mail.
        /// </summary>
        Grid GetMailGrid()
        {
            Grid mainGrid = new Grid
            {
                StyleId = "profile_page_mail_grid",
                AutomationId = "profile_page_mail_grid",
                Margin = new Thickness(15, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            mainGrid.SetAppThemeColor(BackgroundColorProperty,
Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 12),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };

            grid.SetAppThemeColor(BackgroundColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Label sLabel = new Label
            {
                Text = AppResources.Email,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 3, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                StyleId = "profile_page_mail_label",
                AutomationId = "profile_page_mail_label"
            };

            sLabel.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Long addresses are shortened by FillContactData and cut at the end by the label; the
            // popup shows the full text.
            mail = new Label
            {
                StyleId = "profile_page_mail",
                AutomationId = "profile_page_mail",
                Margin = new Thickness(100, 3, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            mail.SetAppThemeColor(Label.TextColorProperty,
            Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            grid.Children.Add(sLabel);
            grid.Children.Add(mail);

            mainGrid.Children.Add(grid, 0, 0);

            // The popup reads contact.Mail when tapped.
            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += async (object sender, System.EventArgs args) =>
            {
                GetPopupLayout(AppResources.Email, contact.Mail).Show(false);
            };
            mainGrid.GestureRecognizers.Add(singleTap);

            return mainGrid;
        }

        /// <summary>
        /// Receives DataUiManager's "ContactChanged" message while the page is visible, and acts
        /// only when the event arguments report IsComplete. It is async void, so every failure,
        /// including one from the loads, goes to Crashes.TrackError and nothing reaches the sender.
        /// </summary>
        private async void OnContactChanged(object sender, DataReceivedEventArgs args)
        {
            try
            {
                if (args.IsComplete)
                {
                    // Takes the contact from DataUiManager.Instance, not from the event arguments,
                    // so the page shows whatever contact the manager holds now.
                    this.contact = DataUiManager.Instance.Contact;

                    // The refill is queued to the main thread and not awaited, so the loads below
                    // start without waiting for the labels to update.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FillContactData();
                    });

                    //load the messages and appointments
                    await DataUiManager.Instance.LoadMessages(true, false);
                    // The window starts at midnight today and ends one millisecond before the same
                    // time one calendar month later. If it is 14:30 on day D, it runs from D 00:00
                    // to 14:29:59.999 on D plus one month.
                    DateTime now = DateTime.Now;
                    DateTime start = now.Date;
                    DateTime end = now.AddMonths(1).AddMilliseconds(-1);
                    await DataUiManager.Instance.LoadCalendarAppointmentsAsync(start, end, true, false);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Copies the contact's fields into the labels, skipping any label whose builder has not
        /// run yet. With a null contact, the name shows the settings_no_name text and every other
        /// label is cleared.
        /// </summary>
        private void FillContactData()
        {
            if (contact != null)
            {
                if (name != null)
                {
                    // Each label is set to empty before it gets its value. Name and position are
                    // shown unchanged, while the five detail values below go through
                    // StringHelper.ShortenString.
                    name.Text = string.Empty;
                    name.Text = contact.Displayname;
                }
                if (position != null)
                {
                    position.Text = string.Empty;
                    position.Text = contact.Position;
                }

                if (street != null)
                {
                    street.Text = string.Empty;
                    // The value is passed to StringHelper.ShortenString with a limit of 25 and
                    // "..." as suffix. The row popup still shows the full value from contact.
                    street.Text = StringHelper.ShortenString(contact.Street, 25, "...");
                }
                if (zip != null)
                {
                    zip.Text = string.Empty;
                    zip.Text = StringHelper.ShortenString(contact.Postalcode, 25, "...");
                }
                if (place != null)
                {
                    place.Text = string.Empty;
                    place.Text = StringHelper.ShortenString(contact.City, 25, "...");
                }
                if (mail != null)
                {
                    mail.Text = string.Empty;
                    mail.Text = StringHelper.ShortenString(contact.Mail, 25, "...");
                }
                if (phone != null)
                {
                    phone.Text = string.Empty;
                    phone.Text = StringHelper.ShortenString(contact.Phone, 25, "...");
                }
            }
            else
            {
                // The only placeholder text: a missing contact shows the localized no-name string
                // instead of leaving the header empty.
                if (name != null)
                {
                    name.Text = AppResources.settings_no_name;
                }
                if (position != null)
                {
                    // Position and the five detail values are cleared, so text from an earlier
                    // contact does not stay on screen.
                    position.Text = string.Empty;
                }

                if (street != null)
                {
                    street.Text = string.Empty;
                }
                if (zip != null)
                {
                    zip.Text = string.Empty;
                }
                if (place != null)
                {
                    place.Text = string.Empty;
                }
                if (mail != null)
                {
                    mail.Text = string.Empty;
                }
                if (phone != null)
                {
                    phone.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Updates the contact data async.
        /// </summary>
        private async void PullToRefresh_Refreshing(object sender, System.EventArgs args)
        {
            // The try covers every step, so a failed load still ends in the catch, which logs the
            // error and stops the spinner.
            try
            {
                // Shows the spinner for the whole reload; it is switched off at the end of the try
                // and in the catch.
                pullToRefresh.IsRefreshing = true;

                // Force next authentification to be fresh to invoke fresh token
                DataManagerComp.Instance.EsAuthManager.FreshUserRequested(false);

                // Not awaited, so the image load starts without waiting for the contact. The
                // labels are refilled only through OnContactChanged, not in this method.
                DataUiManager.Instance.LoadContactAsync(true);
                // Loads new bytes into DataUiManager.ProfileImage; the avatar redraws from them in
                // SetProfileImage, which runs on the next OnAppearing.
                await DataUiManager.Instance.LoadProfileImage(true);

                // The old value is kept so the code below acts only when the flag changes.
                var prevProfileImageEditable = isProfileImageEditable;
                // Blocks on the async query with .Result, as in the constructor.
                this.isProfileImageEditable = DataUiManager.Instance.GetProfileImageChangeable().Result;

                // Adds the tap and shows the label only on a change from not editable to editable.
                // If the flag stays true, nothing is added, so rightGrid never collects a second
                // recognizer.
                if (isProfileImageEditable && prevProfileImageEditable != isProfileImageEditable)
                {
                    var image_tap = new TapGestureRecognizer
                    {
                        Command = new Command
                        (() =>
                        {
                            this.Navigation.PushAsync(new ProfileImagePage(profileImage.ImageSource));
                        })
                    };
                    rightGrid.GestureRecognizers.Add(image_tap);
                    // Mirrors the setup GetHeader does when the page is built already editable.
                    editImage.IsVisible = true;

                }
                else if (!isProfileImageEditable & prevProfileImageEditable)
                {
                    // On a change from editable to not editable, hides the label and removes every
                    // recognizer on rightGrid, which only ever holds the avatar tap.
                    editImage.IsVisible = false;
                    rightGrid.GestureRecognizers.Clear();
                }

                // Reached only on success; the catch resets the spinner on failure.
                pullToRefresh.IsRefreshing = false;

            }
            catch (Exception e)
            {
                // Logs the error; the refresh is abandoned, and data already loaded before the
                // failure stays in DataUiManager.
                Crashes.TrackError(e);
                pullToRefresh.IsRefreshing = false;
            }
        }
    }
}
