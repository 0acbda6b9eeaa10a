/*
 * Builds an icon-only Syncfusion SfButton whose Image content switches between light-theme and
 * dark-theme icon files, using abort-button colours from the app configuration. Bindable
 * properties for the command, the two icon files and the id suffix pass changes through callbacks
 * to setter-only properties. The remaining setters (padding, icon margin, transparency, toolbar
 * styling and border) adjust the inner button and image when assigned directly, for example in an
 * object initializer. The two icon setters share the lightModeIcon and darkModeIcon fields, and
 * each re-applies both through ImageSource, so the themed icon is complete once both have been
 * assigned.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace AppTrainer.Elements.Buttons
{
    // Class used for the abort and back button.
    public class eSAbortIconButton: ContentView
	{
		private Image icon;
        private SfButton button;

        /// <summary>
        /// These fields hold the last icon assigned for each theme; both are read together whenever
        /// either one changes.
        /// </summary>
        private FileImageSource darkModeIcon;
        private FileImageSource lightModeIcon;

        public static readonly BindableProperty CustomPaddingProperty = BindableProperty.Create(
            propertyName: nameof(CustomPadding),
            returnType: typeof(Thickness),
            declaringType: typeof(SfButton),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay); 
        
        public static readonly BindableProperty CustomIconMarginProperty = BindableProperty.Create(
            propertyName: nameof(CustomIconMargin),
            returnType: typeof(Thickness),
            declaringType: typeof(Label),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay);  

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsEnabled),
            returnType: typeof(bool),
            declaringType: typeof(SfButton),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay);  

        /// <summary>
        /// The change callback passes a bound command to the Command setter, which assigns it to
        /// the inner button.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: nameof(Command),
            returnType: typeof(ICommand),
            declaringType: typeof(SfButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((eSAbortIconButton)bindable).Command = (ICommand)newValue);
        
        public static readonly BindableProperty TransparentBackgroundProperty = BindableProperty.Create(
              propertyName: nameof(TransparentBackground),
              returnType: typeof(bool),
              declaringType: typeof(SfButton),
              defaultValue: false,
              defaultBindingMode: BindingMode.TwoWay);
        
        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(
              propertyName: nameof(HasBorder),
              returnType: typeof(bool),
              declaringType: typeof(SfButton),
              defaultValue: true,
              defaultBindingMode: BindingMode.TwoWay);       
        
        /// <summary>
        /// The change callbacks on this property and the dark-mode one route bound file names to
        /// the setters that refresh the themed icon.
        /// </summary>
        public static readonly BindableProperty ImageSourceLightModeProperty = BindableProperty.Create(
              propertyName: nameof(ImageSourceLightMode),
              returnType: typeof(string),
              declaringType: typeof(string),
              defaultValue: string.Empty,
              defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: (bindable, oldValue, newValue) => ((eSAbortIconButton)bindable).ImageSourceLightMode = (string)newValue);    
        
        public static readonly BindableProperty ImageSourceDarkModeProperty = BindableProperty.Create(
              propertyName: nameof(ImageSourceDarkMode),
              returnType: typeof(string),
              declaringType: typeof(string),
              defaultValue: string.Empty,
              defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: (bindable, oldValue, newValue) => ((eSAbortIconButton)bindable).ImageSourceDarkMode = (string)newValue); 
                      
        /// <summary>
        /// The change callback applies a bound suffix to the ids of both inner controls.
        /// </summary>
        public static readonly BindableProperty StyleIdSuffixProperty = BindableProperty.Create(
              propertyName: nameof(StyleIdSuffix),
              returnType: typeof(string),
              declaringType: typeof(string),
              defaultValue: string.Empty,
              defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: (bindable, oldValue, newValue) => ((eSAbortIconButton)bindable).StyleIdSuffix = (string)newValue);

        public bool IsEnabled
        {
            // Sets the enabled state of the button and its image together.
            set 
            { 
                button.IsEnabled = value;
                icon.IsEnabled = value;
            }
        }

        public ICommand Command
		{
			set => button.Command = value;
        }

        /// <summary>
        /// Replaces the 5-unit padding set in the constructor.
        /// </summary>
        public Thickness CustomPadding
        {
            set
            {
                button.Padding = value;
            }
        }   
        
        public Thickness CustomIconMargin
        {
            set
            {
                icon.Margin = value;
            }
        }

        /// <summary>
        /// Only true changes anything: it sets the image and button backgrounds to transparent in
        /// both themes. False leaves the earlier colours in place.
        /// </summary>
        public bool TransparentBackground
        {
            set
            {
                if (value == true)
                {
                    icon.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.Transparent, Color.Transparent);
                    button.SetAppThemeColor(SfButton.BackgroundColorProperty, Color.Transparent, Color.Transparent);
                }
            }
        }

        /// <summary>
        /// A plain CLR property with no bindable counterpart, so it can only be assigned directly,
        /// and only true has an effect.
        /// </summary>
        public bool IsToolbarIcon 
        {
            set
            {
                //Change the background and icon color if is a Toolbar.
                if (value == true)
                {
                    // Uses the toolbar background colours for both the image and the button. This
                    // and TransparentBackground write the same properties, so whichever is
                    // assigned last decides the background.
                    icon.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Toolbar.ToolbarBackgroundColor), 
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Toolbar.ToolbarBackgroundColor));
                    button.SetAppThemeColor(SfButton.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Toolbar.ToolbarBackgroundColor), 
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Toolbar.ToolbarBackgroundColor));                    
                }
            }
        }

        /// <summary>
        /// Only false changes anything, lowering the border width from the constructor's 1 to 0;
        /// true keeps the existing width.
        /// </summary>
        public bool HasBorder 
        {
            set
            {
                //Change the button to no border.
                if (value == false)
                {
                    button.BorderWidth = 0;
                }                
            }
        }   
        
        //Change the image colour between light and darkmode.    
        public string ImageSourceDarkMode 
        {
            set
            {
                // The string file name converts implicitly to a FileImageSource.
                darkModeIcon = value;
                // Re-applies both theme icons, so a light icon assigned earlier is kept.
                ImageSource();
            }
        }   
        
        public string ImageSourceLightMode
        {
            set
            {
                lightModeIcon = value;
                ImageSource();
            }
        }   

        /// <summary>
        /// Registers both icons on the image's Source, and the framework picks the light or dark
        /// one for the current theme. If only one icon setter has run, the other field is still
        /// null.
        /// </summary>
        private void ImageSource()
        {                
            icon.SetOnAppTheme<FileImageSource>(Image.SourceProperty, lightModeIcon, darkModeIcon);
        }
        
        //Append a suffix to the StyleId and AutomationId.        
        public string StyleIdSuffix
        {
            set
            {
                // Example: the suffix "back" gives "abort_button_back" and "abort_icon_back"; a
                // null or empty suffix gives plain "abort_button" and "abort_icon" with no
                // underscore.
                var suffix = value;
                if (!string.IsNullOrEmpty(suffix))
                {
                    suffix = "_" + suffix;
                }

                // StyleId and AutomationId are given the same value on each control.
                button.StyleId = "abort_button" + suffix;
                button.AutomationId = "abort_button" + suffix;
                icon.StyleId = "abort_icon" + suffix;
                icon.AutomationId = "abort_icon" + suffix;
            }
        }

        public eSAbortIconButton()
        {
            // The image width is fixed at 25 with 7 units of margin on each side; CustomIconMargin
            // replaces that margin when assigned.
            icon = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                Margin = new Thickness(7,0,7,0)
            };

            // The padding and border width set here are what CustomPadding and HasBorder later
            // override.
            button = new SfButton
            {
                Content = icon,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(5, 5, 5, 5),
                BorderWidth = 1
            };

            // Text, background and border colours come from the same abort button configuration
            // entries as the caption button, parsed from hex for each theme.
            button.SetAppThemeColor(SfButton.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.Color));
            button.SetAppThemeColor(SfButton.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.BackgroundColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.BackgroundColor));
            button.SetAppThemeColor(SfButton.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.BorderColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.BorderColor));

            // The button, holding the image, is the view's only content.
            Content = button;
        }
	}
}
