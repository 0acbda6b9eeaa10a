/*
 * Wraps a Syncfusion SfButton whose content is a single-line, centred Label. Text, background and
 * border colours come from the abort button entries of the app's light and dark theme
 * configuration. The bindable text, enabled-state and command properties pass new values through
 * change callbacks to setter-only CLR properties, which push them onto the inner label or button.
 * On iOS the constructor enlarges the padding and adds a top margin, with a larger margin on tall
 * displays.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace AppTrainer.Elements.Buttons
{
    //Button with label caption.

    internal class eSAbortButton : ContentView
    {
        private Label label;
        private SfButton button;

        /// <summary>
        /// The change callback assigns the Text setter, so a bound caption reaches the inner label;
        /// the default empty string leaves the caption blank.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: nameof(Text),
            returnType: typeof(string),
            declaringType: typeof(eSAbortButton),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((eSAbortButton)bindable).Text = (string)newValue);

        /// <summary>
        /// The change callback routes bound values to the IsEnabled setter below, so both inner
        /// controls follow the binding.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsEnabled),
            returnType: typeof(bool),
            declaringType: typeof(eSAbortButton),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((eSAbortButton)bindable).IsEnabled = (bool)newValue);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: nameof(Command),
            returnType: typeof(ICommand),
            declaringType: typeof(eSAbortButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((eSAbortButton)bindable).Command = (ICommand)newValue);

        public static readonly BindableProperty TransparentBackgroundProperty = BindableProperty.Create(
              propertyName: nameof(TransparentBackground),
              returnType: typeof(bool),
              declaringType: typeof(SfButton),
              defaultValue: false,
              defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Has only a setter, which forwards the caption to the inner label.
        /// </summary>
        public string Text
        {
            set => label.Text = value;
        }

        public bool IsEnabled
        {
            // Applies the same enabled state to both the button and its caption label.
            set
            {
                button.IsEnabled = value;
                label.IsEnabled = value;
            }
        }

        public ICommand Command
        {
            set => button.Command = value;
        }

        /// <summary>
        /// Only true has an effect: it sets the label and button backgrounds to transparent for
        /// both themes. False leaves the colours set in the constructor unchanged.
        /// </summary>
        public bool TransparentBackground
        {
            set
            {
                if (value == true)
                {
                    label.SetAppThemeColor(BackgroundColorProperty, Color.Transparent, Color.Transparent);
                    button.SetAppThemeColor(SfButton.BackgroundColorProperty, Color.Transparent, Color.Transparent);
                }
            }
        }

        public eSAbortButton()
        {
            label = new Label
            {
                StyleId = "abort_button_label",
                AutomationId = "abort_button_label",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center                
            };
            // Each colour is parsed from a hex string in the app configuration. SetAppThemeColor
            // takes the light value first and the dark value second, and applies whichever matches
            // the current theme.
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.Color));
            // The label background uses the same configured colour as the button background set
            // below.
            label.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.BackgroundColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.BackgroundColor));

            // The label becomes the button's content, so the caption sits inside a button with a
            // 1-unit border and 10 units of padding on every side.
            button = new SfButton
            {
                StyleId = "abort_button",
                AutomationId = "abort_button",
                Content = label,
                Padding = new Thickness(10, 10, 10, 10),
                BorderWidth = 1
            };
            button.SetAppThemeColor(SfButton.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.Color));
            button.SetAppThemeColor(SfButton.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.BackgroundColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.BackgroundColor));
            button.SetAppThemeColor(SfButton.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Abort.BorderColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Abort.BorderColor));

            // On iOS, vertical padding grows from 10 to 15 and a 10-unit top margin is added.
            if (Device.RuntimePlatform == "iOS")
            {
                button.Padding = new Thickness(10, 15, 10, 15);
                button.Margin = new Thickness(0, 10, 0, 0);
            }

            // This runs after the iOS block, so on iOS with a main display height above 1350
            // pixels the top margin is replaced with 20. For example, a height of 2436 gives 20,
            // while 1334 keeps 10; other platforms get no margin.
            if (DeviceDisplay.MainDisplayInfo.Height > 1350 && Device.RuntimePlatform == "iOS")
            {
                button.Margin = new Thickness(0, 20, 0, 0);
            }

            // The button, with the label inside it, is the view's only content.
            Content = button;
        }
    }
}
