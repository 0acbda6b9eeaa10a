/*
 * Wraps a Syncfusion SfSwitch in a ContentView and exposes its on/off state as a two-way bindable
 * IsOn value. Changes travel both ways: the bindable property's change handler sets the inner
 * switch, and the switch's PropertyChanged handler writes user toggles back. The exchange ends
 * once both sides hold the same value. The constructor also shrinks the switch on iOS and attaches
 * On and Off visual states whose setters swap in theme-aware thumb and track colours from the app
 * configuration.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace AppTrainer.Elements
{
    internal class eSSwitch : ContentView
    {
        /// <summary>
        /// Created in the constructor and never replaced; the static change handler and
        /// SwitchButton both reach the inner control through this field.
        /// </summary>
        private SfSwitch switchButton;

        /// <summary>
        /// Registered as "IsOn" with eSSwitch as declaring type; the IsOn property below reads and
        /// writes this bindable value, which is kept in step with the inner switch.
        /// </summary>
        public static BindableProperty IsActiveProperty = BindableProperty.Create(
            propertyName: "IsOn",
            returnType: typeof(bool),
            declaringType: typeof(eSSwitch),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((eSSwitch)bindable).switchButton.IsOn = (bool)newValue);

        public bool IsOn
        {
            // IsOn on SfSwitch is nullable; Value in the handler below throws if it is ever null,
            // and indeterminate state is turned off below to keep it set.
            get { return (bool)GetValue(IsActiveProperty); }
            set
            {
                SetValue(IsActiveProperty, value);
            }
        }

        public static readonly BindableProperty StyleIdSuffixProperty =
            BindableProperty.Create("StyleIdSuffix", typeof(string), typeof(string), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// A null or empty suffix gives plain "switch"; "sound" gives "switch_sound" for both
        /// StyleId and AutomationId.
        /// </summary>
        public string StyleIdSuffix
        {
            set
            {
                var suffix = value;

                if (!string.IsNullOrEmpty(suffix))
                {
                    suffix = "_" + suffix;
                }

                switchButton.StyleId = "switch" + suffix;
                switchButton.AutomationId = "switch" + suffix;
            }
        }

        /// <summary>
        /// Exposes the inner control; toggling it directly still reaches IsOn through the
        /// PropertyChanged handler in the constructor.
        /// </summary>
        public SfSwitch SwitchButton
        {
            get
            {
                return switchButton;
            }
        }

        public eSSwitch()
        {
            // Height 25 with a 6-unit top margin; StartAndExpand keeps the switch left-aligned in
            // a wider parent.
            switchButton = new SfSwitch()
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VisualType = VisualType.Default,
                AllowIndeterminateState = false,
                Margin = new Thickness(0,6,0,0),
            };

            // Only IsOn changes are copied. After a user toggle, SetValue fires the bindable
            // change handler, which writes the same value back to the switch and raises no further
            // change, so the loop stops there.
            switchButton.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsOn")
                {
                    SetValue(IsActiveProperty, switchButton.IsOn.Value);
                }
            };

            // Only iOS draws the switch at three quarters of its size; other platforms keep the
            // default scale of 1.
            if (Device.RuntimePlatform == "iOS")
            {
                switchButton.Scale = 0.75;
            }

            // The thumb and its border take the same thumb colour in both states; only the track
            // colours differ between on and off.
            var SwitchOnSetting = new DefaultSwitchSettings<OnState>();
            SwitchOnSetting.SetAppThemeColor(DefaultSwitchSettings<OnState>.ThumbBorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchThumbColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchThumbColor));
            SwitchOnSetting.SetAppThemeColor(DefaultSwitchSettings<OnState>.ThumbColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchThumbColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchThumbColor));
            SwitchOnSetting.SetAppThemeColor(DefaultSwitchSettings<OnState>.TrackBorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchOnTrackColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchOnTrackColor));
            SwitchOnSetting.SetAppThemeColor(DefaultSwitchSettings<OnState>.TrackColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchOnTrackColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchOnTrackColor));

            // Each settings object goes into a Setter on SwitchSettingsProperty, so entering a
            // state replaces the whole settings object at once.
            var switchOnSetter = new Setter();
            switchOnSetter.Property = SfSwitch.SwitchSettingsProperty;
            switchOnSetter.Value = SwitchOnSetting;

            var SwitchOffSetting = new DefaultSwitchSettings<OffState>();
            SwitchOffSetting.SetAppThemeColor(DefaultSwitchSettings<OffState>.ThumbBorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchThumbColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchThumbColor));
            SwitchOffSetting.SetAppThemeColor(DefaultSwitchSettings<OffState>.ThumbColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchThumbColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchThumbColor));
            SwitchOffSetting.SetAppThemeColor(DefaultSwitchSettings<OffState>.TrackBorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchOffTrackColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchOffTrackColor));
            SwitchOffSetting.SetAppThemeColor(DefaultSwitchSettings<OffState>.TrackColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Switch.SwitchOffTrackColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Switch.SwitchOffTrackColor));

            var switchOffSetter = new Setter();
            switchOffSetter.Property = SfSwitch.SwitchSettingsProperty;
            switchOffSetter.Value = SwitchOffSetting;

            var stateGroupList = new VisualStateGroupList();

            // Both states sit in one group, so only one of On and Off applies at a time.
            var commonGroup = new VisualStateGroup();

            var onState = new VisualState() { Name = "On" };
            onState.Setters.Add(switchOnSetter);
            var offState = new VisualState() { Name = "Off" };
            offState.Setters.Add(switchOffSetter);

            commonGroup.States.Add(onState);
            commonGroup.States.Add(offState);
            stateGroupList.Add(commonGroup);

            // The groups are attached to the inner switch rather than to this wrapper, so the
            // state names are resolved on the SfSwitch itself.
            VisualStateManager.SetVisualStateGroups(switchButton, stateGroupList);

            Content = switchButton;
        }
    }
}
