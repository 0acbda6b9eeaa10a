/*
 * Builds a danger-styled button: a ContentView that wraps a Syncfusion SfButton whose only content
 * is a one-line Label. All colours come from hex strings in App.AppConfiguration and are
 * registered with SetAppThemeColor, so they switch automatically between the light and dark values
 * when the app theme changes. The public properties are write-only setters that push values
 * straight into the inner label or button, and the constructor must therefore create both controls
 * before any setter runs.
 */
using System.Windows.Input;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Controls;
using Xamarin.Forms;

namespace AppTrainer.Elements.Buttons
{
    public class eSDangerButton : ContentView
    {
        private Label label;
        private SfButton button;

        /// <summary>
        /// The Text setter writes directly to the inner label. The registered property has no
        /// change callback, so a value stored only in TextProperty does not reach the label.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), string.Empty, BindingMode.TwoWay);
        public string Text { set => label.Text = value;}

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(SfButton), true, BindingMode.TwoWay);
        /// <summary>
        /// This hides the inherited IsEnabled. It enables or disables both the inner button and its
        /// label together, but leaves the ContentView's own inherited enabled state untouched.
        /// </summary>
        public new bool IsEnabled
        {
            set
            {
                button.IsEnabled = value;
                label.IsEnabled = value;
            }
        }
        /// <summary>
        /// Unlike Text and IsEnabled, this property forwards values set through SetValue or a
        /// binding to the inner button via its propertyChanged callback. The CLR setter below
        /// covers direct assignment.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(SfButton), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((eSDangerButton)bindable).button.Command = (ICommand)newValue);
        public ICommand Command { set => button.Command = value; }

        public eSDangerButton()
        {
            // The label is created first because the button takes it as its Content.
            // TailTruncation with MaxLines 1 keeps long text on one line, ending it with an
            // ellipsis.
            label = new Label
            {
                StyleId = "danger_button_label",
                AutomationId = "danger_button_label",

                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,

                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,

                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetAppThemeColor(Label.TextColorProperty, 
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Danger.Color),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Danger.Color));
            // The label background uses the same primary background as the button and the
            // container, so the label does not show as a separate box inside the button.
            label.SetAppThemeColor(Label.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            button = new SfButton()
            {
                StyleId = "danger_button",
                AutomationId = "danger_button",

                HasShadow = false,
                EnableRippleEffect = false,
                
                Content = label,
                BorderWidth = 0
            };
            button.SetAppThemeColor(SfButton.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Danger.Color),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Danger.Color));
            // A transparent border colour together with BorderWidth 0 leaves the button without
            // any visible outline in either theme.
            button.SetAppThemeColor(SfButton.BorderColorProperty,
                Color.Transparent,
                Color.Transparent);
            button.SetAppThemeColor(SfButton.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            // The wrapper view itself also gets the primary background, so no differently coloured
            // edge appears around the button.
            this.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            Content = button;
        }
    }
}
