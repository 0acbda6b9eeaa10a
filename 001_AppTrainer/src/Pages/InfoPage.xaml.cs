/*
 * Builds an intro screen whose first grid row holds a horizontal carousel of five pages. The
 * carousel's items are the integers 1 to 5, and a nested template selector turns each integer into
 * one of five view types, so the item list and the switch must stay in step. The outer grids use
 * fixed light-mode colors, while the carousel's background and indicator colors are bound per
 * theme. The status bar color is set once, from the theme at construction.
 */
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using CarouselView.FormsPlugin.Abstractions;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AppTrainer.Pages
{
    public class InfoPage : ContentPage
    {
        public View RealContent { get; set; }

        public InfoPage()
        {
            Title = AppResources.Intro;
            StyleId = "intro_page";
            AutomationId = "intro_page";

            // Row 0 is Auto and holds all the content. Row 1 is an empty Star row that takes the
            // leftover height.
            var layout = new Grid
            {
                StyleId = "intro_grid",
                AutomationId = "intro_grid",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 15),
                BackgroundColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    }
            };
            // Off iOS, the inner grid uses a bottom padding of -10 and the primary background. iOS
            // replaces these with a bottom padding of 10 and the main background.
            var grid = new Grid
            {
                BackgroundColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Padding = new Thickness(0, 0, 0, -10)
            };
            if (Device.RuntimePlatform == "iOS")
            {
                grid.BackgroundColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main);
                grid.Padding = new Thickness(0, 0, 0, 10);
            }
            grid.Children.Add(CreateRealContent());
            layout.Children.Add(grid, 0, 0);

            Content = layout;


            if (App.OSAppTheme == OSAppTheme.Dark)
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor);
            }
            else
            {
                DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(App.AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor);
            }
        }

        /// <summary>
        /// Creates the five templates once per selector and returns the same instance each time an
        /// item with that value is shown.
        /// </summary>
        private class CarouselTemplateSelector : DataTemplateSelector
        {
            private readonly DataTemplate _templateOne;
            private readonly DataTemplate _templateTwo;
            private readonly DataTemplate _templateThree;
            private readonly DataTemplate _templateFour;
            private readonly DataTemplate _templateFive;

            public CarouselTemplateSelector()
            {
                _templateOne = new DataTemplate(typeof(InfoOne));
                _templateTwo = new DataTemplate(typeof(InfoTwo));
                _templateThree = new DataTemplate(typeof(InfoThree));
                _templateFour = new DataTemplate(typeof(InfoFour));
                _templateFive = new DataTemplate(typeof(InfoFive));
            }

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                // Items are unboxed as int, so ItemsSource must hold ints, and any other type
                // throws InvalidCastException. Values 2 to 5 map to their own pages. Every other
                // int, including 1, 0 or 6, falls through to InfoOne.
                var index = (int)item;

                switch (index)
                {
                    case 2:
                        return _templateTwo;
                    case 3:
                        return _templateThree;
                    case 4:
                        return _templateFour;
                    case 5:
                        return _templateFive;
                    default:
                        return _templateOne;
                }
            }
        }

        private static View CreateRealContent()
        {
            var carousel = new CarouselViewControl
            {
                StyleId = "info_carousel",
                AutomationId = "info_carousel",
                ItemsSource = new List<int> { 1, 2, 3, 4, 5 },
                ItemTemplate = new CarouselTemplateSelector(),
                Position = 0,
                InterPageSpacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = CarouselViewOrientation.Horizontal,
                ShowIndicators = true
            };
            // These bindings switch with the theme: the background uses the main color, the dots
            // use the indicator color and the current dot uses the primary color.
            carousel.SetAppThemeColor(CarouselViewControl.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            carousel.SetAppThemeColor(CarouselViewControl.IndicatorsTintColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Indicator), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Indicator));
            carousel.SetAppThemeColor(CarouselViewControl.CurrentPageIndicatorTintColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));

            return carousel;
        }
    }
}
