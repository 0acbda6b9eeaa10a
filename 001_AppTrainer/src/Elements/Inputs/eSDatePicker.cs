/*
 * Wraps a platform DatePicker in a Syncfusion text input layout, with a caption label to its left
 * and an icon button inside the field that moves focus to the picker. The date flows both ways.
 * DateProperty's change handler pushes bound values into the inner picker, and the picker's
 * PropertyChanged event writes user choices back through the Date setter into DateProperty.
 * Caption, enabled state and automation ids are set through write-only properties that act
 * directly on the child views. All of those views are built in the constructor.
 */
using System;
using System.Threading;
using AppTrainer.Elements.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace AppTrainer.Elements.Inputs
{
    internal class eSDatePicker : ContentView
    {
        private Grid grid;
        private DatePicker datePicker;
        private Label label;
        private eSDefaultIconButton pickerButton;
        /// <summary>
        /// This is the outer Syncfusion container; the DatePicker is its input view and the icon
        /// button its trailing view.
        /// </summary>
        private SfTextInputLayout picker;

        public string LabelText
        {
            set
            {
                label.Text = value;
            }
        }

        /// <summary>
        /// Enables or disables the outer layout and greys the date text with GreyLevel3 while
        /// disabled, restoring the primary text colour when enabled again.
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                picker.IsEnabled = value;
                if (value)
                {
                    datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                }
                else
                {
                    datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel3), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel3));
                }
            }
        }

        private bool dateFormatLong = true;

        public bool IsLong
        {
            set
            {
                dateFormatLong = value;
            }
        }

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(DatePicker), true, BindingMode.TwoWay);
        public static readonly BindableProperty IsLongProperty = BindableProperty.Create("IsLong", typeof(bool), typeof(DatePicker), true, BindingMode.TwoWay);
        /// <summary>
        /// When a bound value changes it is copied into the inner picker. Setting the picker to the
        /// date it already holds raises no further change, which ends the round trip with the Date
        /// setter.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), DateTime.Today, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((eSDatePicker)bindable).datePicker.Date = (DateTime)newValue);
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create("LabelText", typeof(string), typeof(Label), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// The getter reads the inner picker rather than DateProperty, while the setter writes both
        /// so that bindings see the new value.
        /// </summary>
        public DateTime Date
        {
            set
            {
                datePicker.Date = value;
                SetValue(DateProperty, value);
            }
            get
            {
                return datePicker.Date;
            }
        }

        /// <summary>
        /// Appends the suffix with an underscore to every child's StyleId and AutomationId; "start"
        /// gives "datePicker_start" and "datePicker_button_start". A null or empty suffix leaves
        /// the bare base names.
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

                datePicker.StyleId = "datePicker" + suffix;
                label.StyleId = "datePicker_label" + suffix;
                picker.StyleId = "datePicker_picker" + suffix;
                pickerButton.StyleId = "datePicker_button" + suffix;
                datePicker.AutomationId = "datePicker" + suffix;
                label.AutomationId = "datePicker_label" + suffix;
                picker.AutomationId = "datePicker_picker" + suffix;
                pickerButton.AutomationId = "datePicker_button" + suffix;
            }
        }

        public eSDatePicker()
        {
            datePicker = new DatePicker { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };

            // Culture names starting with "de-" get dot separators and every other culture gets
            // slashes. The long forms add a two-digit year and the short forms show only day and
            // month, such as 05.03. in the German short form.
            if (Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-"))
            {
                if (dateFormatLong)
                {
                    datePicker.Format = "dd.MM.yy";
                }
                else
                {
                    datePicker.Format = "dd.MM.";
                }
            }
            else
            {
                if (dateFormatLong)
                {
                    datePicker.Format = "dd/MM/yy";
                }
                else
                {
                    datePicker.Format = "dd/MM";
                }    
            }
            
            datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Copies user selections back through the Date setter, which also updates DateProperty
            // so two-way bindings receive the change.
            datePicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == DatePicker.DateProperty.PropertyName)
                {
                    Date = ((DatePicker)sender).Date;
                }
            };

            // Fixed widths are 135 for the caption, 155 for the picker and 40 for a third column,
            // in a row 40 units high.
            grid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 135 },
                    new ColumnDefinition { Width = 155 },
                    new ColumnDefinition { Width = 40 }
                }
            };

            label = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(0,6,0,0), MaxLines = 1, LineBreakMode = Xamarin.Forms.LineBreakMode.TailTruncation };

            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Borderless, with zero padding and zero icon margin so the icon fits inside the
            // field; both themes use the same icon.
            pickerButton = new eSDefaultIconButton { HasBorder = false, HorizontalOptions = LayoutOptions.Center, HeightRequest = 30, CustomPadding = new Thickness(0, 0, 0, 0), CustomIconMargin = new Thickness(0, 0, 0, 0) };
            pickerButton.ImageSourceLightMode = App.AppConfiguration.AppStyle.Icons.DatePicker_Black.Name;
            pickerButton.ImageSourceDarkMode = App.AppConfiguration.AppStyle.Icons.DatePicker_Black.Name;
            // Tapping the icon focuses the inner DatePicker, so it acts on the same picker as the
            // date text.
            pickerButton.Command = new Command(() => datePicker.Focus());

            // Hint and helper text are hidden, leaving only the date and the icon; the 10-unit
            // left padding sets the date text off from the field edge.
            picker = new SfTextInputLayout
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 110,
                ShowHint = false,
                ShowHelperText = false,
                TrailingViewPosition = ViewPosition.Inside,
                TrailingView = pickerButton,
                InputView = datePicker,
                InputViewPadding = new Thickness(10, 0, 0, 0)
            };

            picker.SetAppThemeColor(SfTextInputLayout.ContainerBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(picker, 1, 0);

            Content = grid;
        }
    }
}
