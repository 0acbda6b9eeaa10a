/*
 * Builds the first info page: an image, a separator, a bold header and a body text stacked in a
 * grid inside a ScrollView, all coloured from the light and dark theme values in
 * App.AppConfiguration. The constructor picks the image once, from the current culture and, on
 * Android, the display height. The SizeChanged handler then re-tunes the image height, scale and
 * the margins on every resize. It works on the same root, icon and sep fields the constructor
 * fills.
 */
using System;
using System.Threading;
using AppTrainer.Controls;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppTrainer.Pages
{
    public class InfoOne : ContentView
    {
        /// <summary>
        /// Kept as fields rather than locals because InfoOne_SizeChanged changes their margins and
        /// sizes after construction.
        /// </summary>
        private Grid root;
        private Image icon;
        esSeparator sep;
        public InfoOne()
        {
            // The handler reads root, icon and sep; layout, and so SizeChanged, only happens after
            // the constructor has assigned all three.
            SizeChanged += InfoOne_SizeChanged;
            // The view itself takes the Main background while the grid below takes Primary, so the
            // Main colour shows only where root.Margin leaves a gap, such as the 30-unit left
            // margin set for frameless phones in landscape.
            this.SetAppThemeColor(
                BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main)
            );
            StyleId = "info_page_one";
            AutomationId = "info_page_one";

            // The three Auto rows hold icon, separator and header at their natural height; the
            // Star row gives the body text whatever height is left.
            root = new Grid
            {
                StyleId = "info_grid_one",
                AutomationId = "info_grid_one",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 25, 10, 0),
                RowDefinitions =
                        {
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                        },
            };

            root.SetAppThemeColor(
                BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary)
            );

            var infoOneLabelOne = new Label()
            {
                StyleId = "info_grid_one_label_one",
                AutomationId = "info_grid_one_label_one",
                Text = AppResources.info_page_one_header,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };

            infoOneLabelOne.SetAppThemeColor(
                Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            // 350 is only the starting height; InfoOne_SizeChanged replaces it for tablets and for
            // most phone cases.
            icon = new Image
            {
                StyleId = "info_grid_one_icon",
                AutomationId = "info_grid_one_icon",
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 350,
            };

            // Culture names such as "de-DE" or "de-AT" match; a bare neutral "de" or any other
            // language falls to the English images.
            if (Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-"))
            {
                icon.Source = Register.ImageInfoPageOneDe;

                // MainDisplayInfo.Height is in pixels. An Android display 1920 px high gets the
                // alternate image; one 2340 px high keeps the standard one. The same 1950 limit
                // selects the 250 height in the resize handler.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                {
                    icon.Source = Register.ImageInfoPageOne2De;
                }
            }

            else
            {
                icon.Source = Register.ImageInfoPageOneEn;

                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                {
                    icon.Source = Register.ImageInfoPageOne2En;
                }
            }

            

            // The 10-unit top and bottom margin matches the phone portrait value the handler sets
            // again later.
            sep = new esSeparator
            {
                StyleId = "info_grid_one_separator",
                AutomationId = "info_grid_one_separator",
                Orientation = SeparatorOrientation.Horizontal,
                StrokeType = StrokeType.SingleLine,
                SpacingAfter = 0,
                SpacingBefore = 0,
                Margin = new Thickness(0, 10, 0, 10),
            };

            sep.SetAppThemeColor(
                esSeparator.ColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            var infoOneLabelTwo = new Label()
            {
                StyleId = "info_grid_one_label_two",
                AutomationId = "info_grid_one_label_two",
                Text = AppResources.info_page_one_text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 40),
            };

            infoOneLabelTwo.SetAppThemeColor(
                Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            // The image goes in row 0 and the header in row 2, below the separator.
            root.Children.Add(icon, 0, 0);
            root.Children.Add(sep, 0, 1);
            root.Children.Add(infoOneLabelOne, 0, 2);
            root.Children.Add(infoOneLabelTwo, 0, 3);

            // The ScrollView lets the page scroll when the fixed image height plus the text is
            // taller than the screen, as in phone landscape.
            var offlineScroll = new ScrollView
            {
                Content = root,
            };

            Content = offlineScroll;
        }

        /// <summary>
        /// Runs on every size change, including rotation. Idioms other than Tablet and Phone, such
        /// as desktop, keep the constructor values.
        /// </summary>
        void InfoOne_SizeChanged(object sender, EventArgs e)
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
                    // Scale shrinks the drawn image to 90% without changing its 700-unit layout
                    // height; the landscape branch sets no Scale, so 0.9 stays after rotating
                    // back.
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

                    // Frameless comes from the platform's IDeviceSettings registered with
                    // DependencyService. If it returns false, root.Margin keeps whatever value it
                    // had before, for example the zero set in portrait.
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        root.Margin = new Thickness(30, 0, 0, 0);
                    }

                }
                else
                {
                    icon.Margin = new Thickness(0, 0, 0, 0);
                    sep.Margin = new Thickness(0, 10, 0, 10);
                    root.Margin = new Thickness(0, 0, 0, 0);

                    // On iOS, tall (over 2000 px) and short (under 1350 px) displays get a tighter
                    // 8-unit separator margin instead of 10.
                    if (DeviceDisplay.MainDisplayInfo.Height > 2000 || DeviceDisplay.MainDisplayInfo.Height < 1350)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            sep.Margin = new Thickness(0, 8, 0, 8);
                        }
                    }

                    // These checks run in order, and a later match overwrites an earlier one. An
                    // iOS display 2436 px high first gets 500, then 400. An iOS display exactly
                    // 1350 px high matches none of them and keeps its previous height.
                    if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                    {
                        icon.HeightRequest = 250;
                    }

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
