/*
 * Builds a scrollable information view that stacks a picture, a separator, a bold heading and body
 * text in a four-row grid, with light and dark colours read from the app configuration. The
 * constructor chooses a German or English image from the current culture, and a second image
 * variant on Android displays that are 1950 pixels tall or less. After that, every size change
 * runs the handler, which resizes the image and adjusts the separator and grid margins. It picks
 * those values from the device idiom, the orientation, the platform and the display height.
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
    public class InfoTwo : ContentView
    {
        /// <summary>
        /// Kept as a field so the size handler can change its margin on phones.
        /// </summary>
        readonly Grid root;
        readonly Image icon;
        readonly esSeparator sep;

        public InfoTwo()
        {
            // The handler reads root, icon and sep, which the constructor assigns below.
            SizeChanged += InfoTwo_SizeChanged;

            StyleId = "info_page_two";
            AutomationId = "info_page_two";

            this.SetAppThemeColor(BackgroundColorProperty,
                                   Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                                   Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

            root = new Grid
            {
                StyleId = "info_grid_two",
                AutomationId = "info_grid_two",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 25, 10, 0),
            };

            // The three Auto rows size to their content and the final Star row takes the remaining
            // height.
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            root.SetAppThemeColor(BackgroundColorProperty,
                                  Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                                  Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var info_grid_two_label_one = new Label
            {
                StyleId = "info_grid_two_label_one",
                AutomationId = "info_grid_two_label_one",
                Text = AppResources.info_page_two_header,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            info_grid_two_label_one.SetAppThemeColor(Label.TextColorProperty,
                                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            icon = new Image
            {
                StyleId = "info_grid_two_icon",
                AutomationId = "info_grid_two_icon",
                Margin = new Thickness(0, 0, 0, 0),
                HeightRequest = 350
            };

            // A culture name such as "de-DE" or "de-AT" matches this prefix, but a neutral name
            // like "de" has no hyphen and falls through to the English image.
            if (Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-"))
            {
                icon.Source = Register.ImageInfoPageTwoDe;
                // MainDisplayInfo.Height is in physical pixels, so a 1920-pixel-tall Android
                // screen takes this branch. The same 1950 limit appears in the handler, where it
                // shrinks the icon to 250.
                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
                {
                    icon.Source = Register.ImageInfoPageTwo2De;
                }
            }
            else
            {
                icon.Source = Register.ImageInfoPageTwoEn;
                if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
                {
                    icon.Source = Register.ImageInfoPageTwo2En;
                }
            }

            sep = new esSeparator
            {
                StyleId = "info_grid_two_separator",
                AutomationId = "info_grid_two_separator",
                Orientation = SeparatorOrientation.Horizontal,
                StrokeType = StrokeType.Center,
                SpacingAfter = 0,
                SpacingBefore = 0,
                Margin = new Thickness(0, 10, 0, 10)
            };

            sep.SetAppThemeColor(esSeparator.ColorProperty,
                                 Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                 Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var info_grid_two_label_two = new Label
            {
                StyleId = "info_grid_two_label_two",
                AutomationId = "info_grid_two_label_two",
                Text = AppResources.info_page_two_text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 40),
            };

            info_grid_two_label_two.SetAppThemeColor(Label.TextColorProperty,
                                                     Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                                                     Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Row order differs from creation order, so the heading sits below the image and
            // separator and the body text fills the Star row.
            root.Children.Add(icon, 0, 0);
            root.Children.Add(sep, 0, 1);
            root.Children.Add(info_grid_two_label_one, 0, 2);
            root.Children.Add(info_grid_two_label_two, 0, 3);

            // The ScrollView lets content taller than the view scroll instead of being clipped.
            var sc = new ScrollView { Content = root };
            Content = sc;
        }

        /// <summary>
        /// The Tablet and Phone branches are independent, and any other idiom leaves the layout
        /// unchanged. Because this runs on every size change, a margin set for one orientation
        /// stays until the other branch overwrites it. That is why portrait resets root.Margin to
        /// zero.
        /// </summary>
        private void InfoTwo_SizeChanged(object sender, EventArgs e)
        {
            //Tablet
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // The tablet height request is 450 for iOS landscape, 400 for other landscape and
                // 700 for portrait.
                var y = 0;
                //Landscape
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        y = 450;
                    }
                    else
                    {
                        y = 400;
                    }
                }
                //Portrait
                else
                {

                    icon.Scale = 0.9;
                    y = 700;
                }

                icon.HeightRequest = y;
            }

            //Phone
            if (Device.Idiom == TargetIdiom.Phone)
            {
                //Landscape
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    icon.Margin = new Thickness(0, 0, 0, 0);

                    sep.Margin = new Thickness(0, 5, 0, 5);

                    // Frameless comes from the platform implementation of IDeviceSettings. When it
                    // returns true, the grid gets a 30-unit left inset in phone landscape, and
                    // that inset is cleared again in portrait.
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        root.Margin = new Thickness(30, 0, 0, 0);
                    }
                }
                //Portrait
                else
                {
                    icon.Margin = new Thickness(0, 0, 0, 0);

                    sep.Margin = new Thickness(0, 10, 0, 10);

                    root.Margin = new Thickness(0, 0, 0, 0);

                    // On iOS, phones taller than 2000 or shorter than 1350 pixels get a separator
                    // margin of 8 instead of 10.
                    if (DeviceDisplay.MainDisplayInfo.Height > 2000 || DeviceDisplay.MainDisplayInfo.Height < 1350)
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            sep.Margin = new Thickness(0, 8, 0, 8);
                        }
                    }

                    // These checks run in order, so a later match overrides an earlier one. An iOS
                    // height of 2436 first gets 500, then 400. A height of 1334 gets 320. An iOS
                    // height of exactly 1350, or an Android height above 1950, matches none of
                    // them and keeps the previous HeightRequest.
                    if (DeviceDisplay.MainDisplayInfo.Height <= 1950 && Device.RuntimePlatform == "Android")
                    {
                        icon.HeightRequest = 250;
                    }

                    if (DeviceDisplay.MainDisplayInfo.Height > 1350 && Device.RuntimePlatform == "iOS")
                    {
                        icon.HeightRequest = 500;
                    }

                    if (DeviceDisplay.MainDisplayInfo.Height < 1350 && Device.RuntimePlatform == "iOS")
                    {
                        icon.HeightRequest = 320;
                    }

                    if (DeviceDisplay.MainDisplayInfo.Height > 2000 && Device.RuntimePlatform == "iOS")
                    {
                        icon.HeightRequest = 400;
                    }
                }
            }
        }
    }
}
