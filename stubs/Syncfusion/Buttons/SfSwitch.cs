// Stand-in for Syncfusion.XForms.Buttons SfSwitch, its state settings and SfSegmentedControl (Syncfusion
// Essential Studio for Xamarin, not served here). SfSwitch wraps a Xamarin.Forms Switch (toggle it, or set
// IsOn) and goes to the visual states "On"/"Off"; SfSegmentedControl shows one Button per item.
namespace Syncfusion.XForms.Buttons
{
    using System;
    using System.Collections;
    using System.Linq;
    using Xamarin.Forms;

    public enum VisualType
    {
        Default,
        Cupertino,
        Material,
        Fluent
    }

    public sealed class OnState
    {
    }

    public sealed class OffState
    {
    }

    public class DefaultSwitchSettings<TState> : BindableObject
    {
        public static readonly BindableProperty ThumbBorderColorProperty = Bp.Create<DefaultSwitchSettings<TState>, Color>(nameof(ThumbBorderColor));
        public static readonly BindableProperty ThumbColorProperty = Bp.Create<DefaultSwitchSettings<TState>, Color>(nameof(ThumbColor));
        public static readonly BindableProperty TrackBorderColorProperty = Bp.Create<DefaultSwitchSettings<TState>, Color>(nameof(TrackBorderColor));
        public static readonly BindableProperty TrackColorProperty = Bp.Create<DefaultSwitchSettings<TState>, Color>(nameof(TrackColor));

        public Color ThumbBorderColor { get => (Color)GetValue(ThumbBorderColorProperty); set => SetValue(ThumbBorderColorProperty, value); }

        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }

        public Color TrackBorderColor { get => (Color)GetValue(TrackBorderColorProperty); set => SetValue(TrackBorderColorProperty, value); }

        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }
    }

    public class SfSwitch : ContentView
    {
        public static readonly BindableProperty IsOnProperty = Bp.Create<SfSwitch, bool?>(nameof(IsOn), false, s => s.OnIsOnChanged(), BindingMode.TwoWay);
        public static readonly BindableProperty AllowIndeterminateStateProperty = Bp.Create<SfSwitch, bool>(nameof(AllowIndeterminateState));
        public static readonly BindableProperty VisualTypeProperty = Bp.Create<SfSwitch, VisualType>(nameof(VisualType));
        public static readonly BindableProperty SwitchSettingsProperty = Bp.Create<SfSwitch, BindableObject>(nameof(SwitchSettings));

        private readonly Switch toggle = new Switch { StyleId = "sfswitch_switch" };

        public SfSwitch()
        {
            toggle.Toggled += (s, e) => IsOn = e.Value;
            Content = toggle;
        }

        public bool? IsOn { get => (bool?)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }

        public bool AllowIndeterminateState { get => (bool)GetValue(AllowIndeterminateStateProperty); set => SetValue(AllowIndeterminateStateProperty, value); }

        public VisualType VisualType { get => (VisualType)GetValue(VisualTypeProperty); set => SetValue(VisualTypeProperty, value); }

        public BindableObject SwitchSettings { get => (BindableObject)GetValue(SwitchSettingsProperty); set => SetValue(SwitchSettingsProperty, value); }

        protected override void ChangeVisualState()
        {
            base.ChangeVisualState();
            // A null IsOn goes to "Off" and turns the inner Switch off. AllowIndeterminateState,
            // VisualType and SwitchSettings are stored but never used, unlike Syncfusion's
            // SfSwitch, which can show an indeterminate state and applies its settings.
            VisualStateManager.GoToState(this, IsOn == true ? "On" : "Off");
        }

        private void OnIsOnChanged()
        {
            toggle.IsToggled = IsOn == true;
            ChangeVisualState();
        }
    }

    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = Bp.Create<SfSegmentedControl, IEnumerable>(nameof(ItemsSource), null, s => s.Build());
        public static readonly BindableProperty SelectedIndexProperty = Bp.Create<SfSegmentedControl, int>(nameof(SelectedIndex), -1, s => s.OnSelected(), BindingMode.TwoWay);

        private readonly StackLayout segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public SfSegmentedControl()
        {
            Content = segments;
        }

        public event EventHandler SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        private void Build()
        {
            segments.Children.Clear();
            var i = 0;
            foreach (var item in ItemsSource ?? Array.Empty<object>())
            {
                var index = i++;
                var button = new Button { Text = item?.ToString() };
                button.Clicked += (s, e) => SelectedIndex = index;
                segments.Children.Add(button);
            }

            Mark();
        }

        private void OnSelected()
        {
            Mark();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Mark()
        {
            foreach (var b in segments.Children.OfType<Button>())
            {
                // The selected segment is marked only by bold text here, unlike Syncfusion's
                // SfSegmentedControl, which draws a selection indicator.
                b.FontAttributes = segments.Children.IndexOf(b) == SelectedIndex ? FontAttributes.Bold : FontAttributes.None;
            }
        }
    }
}
