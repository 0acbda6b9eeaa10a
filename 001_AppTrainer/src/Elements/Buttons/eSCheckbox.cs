/*
 * Wraps a Syncfusion SfCheckBox in a themed two-state view and keeps its checked state in step
 * with a bindable IsChecked property. A change from outside flows through the property callback
 * into the inner checkbox. A tap on the inner checkbox raises PropertyChanged, and its handler
 * assigns IsChecked, which stores the value with SetValue so that two-way bindings receive it.
 * Text reads and writes the inner checkbox directly, and StyleIdSuffix builds the checkbox ids.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace AppTrainer.Elements.Buttons
{
    internal class eSCheckbox: ContentView
    {
        private SfCheckBox checkBox;

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsEnabled),
            returnType: typeof(bool),
            declaringType: typeof(SfCheckBox),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay);         

        /// <summary>
        /// Nullable to match SfCheckBox.IsChecked. The callback checks the type before copying the
        /// new value into the inner checkbox.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            propertyName: nameof(IsChecked),
            returnType: typeof(bool?),
            declaringType: typeof(SfCheckBox),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is eSCheckbox box)
                {
                    box.checkBox.IsChecked = (bool?)newValue;
                }
            },
            defaultBindingMode: BindingMode.TwoWay);   
        
        public static readonly BindableProperty StyleIdSuffixProperty = BindableProperty.Create(
            propertyName: nameof(StyleIdSuffix),
            returnType: typeof(string),
            declaringType: typeof(string),
            defaultValue: string.Empty,
              defaultBindingMode: BindingMode.TwoWay); 
        
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: nameof(Text),
            returnType: typeof(string),
            declaringType: typeof(SfCheckBox),
            defaultValue: string.Empty,
              defaultBindingMode: BindingMode.TwoWay);      

      public static readonly BindableProperty CustomMarginProperty = BindableProperty.Create(
            propertyName: nameof(CustomMargin),
            returnType: typeof(Thickness),
            declaringType: typeof(SfCheckBox),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay);                                

      
        public bool IsEnabled
        {
            set => checkBox.IsEnabled = value;
        }

        public bool? IsChecked //bool? Means that the value can be Null
        {
            set
            {
                // The inner checkbox is written first, then the bindable store, and then
                // PropertyChanged is raised. When called from the tap handler, this first
                // assignment sets a value the checkbox already has.
                checkBox.IsChecked = value;
                SetValue(IsCheckedProperty, value);

                OnPropertyChanged(nameof(IsChecked));
            }
            // Reads the inner checkbox rather than the bindable store, so it reports the state
            // shown on screen.
            get => checkBox.IsChecked;
        }  

        public string Text
        {
            set
            {
                checkBox.Text = value;
            }
            get => checkBox.Text;
        }   

        /// <summary>
        /// Example: the suffix "terms" gives "checkbox_terms"; a null or empty suffix gives
        /// "checkbox".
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

                checkBox.StyleId = "checkbox" + suffix;
                checkBox.AutomationId = "checkbox" + suffix;
            }
        } 
        
        public Thickness CustomMargin
        {
            set
            {
                checkBox.Margin = value;
            }
        }          

        public eSCheckbox()
        {
            // IsThreeState false limits the checkbox to checked and unchecked, and the caption
            // starts empty.
            checkBox = new SfCheckBox
            {
                BorderWidth = 1,
                IsThreeState = false,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = string.Empty,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true
            };

            // Subscribed once in the constructor. Only IsChecked changes are forwarded; other
            // property changes are ignored.
            checkBox.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == SfCheckBox.IsCheckedProperty.PropertyName) //You have to compare properties this way. e.PropertyName == SfCheckBox.IsCheckedProperty.PropertyName
                {
                    IsChecked = ((SfCheckBox)sender).IsChecked;   
                }              
            };

            // Checked, unchecked, text and tick colours each come from the configured light and
            // dark hex values.
            checkBox.SetAppThemeColor(SfCheckBox.CheckedColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.CheckBox.CheckedColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.CheckBox.CheckedColor));
            checkBox.SetAppThemeColor(SfCheckBox.UncheckedColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.CheckBox.UncheckedColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.CheckBox.UncheckedColor));
            checkBox.SetAppThemeColor(SfCheckBox.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.CheckBox.TextColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.CheckBox.TextColor));

            checkBox.SetAppThemeColor(SfCheckBox.TickColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.CheckBox.TickColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.CheckBox.TickColor));

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the box corners are rounded with a radius of 5.
                checkBox.CornerRadius = 5;
            }

            Content = checkBox;
        }
    }
}
