/*
 * Builds a reusable list-row button: an SfButton whose content is a single-line Label, wrapped in
 * a ContentView. The constructor creates both controls and colors them from App.AppConfiguration,
 * with separate hex colors for light and dark themes. Text, Command and IsEnabled reach the inner
 * controls through bindable-property change callbacks or write-only CLR setters. StyleIdSuffix
 * stamps matching StyleId and AutomationId values on both controls.
 */
namespace AppTrainer.Elements.Buttons
{
    using Syncfusion.XForms.Buttons;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class eSDefaultListButton : ContentView
    {
        /// <summary>
        /// When Text changes through the bindable property, the callback casts the bindable to this
        /// class and copies the new string onto the inner label.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(Label),
            string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((eSDefaultListButton)bindable).label.Text = (string)newValue);

        /// <summary>
        /// No change callback is registered, so a value stored in this property goes no further;
        /// only the IsEnabled setter below updates the button and label.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            "IsEnabled",
            typeof(bool),
            typeof(SfButton),
            true);

        /// <summary>
        /// The callback forwards each new command to the inner button, which invokes it when
        /// tapped.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            "Command",
            typeof(ICommand),
            typeof(SfButton),
            propertyChanged: (bindable, oldValue, newValue) => ((eSDefaultListButton)bindable).button.Command = (ICommand)newValue);

        public static readonly BindableProperty StyleIdSuffixProperty = BindableProperty.Create(nameof(StyleIdSuffix), typeof(string), typeof(string), string.Empty);

        private Label label;
        private SfButton button;

        /// <summary>
        /// Write-only, and it assigns the label directly without SetValue, so TextProperty's stored
        /// value is left as it was.
        /// </summary>
        public string Text
        {
            set
            {
                this.label.Text = value;
            }
        }

        /// <summary>
        /// Sets the button and its content label together, keeping their enabled states equal.
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                this.button.IsEnabled = value;
                this.label.IsEnabled = value;
            }
        }

        public ICommand Command
        {
            set
            {
                this.button.Command = value;
            }
        }

        public eSDefaultListButton()
        {
            // MaxLines 1 with TailTruncation keeps a long caption on one line, cut off at its end.
            this.label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            this.label.HorizontalOptions = LayoutOptions.Start;
            this.label.VerticalOptions = LayoutOptions.CenterAndExpand;
            this.label.HorizontalTextAlignment = TextAlignment.Start;
            this.label.VerticalTextAlignment = TextAlignment.Center;
            this.label.SetAppThemeColor(
                Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.Color),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.Color));
            // The label background uses the same primary background color as the button and this
            // view, so all three show one color in each theme.
            this.label.SetAppThemeColor(
                 Label.BackgroundColorProperty,
                 Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                 Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            this.button = new SfButton();
            this.button.HasShadow = false;
            this.button.EnableRippleEffect = false;
            this.button.Content = this.label;
            this.button.BorderWidth = 0;
            this.button.SetAppThemeColor(
                SfButton.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.Color),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.Color));
            // With a transparent border in both themes and BorderWidth 0, no outline is drawn.
            this.button.SetAppThemeColor(
                SfButton.BorderColorProperty,
                Color.Transparent,
                Color.Transparent);
            this.button.SetAppThemeColor(
                SfButton.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            this.SetAppThemeColor(
                ContentView.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            // The button, holding the label, is the view's only content.
            this.Content = this.button;
        }

        /// <summary>
        /// A suffix such as "save" gives "default_button_save" for the button and
        /// "default_button_label_save" for the label.
        /// </summary>
        public string StyleIdSuffix
        {
            set
            {
                var _styleIdSuffix = value;
                // A null or empty suffix adds no underscore, leaving the plain IDs
                // "default_button" and "default_button_label".
                if (!string.IsNullOrEmpty(_styleIdSuffix))
                {
                    _styleIdSuffix = "_" + _styleIdSuffix;
                }

                this.button.StyleId = "default_button" + _styleIdSuffix;
                this.button.AutomationId = "default_button" + _styleIdSuffix;
                this.label.StyleId = "default_button_label" + _styleIdSuffix;
                this.label.AutomationId = "default_button_label" + _styleIdSuffix;
            }
        }
    }
}
