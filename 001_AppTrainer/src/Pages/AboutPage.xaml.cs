/*
 * Builds an about screen as a three-row grid: an SVG logo on top, a web view in the middle and a
 * button at the bottom that pushes the intro carousel page. The web view shows an embedded HTML
 * file, which is filled through string.Format with localized lines converted to HTML and with the
 * app version. The constructor picks the light or dark HTML file and the status bar color once,
 * from the theme in effect at that moment. Background colors are bound per theme, so they do
 * follow later theme switches. A SizeChanged handler adjusts the grid padding on iOS for
 * orientation and frameless phones.
 */
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Tools;
using Microsoft.AppCenter.Crashes;
using System;
using System.IO;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppTrainer.Pages
{
    public class AboutPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so AboutPage_SizeChanged can change its padding after construction.
        /// </summary>
        Grid layout;

        public View RealContent { get; set; }

        private Elements.Buttons.eSDefaultButton infoButton;

        public AboutPage()
        {
            StyleId = "about_page";
            AutomationId = "about_page";
            Title = AppResources.Info;
            NavigationPage.SetBackButtonTitle(this, "");
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            SizeChanged += AboutPage_SizeChanged;

            // Rows are Star, Auto, Star: the middle row takes the web view's measured height, and
            // the logo and button rows split the remaining height equally.
            layout = new Grid
            {
                Padding = new Thickness(10, 20, 10, 20),
                StyleId = "about_grid",
                AutomationId = "about_grid",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    }
            };

            layout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // All three children go in column 0, rows 0 to 2 in order: logo, web view, info
            // button.
            layout.Children.Add(GetLogo(), 0, 0);
            layout.Children.Add(CreateRealContent(), 0, 1);
            layout.Children.Add(GetInfoButton(), 0, 2);

            Content = layout;

            // This runs only once, here, so the status bar color does not follow a theme switch
            // made while the page exists.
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
        /// Acts only on iOS. Landscape on a frameless phone (not a tablet) widens the left padding
        /// to 40. Landscape on any other iOS device leaves the padding as it was. Portrait resets
        /// it to 10,20,10,15, so rotating back undoes the 40.
        /// </summary>
        private void AboutPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    //frameless iphone
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        layout.Padding = new Thickness(40, 20, 10, 15);
                    }
                }
                else
                {
                    layout.Padding = new Thickness(10, 20, 10, 15);
                }
            }
        }

        private View GetLogo()
        {
            // Margin starts with only a bottom of 10. A light logo whose name has the prefix
            // checked below gets a left inset of 30 and a bottom of 6. An iOS display taller than
            // 1350 then overrides both: for example, height 1400 on iOS gives 30,15,0,15 whatever
            // the logo.
            var margin = new Thickness(0, 0, 0, 10);
            if (App.AppConfiguration.AppStyle.Logos.AboutLight.Name.StartsWith("valdalor_logo"))
            {
                margin = new Thickness(30, 0, 0, 6);
            }

            if (DeviceDisplay.MainDisplayInfo.Height > 1350 && Device.RuntimePlatform == "iOS")
            {
                margin = new Thickness(30, 15, 0, 15);
            }
            var svgLogo = new TwinTechsForms.NControl.SvgImageView { SvgAssembly = typeof(App).GetTypeInfo().Assembly };
            svgLogo.Margin = margin;
            // Width and height come only from the light logo's settings, so the dark logo is drawn
            // at the same size.
            svgLogo.WidthRequest = App.AppConfiguration.AppStyle.Logos.AboutLight.Width;
            svgLogo.HeightRequest = App.AppConfiguration.AppStyle.Logos.AboutLight.Height;
            svgLogo.StyleId = "about_svg_logo";
            svgLogo.AutomationId = "about_svg_logo";
            svgLogo.HorizontalOptions = LayoutOptions.Center;
            // The resource path is the namespace prefix plus the configured file name, and
            // SetOnAppTheme swaps between the light and dark files when the theme changes.
            svgLogo.SetOnAppTheme<FileImageSource>(TwinTechsForms.NControl.SvgImageView.SvgPathProperty, "AppTrainer.ScalableVectorGraphics." + App.AppConfiguration.AppStyle.Logos.AboutLight.Name, "AppTrainer.ScalableVectorGraphics." + App.AppConfiguration.AppStyle.Logos.AboutDark.Name);
            return svgLogo;
        }

        private WebView CreateRealContent()
        {
            var xamlstring = @"<WebView AutomationId=""about_webview"" StyleId=""about_webview"" Source="""" />";

            var webview = (WebView)new WebView().LoadFromXaml(xamlstring);
            webview.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            webview.VerticalOptions = LayoutOptions.FillAndExpand;
            webview.HorizontalOptions = LayoutOptions.FillAndExpand;
            // A URL starting with https goes to the system launcher and its in-view navigation is
            // cancelled, so the about HTML stays shown. Any other URL, including plain http, loads
            // inside the view. An exception thrown by the launcher call is reported to App Center
            // Crashes, and the navigation is cancelled either way.
            webview.Navigating += (s, e) =>
            {
                if (e.Url.StartsWith("https"))
                {
                    try
                    {
                        Launcher.OpenAsync(new Uri(e.Url));
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex, null);
                    }
                    e.Cancel = true;
                }
            };
            var assembly = typeof(App).GetTypeInfo().Assembly;
            Stream stream;

            // The stream is null if the resource name is not embedded, and StreamReader then
            // throws ArgumentNullException.
            if (App.OSAppTheme == OSAppTheme.Dark)
            {
                stream = assembly.GetManifestResourceStream("AppTrainer.Html.About_dark.html");
            }
            else
            {
                stream = assembly.GetManifestResourceStream("AppTrainer.Html.About_light.html");
            }

            var text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            var systemInformation = Xamarin.Forms.DependencyService.Get<ISystemInformation>();
            // For example, VersionName 1.2 and VersionCode 34 give "Version 1.2 (34)".
            var version = "Version " + systemInformation.VersionName + " (" + systemInformation.VersionCode + ")";
            text = string.Format(text, AppTrainer.Helpers.StringHelper.ConvertTextToHtml(AppResources.about_copyright), AppTrainer.Helpers.StringHelper.ConvertTextToHtml(AppResources.about_line_one), AppTrainer.Helpers.StringHelper.ConvertTextToHtml(AppResources.about_line_two), AppTrainer.Helpers.StringHelper.ConvertTextToHtml(AppResources.about_line_three), AppTrainer.Helpers.StringHelper.ConvertTextToHtml(AppResources.about_line_four), AppTrainer.Helpers.StringHelper.ConvertTextToHtml(AppResources.about_more_information), AppTrainer.Helpers.StringHelper.ConvertTextToHtml(version));

            // BaseUrl comes from a platform service so that relative references inside the HTML
            // resolve against it.
            var source = new HtmlWebViewSource
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = text
            };
            webview.Source = source;
            return webview;
        }

        private View GetInfoButton()
        {
            // Each tap of the button pushes a new InfoPage onto the navigation stack.
            infoButton = new Elements.Buttons.eSDefaultButton
            {
                StyleId = "about_button_label",
                AutomationId = "about_button_label",
                Text = AppResources.about_show_intro,
                Margin = new Thickness(5, 8, 5, 0),
                Command = new Command(() =>
                {
                    ShowInfo();
                })
            };

            // On iOS the spacing moves from the top to the bottom: 5,0,5,12 instead of 5,8,5,0.
            if (Device.RuntimePlatform == "iOS")
            {
                infoButton.Margin = new Thickness(5, 0, 5, 12);
            }

            return infoButton;
        }

        private void ShowInfo()
        {
            Navigation.PushAsync(new InfoPage());
        }

        /// <summary>
        /// The override is empty, so nothing extra runs when the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
        }
    }
}
