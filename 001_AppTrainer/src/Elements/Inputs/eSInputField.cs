/*
 * Builds a captioned text entry: a small one-line label sits above an Entry, which is wrapped in a
 * Syncfusion SfTextInputLayout, all in a two-row Grid. Most public properties are set-only and
 * write their value straight onto one inner control. InputText is the one value kept in step both
 * ways. Typing raises TextChanged, which writes InputTextProperty, and a change to
 * InputTextProperty, such as one from a binding, is copied back into the Entry. Colors for the
 * light and dark themes are read from the app configuration once, while the constructor runs.
 */
namespace AppTrainer.Elements.Inputs
{
    using Syncfusion.XForms.Buttons;
    using Syncfusion.XForms.TextInputLayout;
    using Xamarin.Forms;
    using Application = Xamarin.Forms.Application;
    using BindableObjectExtensions = Xamarin.Forms.BindableObjectExtensions;

    internal class eSInputField : ContentView
    {
        private Label label;
        private Entry inputView;
        private SfTextInputLayout inputField;
        private Grid grid;

        public static readonly BindableProperty CaptionProperty =
            BindableProperty.Create(
                nameof(Caption),
                typeof(string),
                typeof(Label),
                string.Empty);

        public string Caption
        {
            set
            {
                this.label.Text = value;
            }
        }

        /// <summary>
        /// Two-way by default, so bindings on InputText receive what the user types. The callback
        /// copies a new value into the Entry. The loop with the TextChanged handler stops after one
        /// pass, because the Entry raises TextChanged only when its text really changes, and a
        /// bindable property skips its callback when the new value equals the old one.
        /// </summary>
        public static readonly BindableProperty InputTextProperty =
            BindableProperty.Create(
                nameof(InputText),
                typeof(string),
                typeof(Entry),
                string.Empty,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((eSInputField)bindable).inputView.Text = (string)newValue);

        /// <summary>
        /// The getter reads the Entry itself, not the stored bindable value.
        /// </summary>
        public string InputText
        {
            get
            {
                return this.inputView.Text;
            }

            set
            {
                this.inputView.Text = value;
            }
        }

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(
                nameof(Placeholder),
                typeof(string),
                typeof(Entry),
                string.Empty);

        public string Placeholder
        {
            set
            {
                this.inputView.Placeholder = value;
            }
        }

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(
                nameof(Keyboard),
                typeof(Keyboard),
                typeof(Entry),
                Keyboard.Default);

        public Keyboard Keyboard
        {
            set
            {
                this.inputView.Keyboard = value;
            }
        }

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(
                nameof(IsPassword),
                typeof(bool),
                typeof(Entry),
                false);

        public bool IsPassword
        {
            set
            {
                this.inputView.IsPassword = value;
            }
        }

        public static readonly BindableProperty HintProperty =
            BindableProperty.Create(
                nameof(Hint),
                typeof(string),
                typeof(SfTextInputLayout),
                string.Empty);

        public string Hint
        {
            set
            {
                this.inputField.Hint = value;
            }
        }

        public static readonly BindableProperty ShowHintProperty =
            BindableProperty.Create(
                nameof(ShowHint),
                typeof(bool),
                typeof(SfTextInputLayout),
                false);

        public bool ShowHint
        {
            set
            {
                this.inputField.ShowHint = value;
            }
        }

        /// <summary>
        /// The default matches the margin the constructor gives the grid, so both start at a top
        /// margin of 20.
        /// </summary>
        public static readonly BindableProperty GridMarginProperty =
            BindableProperty.Create(
                nameof(GridMargin),
                typeof(Thickness),
                typeof(Grid),
                new Thickness(0, 20, 0, 0));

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
                typeof(Entry),
                true);

        /// <summary>
        /// Turns only the inner SfTextInputLayout on or off. The caption label and the ContentView
        /// itself keep their own enabled state.
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                this.inputField.IsEnabled = value;
            }
        }

        public static readonly BindableProperty StyleIdSuffixProperty =
            BindableProperty.Create(
                nameof(StyleIdSuffix),
                typeof(string),
                typeof(string),
                string.Empty);

        /// <summary>
        /// Gives all three inner controls the same ids for StyleId and AutomationId, so UI tests
        /// can find each part. For example, "email" gives inputField_email, inputView_email and
        /// inputField_label_email, while null or empty gives the bare names such as inputField.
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

                this.inputField.StyleId = $"inputField{idSuffix}";
                this.inputView.StyleId = $"inputView{idSuffix}";
                this.label.StyleId = $"inputField_label{idSuffix}";
                this.inputField.AutomationId = $"inputField{idSuffix}";
                this.inputView.AutomationId = $"inputView{idSuffix}";
                this.label.AutomationId = $"inputField_label{idSuffix}";
            }
        }

        public eSInputField()
        {
            // Both rows size to their content: the caption goes in row 0 and the input in row 1.
            this.grid = new Grid
            {
                Margin = new Thickness(0, 20, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto,
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto,
                    },
                },
            };

            this.label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(5, 0, 0, 0),
            };
            // The caption uses the Entry text color from the configuration for each theme, so it
            // matches the typed text.
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.Color));

            this.inputView = new Entry()
            {
                ReturnType = ReturnType.Done,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            };

            // Pushes each edit into InputTextProperty, so two-way bindings see user input and not
            // only values set in code.
            this.inputView.TextChanged += (sender, e) => this.SetValue(InputTextProperty, e.NewTextValue);

            inputView.SetAppThemeColor(Entry.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.Color));
            inputView.SetAppThemeColor(Entry.PlaceholderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.PlaceholderColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.PlaceholderColor));

            // The negative top margin pulls the input up toward the caption. With no container
            // type, transparent backgrounds and the hint off, only the Entry and the focus color
            // come from this layout.
            this.inputField = new SfTextInputLayout()
            {
                InputView = this.inputView,
                Margin = new Thickness(5, -7, 10, 0),
                IsHintAlwaysFloated = false,
                ShowHint = false,
                ContainerType = ContainerType.None,
                BackgroundColor = Color.Transparent,
                ContainerBackgroundColor = Color.Transparent,
                HintLabelStyle = { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) },
            };

            inputField.SetAppThemeColor(SfTextInputLayout.FocusedColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.FocusedColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.FocusedColor));

            // The label goes in column 0, row 0, and the input layout sits under it in row 1.
            this.grid.Children.Add(label, 0, 0);
            this.grid.Children.Add(inputField, 0, 1);

            this.Content = this.grid;
        }
    }
}
