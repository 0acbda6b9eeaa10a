/*
 * Builds an icon-only button: an SfButton whose content is an Image, wrapped in a ContentView and
 * coloured from the Default button entries in App.AppConfiguration. The icon has separate light
 * and dark sources, and the Image switches between them with the app theme. Setters write straight
 * into the inner image or button, and background setters such as TransparentBackground and
 * IsToolbarIcon overwrite each other, so whichever runs last decides the background. The
 * constructor assigns no StyleId or AutomationId; those exist only after StyleIdSuffix is set.
 */
using System.Windows.Input;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace AppTrainer.Elements.Buttons
{
    public class eSDefaultIconButton : ContentView
    {
        private Image icon;
        private SfButton button;
        /// <summary>
        /// These hold the two theme sources between setter calls, so that each ImageSource call can
        /// register both of them at once.
        /// </summary>
        private FileImageSource darkModeIcon;
        private FileImageSource lightModeIcon;

        public static readonly BindableProperty CustomPaddingProperty = BindableProperty.Create("CustomPadding", typeof(Thickness), typeof(SfButton), new Thickness(0), BindingMode.TwoWay);
        /// <summary>
        /// This replaces the constructor's 5-unit padding on every side of the button.
        /// </summary>
        public Thickness CustomPadding { set => button.Padding = value; }

        public static readonly BindableProperty CustomIconMarginProperty = BindableProperty.Create("CustomIconMargin", typeof(Thickness), typeof(Label), new Thickness(0), BindingMode.TwoWay);
        public Thickness CustomIconMargin { set => icon.Margin = value; }

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(SfButton), true, BindingMode.TwoWay);
        /// <summary>
        /// This hides the inherited IsEnabled and sets the enabled state of both the inner button
        /// and the icon. The wrapper's own state is not changed.
        /// </summary>
        public new bool IsEnabled
        {
            set
            {
                button.IsEnabled = value;
                icon.IsEnabled = value;
            }
        }
        
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(SfButton), null, BindingMode.TwoWay);
        public ICommand Command { set => button.Command = value; }

        public static readonly BindableProperty TransparentBackgroundProperty = BindableProperty.Create("TransparentBackground", typeof(bool), typeof(SfButton), false, BindingMode.TwoWay);
        public bool TransparentBackground
        {
            set
            {
                // Only true has an effect, clearing the icon and button backgrounds in both
                // themes. False keeps whatever background is already set.
                if (value)
                {
                    icon.SetAppThemeColor(BackgroundColorProperty,
                        Color.Transparent,
                        Color.Transparent);

                    button.SetAppThemeColor(SfButton.BackgroundColorProperty,
                        Color.Transparent,
                        Color.Transparent);
                }
            }
        }

        /// <summary>
        /// This has no bindable property, so it can only be set as a plain CLR property. When true,
        /// the icon and the button take the toolbar background colour for each theme, replacing the
        /// default button background.
        /// </summary>
        public bool IsToolbarIcon
        {
            set
            {
                if (value)
                {
                    icon.SetAppThemeColor(BackgroundColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Toolbar.ToolbarBackgroundColor),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Toolbar.ToolbarBackgroundColor));
                    button.SetAppThemeColor(SfButton.BackgroundColorProperty,
                        Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Toolbar.ToolbarBackgroundColor),
                        Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Toolbar.ToolbarBackgroundColor));
                }
            }
        }

        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create("HasBorder", typeof(bool), typeof(SfButton), true, BindingMode.TwoWay);

        /// <summary>
        /// Only false has an effect, setting BorderWidth to 0. True leaves the constructor's width
        /// of 1 in place.
        /// </summary>
        public bool HasBorder
        {
            set
            {
                if (value == false)
                {
                    button.BorderWidth = 0;
                }
            }
        }

        public static readonly BindableProperty ImageSourceLightModeProperty =
            BindableProperty.Create("ImageSourceLightMode", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);
        public string ImageSourceDarkMode
        {
            set
            {
                // The string converts implicitly to a FileImageSource. The theme mapping is then
                // rebuilt with both stored sources, so until the light source has also been set,
                // that slot is null.
                darkModeIcon = (FileImageSource)value;
                ImageSource();
            }
        }
        public static readonly BindableProperty ImageSourceDarkModeProperty =
            BindableProperty.Create("ImageSourceDarkMode", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);
        public string ImageSourceLightMode
        {
            set
            {
                lightModeIcon = (FileImageSource)value;
                ImageSource();
            }
        }

        /// <summary>
        /// Both theme sources are re-registered together on every call, which lets the two setters
        /// run in either order and still end with both values applied.
        /// </summary>
        private void ImageSource()
        {
            icon.SetOnAppTheme(Image.SourceProperty, lightModeIcon, darkModeIcon);
        }

        public static readonly BindableProperty StyleIdSuffixProperty =
            BindableProperty.Create("StyleIdSuffix", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);
        /// <summary>
        /// The optional suffix is prefixed with an underscore and appended to fixed ids. For
        /// example, "save" gives "default_button_save" and "default_icon_save". A null or empty
        /// value gives plain "default_button" and "default_icon".
        /// </summary>
        public string StyleIdSuffix
        {
            set
            {
                string suffix = value;
                if (!string.IsNullOrEmpty(suffix))
                {
                    suffix = "_" + suffix;
                }
                button.StyleId = "default_button" + suffix;
                button.AutomationId = "default_button" + suffix;

                icon.StyleId = "default_icon" + suffix;
                icon.AutomationId = "default_icon" + suffix;
            }
        }

        public eSDefaultIconButton()
        {
            // The icon is kept 25 units wide with 7 units of space on its left and right.
            // CustomIconMargin can replace that margin.
            icon = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                Margin = new Thickness(7,0,7,0)
            };

            // EndAndExpand pushes the button to the end of its parent layout. BorderWidth 1 shows
            // the themed border, which HasBorder=false can remove.
            button = new SfButton()
            {
                Content = icon,
                BorderWidth = 1,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(5,5,5,5)
            };
            button.SetAppThemeColor(SfButton.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.Color),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.Color));
            button.SetAppThemeColor(SfButton.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.BackgroundColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.BackgroundColor));
            button.SetAppThemeColor(SfButton.BorderColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.BorderColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.BorderColor));

            Content = button;
        }
    }
}
