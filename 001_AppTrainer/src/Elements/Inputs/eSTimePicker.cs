/*
 * A time-entry row: a caption label sits in the first grid column, and the second holds a
 * SfTextInputLayout whose input is a TimePicker, with an icon button placed outside it as a
 * trailing view. Time stays in step both ways. When the picker's Time changes, the handler sets
 * this.Time, which writes the picker and TimeProperty. When TimeProperty changes, for example from
 * a binding, its callback writes the picker. The button gives focus to the picker. Caption has a
 * change callback, so it reaches the label when set through the bindable property as well as
 * through the setter.
 */
namespace AppTrainer.Elements.Inputs
{
    using System;
    using System.ComponentModel;
    using AppTrainer.Elements.Buttons;
    using Syncfusion.XForms.TextInputLayout;
    using Xamarin.Forms;
#pragma warning disable SA1402
    using Application = Xamarin.Forms.Application;
    using BindableObjectExtensions = Xamarin.Forms.BindableObjectExtensions;

    internal class eSTimePicker : ContentView, INotifyPropertyChanged
    {
        private Label label;
        private TimePicker timePicker;
        private Grid grid;
        private eSDefaultIconButton pickerButton;
        private SfTextInputLayout picker;

        public static readonly BindableProperty CaptionProperty =
            BindableProperty.Create(
                nameof(Caption),
                typeof(string),
                typeof(Label),
                string.Empty,
                propertyChanged: (bindable, oldValue, newValue) => ((eSTimePicker)bindable).label.Text = (string)newValue);

        /// <summary>
        /// DateTime.Now.TimeOfDay is read once, when the static field is initialized. After that,
        /// every instance defaults to that same time of day, not the time at which the instance is
        /// built.
        /// </summary>
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(
                nameof(Time),
                typeof(TimeSpan),
                typeof(TimeSpan),
                DateTime.Now.TimeOfDay,
                propertyChanged: (bindable, oldValue, newValue) => ((eSTimePicker)bindable).timePicker.Time = (TimeSpan)newValue);

        public TimeSpan Time
        {
            get
            {
                return this.timePicker.Time;
            }

            // The picker is written first, then the bindable value. A change made in the picker
            // comes back here through the handler. Setting the picker to the value it already
            // holds raises no change, and an equal bindable value skips its callback, so the cycle
            // ends after one pass.
            set
            {
                this.timePicker.Time = value;
                this.SetValue(TimeProperty, value);
            }
        }

        public string Caption
        {
            set
            {
                this.label.Text = value;
            }
        }

        public static readonly BindableProperty StyleIdSuffixProperty =
            BindableProperty.Create(
                nameof(StyleIdSuffix),
                typeof(string),
                typeof(string),
                string.Empty);

        /// <summary>
        /// Both StyleId and AutomationId get the same value on all four parts. For example, "start"
        /// gives timePicker_start, timePicker_label_start, popupLayout_timePicker_start and
        /// timePicker_button_start. Null or empty leaves off the underscore and the suffix.
        /// </summary>
        public string StyleIdSuffix
        {
            set
            {
                var idSuffix = value;
                if (!string.IsNullOrEmpty(idSuffix))
                {
                    idSuffix = $"_{idSuffix}";
                }

                this.timePicker.StyleId = $"timePicker{idSuffix}";
                this.label.StyleId = $"timePicker_label{idSuffix}";
                this.picker.StyleId = $"popupLayout_timePicker{idSuffix}";
                this.pickerButton.StyleId = $"timePicker_button{idSuffix}";
                this.timePicker.AutomationId = $"timePicker{idSuffix}";
                this.label.AutomationId = $"timePicker_label{idSuffix}";
                this.picker.AutomationId = $"popupLayout_timePicker{idSuffix}";
                this.pickerButton.AutomationId = $"timePicker_button{idSuffix}";
            }
        }

        public static readonly BindableProperty GridMarginProperty =
            BindableProperty.Create(
                nameof(GridMargin),
                typeof(Thickness),
                typeof(Grid),
                new Thickness(0, 0, 0, 0));

        public Thickness GridMargin
        {
            set
            {
                this.grid.Margin = value;
            }
        }

        public static readonly BindableProperty IsEnabledProperty =
            BindableProperty.Create(
                nameof(IsEnabled),
                typeof(bool),
                typeof(Grid),
                true);

        /// <summary>
        /// Both enables and shows every part, so false hides the whole row instead of greying it
        /// out, and true brings it back.
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                this.grid.IsEnabled = value;
                this.label.IsEnabled = value;
                this.timePicker.IsEnabled = value;
                this.pickerButton.IsEnabled = value;
                this.picker.IsEnabled = value;
                this.grid.IsVisible = value;
                this.label.IsVisible = value;
                this.timePicker.IsVisible = value;
                this.pickerButton.IsVisible = value;
                this.picker.IsVisible = value;
            }
        }

        public eSTimePicker()
        {
            // The grid is 40 high with fixed column widths. The label uses the 135-wide first
            // column and the input layout the 155-wide second.
            this.grid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = 135,
                    },
                    new ColumnDefinition
                    {
                        Width = 155,
                    },
                    new ColumnDefinition
                    {
                        Width = 40,
                    },
                },
            };

            this.label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 6, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            this.timePicker = new TimePicker
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            };

            // PropertyChanged fires for every picker property, so only a change of Time is passed
            // on.
            timePicker.PropertyChanged += new PropertyChangedEventHandler((sender, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    this.Time = ((TimePicker)sender).Time;
                }
            });

            timePicker.SetAppThemeColor(TimePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Tapping the icon gives focus to the TimePicker, so the user can pick a time without
            // tapping the field itself.
            this.pickerButton = new eSDefaultIconButton()
            {
                HasBorder = false,
                ImageSourceLightMode = App.AppConfiguration.AppStyle.Icons.TimePicker_Black.Name,
                ImageSourceDarkMode = App.AppConfiguration.AppStyle.Icons.TimePicker_Black.Name,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                CustomPadding = new Thickness(0, 0, 0, 0),
                CustomIconMargin = new Thickness(0, 0, 0, 0),
                Command =
                    new Command(() =>
                    {
                        this.timePicker.Focus();
                    }),
            };

            // Requested at 110 wide inside its 155 column. The button sits outside the layout's
            // border, and the picker text is indented by 10 on the left.
            this.picker = new SfTextInputLayout
            {
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 110,
                ShowHint = false,
                ShowHelperText = false,
                TrailingViewPosition = ViewPosition.Outside,
                TrailingView = this.pickerButton,
                InputView = this.timePicker,
                InputViewPadding = new Thickness(10, 0, 0, 0),
            };

            picker.SetAppThemeColor(SfTextInputLayout.ContainerBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            picker.SetAppThemeColor(SfTextInputLayout.FocusedColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.FocusedColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.FocusedColor));

            // The label goes in column 0 and the picker layout in column 1, both on the single
            // row.
            this.grid.Children.Add(label, 0, 0);
            this.grid.Children.Add(picker, 1, 0);

            this.Content = this.grid;
        }
    }
}
