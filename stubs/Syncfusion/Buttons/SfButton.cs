// Stand-in for Syncfusion.XForms.Buttons SfButton / ToggleButton / SfCheckBox (Syncfusion Essential Studio
// for Xamarin, not served here). A tap (TapGestureRecognizer, or SendClicked()) runs Command and raises Clicked;
// toggle buttons flip IsChecked first and raise StateChanged (only for taps, not for bindings).
namespace Syncfusion.XForms.Buttons
{
    using System;
    using System.Windows.Input;
    using Syncfusion.XForms.Border;
    using Xamarin.Forms;

    public class SfButton : SfBorder
    {
        public static readonly BindableProperty CommandProperty = Bp.Create<SfButton, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Create<SfButton, object>(nameof(CommandParameter));
        public static readonly BindableProperty TextProperty = Bp.Create<SfButton, string>(nameof(Text), null, b => b.OnTextChanged());
        public static readonly BindableProperty TextColorProperty = Bp.Create<SfButton, Color>(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = Bp.Create<SfButton, double>(nameof(FontSize), 14d);
        /// <summary>
        /// EnableRippleEffect is stored but never used here, so a tap shows no ripple, unlike
        /// Syncfusion's SfButton.
        /// </summary>
        public static readonly BindableProperty EnableRippleEffectProperty = Bp.Create<SfButton, bool>(nameof(EnableRippleEffect), true);

        public SfButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SendClicked();
            GestureRecognizers.Add(tap);
        }

        public event EventHandler Clicked;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public bool EnableRippleEffect { get => (bool)GetValue(EnableRippleEffectProperty); set => SetValue(EnableRippleEffectProperty, value); }

        /// <summary>What a tap does: ignored while disabled.</summary>
        public virtual void SendClicked()
        {
            if (!IsEnabled)
            {
                return;
            }

            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }

            Clicked?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnTextChanged()
        {
            if (Content == null || Content is Label { StyleId: "sfbutton_text" })
            {
                // The label gets only Text. TextColor and FontSize are stored but never applied to
                // it, unlike Syncfusion's SfButton, which draws its text with them.
                Content = new Label { StyleId = "sfbutton_text", Text = Text, HorizontalTextAlignment = TextAlignment.Center };
            }
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; internal set; }
    }

    public class ToggleButton : SfButton
    {
        public static readonly BindableProperty IsCheckedProperty = Bp.Create<ToggleButton, bool?>(nameof(IsChecked), false, b => b.OnStateShown(), BindingMode.TwoWay);
        public static readonly BindableProperty IsThreeStateProperty = Bp.Create<ToggleButton, bool>(nameof(IsThreeState));
        public static readonly BindableProperty CheckedColorProperty = Bp.Create<ToggleButton, Color>(nameof(CheckedColor));
        public static readonly BindableProperty UncheckedColorProperty = Bp.Create<ToggleButton, Color>(nameof(UncheckedColor));

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }

        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }

        public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }

        /// <summary>A tap: unchecked → checked → (three-state: indeterminate →) unchecked.</summary>
        public override void SendClicked()
        {
            if (!IsEnabled)
            {
                return;
            }

            IsChecked = IsChecked == false ? true : IsChecked == true && IsThreeState ? (bool?)null : false;
            StateChanged?.Invoke(this, new StateChangedEventArgs { IsChecked = IsChecked });
            base.SendClicked();
        }

        protected virtual void OnStateShown()
        {
        }
    }

    public class SfCheckBox : ToggleButton
    {
        public static readonly BindableProperty TickColorProperty = Bp.Create<SfCheckBox, Color>(nameof(TickColor));

        private readonly Label label = new Label { StyleId = "sfcheckbox_label", VerticalTextAlignment = TextAlignment.Center };

        public SfCheckBox()
        {
            Content = label;
            OnStateShown();
        }

        public Color TickColor { get => (Color)GetValue(TickColorProperty); set => SetValue(TickColorProperty, value); }

        protected override void OnTextChanged()
        {
            OnStateShown();
        }

        protected override void OnStateShown()
        {
            // The state is drawn only as a text marker. CheckedColor, UncheckedColor and TickColor
            // are ignored, unlike Syncfusion's SfCheckBox, which draws a colored box and tick.
            var box = IsChecked == true ? "[x]" : IsChecked == false ? "[ ]" : "[-]";
            label.Text = string.IsNullOrEmpty(Text) ? box : box + " " + Text;
        }
    }
}
