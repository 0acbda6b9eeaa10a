/*
 * Builds the third info page with the same layout as the first: an image, a separator, a bold
 * header and a body text in a grid wrapped in a ScrollView, each coloured per light or dark theme.
 * The image is chosen once in the constructor from the culture and, on Android, the pixel height
 * of the display. The SizeChanged handler adjusts the image height, scale and the separator and
 * grid margins each time the view is resized. The handler uses the root, icon and sep fields
 * filled by the constructor.
 */
using System;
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
    public class InfoThree : ContentView
    {
        /// <summary>
        /// Fields so InfoThree_SizeChanged can reach the grid, image and separator after
        /// construction.
        /// </summary>
        private Grid root;
        private Image icon;
        esSeparator sep;
        public InfoThree()
        {
            // The handler touches root, icon and sep; they are all assigned in this constructor
            // before any layout can raise SizeChanged.
            SizeChanged += InfoThree_SizeChanged;
            StyleId = "info_page_three";
            AutomationId = "info_page_three";

            // The outer view uses the Main background and the grid uses Primary; the Main colour
            // is visible only through root.Margin, such as the 30-unit left inset for frameless
            // phones in landscape.
            this.SetAppThemeColor(
                BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main)
            );

            // Auto rows size icon, separator and header to their content; the final Star row gives
            // the body text the remaining height.
            root = new Grid
            {
                StyleId = "info_grid_three",
                AutomationId = "info_grid_three",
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

            var infoThreeLabelOne = new Label()
            {
                StyleId = "info_grid_three_label_one",
                AutomationId = "info_grid_three_label_one",
                Text = AppResources.info_page_three_header,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };

            infoThreeLabelOne.SetAppThemeColor(
                Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            // The Source given here is always replaced by the culture check below; 350 is the
            // height until the resize handler overrides it.
            icon = new Image
            {
                StyleId = "info_grid_three_icon",
                AutomationId = "info_grid_three_icon",
                Source = Register.ImageInfoPageThreeDe,
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 350,
            };

            // "de-CH" or "de-DE" select the German images; every culture name not starting with
            // "de-", including a bare "de", selects English.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-"))
            {
                icon.Source = Register.ImageInfoPageThreeDe;

                // Height is in pixels. A 1920 px Android display uses the alternate image, while a
                // 2400 px one keeps the standard image; the handler uses the same 1950 limit for
                // its 250 height.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                {
                    icon.Source = Register.ImageInfoPageThree2De;
                }
            }

            else
            {
                icon.Source = Register.ImageInfoPageThreeEn;

                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == Device.Android)
                {
                    icon.Source = Register.ImageInfoPageThree2En;
                }
            }

            // The 10-unit vertical margin is also the portrait phone value reapplied by the
            // handler.
            sep = new esSeparator
            {
                StyleId = "info_grid_three_separator",
                AutomationId = "info_grid_three_separator",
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

            var infoThreeLabelTwo = new Label()
            {
                StyleId = "info_grid_three_label_two",
                AutomationId = "info_grid_three_label_two",
                Text = AppResources.info_page_three_text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 40),
            };

            infoThreeLabelTwo.SetAppThemeColor(
                Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary)
            );

            // The order is image, separator, header and then body, so the header sits below the
            // image.
            root.Children.Add(icon, 0, 0);
            root.Children.Add(sep, 0, 1);
            root.Children.Add(infoThreeLabelOne, 0, 2);
            root.Children.Add(infoThreeLabelTwo, 0, 3);

            // Scrolling covers cases where the fixed image height and the text exceed the visible
            // height, such as phones in landscape.
            var offlineScroll = new ScrollView
            {
                Content = root,
            };

            Content = offlineScroll;
        }

        /// <summary>
        /// Called on every resize, including orientation changes. Only Tablet and Phone idioms are
        /// handled; other idioms keep the constructor's values.
        /// </summary>
        void InfoThree_SizeChanged(object sender, EventArgs e)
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
                    // Scale draws the image at 90% while the layout still reserves 700 units;
                    // landscape never resets Scale, so it remains 0.9 after rotation.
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

                    // When the platform's IDeviceSettings reports a frameless device, the grid is
                    // shifted 30 units from the left. Otherwise root.Margin is left as it was.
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

                    // iOS only: displays above 2000 px or below 1350 px tighten the separator
                    // margin from 10 to 8.
                    if (DeviceDisplay.MainDisplayInfo.Height > 2000 || DeviceDisplay.MainDisplayInfo.Height < 1350)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            sep.Margin = new Thickness(0, 8, 0, 8);
                        }
                    }

                    // Evaluated top to bottom, with the last match winning. For example, iOS at
                    // 2688 px gets 500, then 400. iOS at 1334 px gets 320. iOS at exactly 1350 px
                    // matches nothing and keeps the earlier height.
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
