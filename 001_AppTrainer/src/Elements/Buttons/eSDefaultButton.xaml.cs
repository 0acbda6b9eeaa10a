/*
 * Builds the default app button: a ContentView wrapping an SfButton whose content is a centred,
 * one-line Label. Text, text colour, background and border colours come from the Default button
 * entries in App.AppConfiguration and follow the light or dark app theme. Write-only setters
 * change the inner label or button directly, and several of them only act in one direction. The
 * constructor applies platform-specific padding and margins. Values that callers set later through
 * properties such as CustomMargin replace those margins, because property setters run after the
 * constructor.
 */
using System.Windows.Input;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace AppTrainer.Elements.Buttons
{
    public class eSDefaultButton : ContentView
    {
        private Label label;
        private SfButton button;

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label), string.Empty, BindingMode.TwoWay);
        public string Text { set => label.Text = value; }

        /// <summary>
        /// Margin applied to the inner label, which moves the text within the button's padded area.
        /// </summary>
        public static readonly BindableProperty CustomLabelMarginProperty = BindableProperty.Create("CustomLabelMargin", typeof(Thickness), typeof(Label), new Thickness(0), BindingMode.TwoWay);
        public Thickness CustomLabelMargin { set => label.Margin = value; }

        public static readonly BindableProperty CustomMarginProperty = BindableProperty.Create("CustomMargin", typeof(Thickness), typeof(SfButton), new Thickness(0), BindingMode.TwoWay);
        /// <summary>
        /// This setter writes the inner button's Margin. It overrides the iOS margins that the
        /// constructor sets.
        /// </summary>
        public new Thickness CustomMargin { set => button.Margin = value; }

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(SfButton), true, BindingMode.TwoWay);
        public new bool IsEnabled
        {
            set
            {
                button.IsEnabled = value;
                label.IsEnabled = value;
            }
        }
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(SfButton), null, BindingMode.TwoWay);
        public ICommand Command { set => button.Command = value; }

        public static readonly BindableProperty TransparentBackgroundProperty = BindableProperty.Create("TransparentBackground", typeof(bool), typeof(SfButton), false, BindingMode.TwoWay);
        /// <summary>
        /// This only acts on true: both the label and the button backgrounds become transparent in
        /// both themes. Setting false does nothing, so the themed colours from the constructor
        /// stay, and a background made transparent earlier is not restored.
        /// </summary>
        public bool TransparentBackground
        {
            set
            {
                if(value)
                {
                    label.SetAppThemeColor(BackgroundColorProperty,
                        Color.Transparent,
                        Color.Transparent);

                    button.SetAppThemeColor(SfButton.BackgroundColorProperty,
                        Color.Transparent,
                        Color.Transparent);
                }
            }
        }

        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create("HasBorder", typeof(bool), typeof(SfButton), true, BindingMode.TwoWay);
        
        /// <summary>
        /// Only false has an effect, setting BorderWidth to 0. True leaves the width unchanged,
        /// which is 1 from the constructor unless something changed it.
        /// </summary>
        public bool HasBorder
        {
            set
            {
                if (value== false)
                {
                    button.BorderWidth = 0;
                }
            }
        }

        public eSDefaultButton()
        {
            label = new Label
            {
                StyleId = "default_button_label",
                AutomationId = "default_button_label",

                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,

                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,

                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center, 
            };
            label.SetAppThemeColor(Label.TextColorProperty, 
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.Color),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.Color));
            // The label background matches the button background so the text area blends into the
            // button.
            label.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Buttons.Default.BackgroundColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Buttons.Default.BackgroundColor));

            // BorderWidth 1 with the themed BorderColor gives the default outlined look.
            // HasBorder=false can remove this outline later.
            button = new SfButton()
            {
                StyleId = "default_button",
                AutomationId = "default_button",

                Content = label,
                BorderWidth = 1,

                Padding = new Thickness(10,10,10,10)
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

            // On iOS the button gets taller vertical padding (15 instead of 10) and a 10-unit top
            // margin.
            if (Device.RuntimePlatform == Device.iOS)
            {
                button.Padding = new Thickness(10, 15, 10, 15);
                button.Margin = new Thickness(0, 10, 0, 0);
            }
            // On iOS the top margin is raised to 20 when the main display height, in pixels, is
            // above 1350. For example, a height of 1792 gives a margin of 0,20,0,0, while 1334
            // keeps the 0,10,0,0 set just above. This check must stay after the previous block so
            // that it can overwrite that margin.
            if(Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height > 1350 && Device.RuntimePlatform == Device.iOS)
            {
                button.Margin = new Thickness(0, 20, 0, 0);
            }


            Content = button;
        }
    }
}
