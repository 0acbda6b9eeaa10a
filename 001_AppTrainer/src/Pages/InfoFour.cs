/*
 * Shows a scrollable info panel with a localized image, a separator, a bold header and body text
 * in a single-column grid whose colors come from the app's light and dark style settings. The
 * constructor picks the German or English image, with an alternate for shorter Android displays,
 * and puts the grid inside a ScrollView. Each size change calls the handler, which sets the icon
 * height and the margins on the fields for tablet or phone, landscape or portrait, and iOS or
 * Android.
 */
using System;
using System.Threading;
using AppTrainer.Controls;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Pages
{
    public class InfoFour : ContentView
    {
        /// <summary>
        /// These three views are fields because the size handler changes their margin, height or
        /// scale; the header and body labels stay locals because they are set only once.
        /// </summary>
        private Grid root;
        private Image icon;
        private esSeparator sep;

        // Defines public class constructor
        public InfoFour()
        {
            // The handler dereferences root, icon and sep, and all of them are assigned later in
            // this constructor.
            SizeChanged += InfoFour_SizeChanged;

            StyleId = $"info_page_four";
            AutomationId = $"info_page_four";

            // Each SetAppThemeColor call keeps a light and a dark value and applies the one for
            // the active theme, so colors change with the theme and no handler is needed.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            // The first three rows are Auto-sized to their content, and the final Star row gives
            // the leftover height to the body text.
            root = new Grid
            {
                StyleId = $"info_grid_four",
                AutomationId = $"info_grid_four",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 25, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                }
            };

            root.SetAppThemeColor(Grid.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var header = new Label
            {
                StyleId = $"info_grid_four_label_one",
                AutomationId = $"info_grid_four_label_one",
                Text = AppResources.info_page_four_header,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Starts at 350; the handler changes it on tablets and in some portrait phone cases,
            // and keeps it wherever no branch sets a height.
            icon = new Image
            {
                StyleId = $"info_grid_four_icon",
                AutomationId = $"info_grid_four_icon",
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 350
            };

            // The check needs the "de-" prefix with a region, as in de-AT, so a neutral "de" name
            // falls through to the English images.
            if (Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-"))
            {
                icon.Source = Register.ImageInfoPageFourDe;

                // An Android display height of 1800 passes this test and gets the alternate image,
                // the same case in which the portrait phone branch later sets the height to 250.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                {
                    icon.Source = Register.ImageInfoPageFour2De;
                }
            }
            else
            {
                icon.Source = Register.ImageInfoPageFourEn;

                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                {
                    icon.Source = Register.ImageInfoPageFour2En;
                }
            }

            sep = new esSeparator
            {
                StyleId = $"info_grid_four_separator",
                AutomationId = $"info_grid_four_separator",
                Orientation = SeparatorOrientation.Horizontal,
                StrokeType = StrokeType.SingleLine,
                SpacingBefore = 0,
                SpacingAfter = 0,
                Margin = new Thickness(0, 10, 0, 10)
            };

            sep.SetAppThemeColor(esSeparator.ColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var text = new Label
            {
                StyleId = $"info_grid_four_label_four",
                AutomationId = $"info_grid_four_label_four",
                Text = AppResources.info_page_four_text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 40)
            };

            text.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Column 0 and rows 0 to 3 put the icon first and the text last, whatever order the
            // views were created in.
            root.Children.Add(icon, 0, 0);
            root.Children.Add(sep, 0, 1);
            root.Children.Add(header, 0, 2);
            root.Children.Add(text, 0, 3);

            var scroll = new ScrollView
            {
                Content = root
            };

            Content = scroll;
        }

        /// <summary>
        /// Every call changes the existing views in place with no reset, so values set earlier stay
        /// until a later branch overwrites them.
        /// </summary>
        private void InfoFour_SizeChanged(object sender, EventArgs e)
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        icon.HeightRequest = 450;
                    }
                    else
                    {
                        icon.HeightRequest = 400;
                    }
                }
                else
                {
                    // Landscape never resets Scale, so a tablet keeps the 0.9 scale after it
                    // rotates out of portrait.
                    icon.Scale = 0.9;
                    icon.HeightRequest = 700;
                }
            }

            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    icon.Margin = new Thickness(0, 0, 0, 0);
                    sep.Margin = new Thickness(0, 5, 0, 5);

                    // If the service reports no frameless screen, root.Margin is left unchanged
                    // and keeps its earlier value, which is zero after a portrait pass.
                    var isFrameless = DependencyService.Get<IDeviceSettings>().Frameless();
                    if (isFrameless && Device.Idiom != TargetIdiom.Tablet)
                    {
                        root.Margin = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    icon.Margin = new Thickness(0, 0, 0, 0);
                    sep.Margin = new Thickness(0, 10, 0, 10);
                    root.Margin = new Thickness(0, 0, 0, 0);

                    // Only iOS is affected: a height of 2300 or 1200 gets an 8 separator margin,
                    // and 1600 keeps the 10 set just above.
                    if (DeviceDisplay.MainDisplayInfo.Height > 2000 || DeviceDisplay.MainDisplayInfo.Height < 1350)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            sep.Margin = new Thickness(0, 8, 0, 8);
                        }
                    }

                    if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                    {
                        icon.HeightRequest = 250;
                    }

                    // Later tests overwrite earlier ones: iOS at 2100 gets 500 and then 400; 1300
                    // gets 320; exactly 1350 matches no test and keeps its earlier height.
                    if (DeviceDisplay.MainDisplayInfo.Height > 1350 && Device.RuntimePlatform == Device.iOS)
                    {
                        icon.HeightRequest = 500;
                    }

                    if (DeviceDisplay.MainDisplayInfo.Height < 1350 && Device.RuntimePlatform == Device.iOS)
                    {
                        icon.HeightRequest = 320;
                    }

                    if (DeviceDisplay.MainDisplayInfo.Height > 2000 && Device.RuntimePlatform == Device.iOS)
                    {
                        icon.HeightRequest = 400;
                    }
                }
            }
        }
    }
}
