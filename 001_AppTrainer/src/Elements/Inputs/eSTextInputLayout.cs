/*
 * Wraps a Syncfusion SfTextInputLayout that has hint and helper text turned off. Its set-only
 * properties pass the input view, its padding, the trailing view and its position, and the test
 * ids onto that layout. The bindable properties have no change callbacks, so values reach the
 * layout only through the property setters. The layout is also a public field, input, so callers
 * can set anything else on it directly.
 */
namespace AppTrainer.Elements.Inputs
{
    using Syncfusion.XForms.TextInputLayout;
    using Xamarin.Forms;

    internal class eSTextInputLayout : ContentView
    {
        public SfTextInputLayout input;

        public static readonly BindableProperty InputViewProperty =
            BindableProperty.Create(
                nameof(InputView),
                typeof(View),
                typeof(View),
                null);

        /// <summary>
        /// Whatever view is given here becomes the content the inner layout decorates.
        /// </summary>
        public View InputView
        {
            set
            {
                this.input.InputView = value;
            }
        }

        public static readonly BindableProperty InputViewPaddingProperty =
            BindableProperty.Create(
                nameof(InputViewPadding),
                typeof(Thickness),
                typeof(Thickness),
                new Thickness(0, 0, 0, 0));

        public Thickness InputViewPadding
        {
            set
            {
                this.input.InputViewPadding = value;
            }
        }

        public static readonly BindableProperty TrailingViewProperty =
            BindableProperty.Create(
                nameof(TrailingView),
                typeof(View),
                typeof(View),
                null);

        public View TrailingView
        {
            set
            {
                this.input.TrailingView = value;
            }
        }

        public static readonly BindableProperty TrailingViewPositionProperty =
            BindableProperty.Create(
                nameof(TrailingViewPosition),
                typeof(ViewPosition),
                typeof(ViewPosition),
                null);

        public ViewPosition TrailingViewPosition
        {
            set
            {
                this.input.TrailingViewPosition = value;
            }
        }

        public static readonly BindableProperty StyleIdSuffixProperty =
            BindableProperty.Create(
                nameof(StyleIdSuffix),
                typeof(string),
                typeof(string),
                string.Empty);

        /// <summary>
        /// Both StyleId and AutomationId get the same value. For example, "search" gives
        /// textInputLayout_search, while null or empty gives textInputLayout.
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

                this.input.StyleId = $"textInputLayout{idSuffix}";
                this.input.AutomationId = $"textInputLayout{idSuffix}";
            }
        }

        public eSTextInputLayout()
        {
            // The layout is created in the constructor before any setter can run, so every setter
            // above can safely dereference input.
            this.input = new SfTextInputLayout
            {
                ShowHelperText = false,
                ShowHint = false,
            };

            this.Content = this.input;
        }
    }
}
