// Stand-in for Syncfusion.XForms.TextInputLayout (Syncfusion Essential Studio for Xamarin, not served here):
// SfTextInputLayout lays out its InputView (Entry, DatePicker, ...) with an optional TrailingView, a hint
// label above (ShowHint) and a helper/error label below (ShowHelperText / HasError).
namespace Syncfusion.XForms.TextInputLayout
{
    using Xamarin.Forms;

    public enum ContainerType
    {
        Filled,
        Outlined,
        None
    }

    public enum ViewPosition
    {
        Inside,
        Outside
    }

    public class LabelStyle
    {
        public double FontSize { get; set; }
    }

    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = Bp.Create<SfTextInputLayout, View>(nameof(InputView), null, t => t.Arrange());
        public static readonly BindableProperty TrailingViewProperty = Bp.Create<SfTextInputLayout, View>(nameof(TrailingView), null, t => t.Arrange());
        /// <summary>
        /// TrailingViewPosition is never read; the trailing view always goes in the column right of
        /// the input, whatever the position.
        /// </summary>
        public static readonly BindableProperty TrailingViewPositionProperty = Bp.Create<SfTextInputLayout, ViewPosition>(nameof(TrailingViewPosition), ViewPosition.Inside);
        public static readonly BindableProperty InputViewPaddingProperty = Bp.Create<SfTextInputLayout, Thickness>(nameof(InputViewPadding), default, t => t.Arrange());
        public static readonly BindableProperty HintProperty = Bp.Create<SfTextInputLayout, string>(nameof(Hint), null, t => t.Arrange());
        public static readonly BindableProperty ShowHintProperty = Bp.Create<SfTextInputLayout, bool>(nameof(ShowHint), true, t => t.Arrange());
        /// <summary>
        /// IsHintAlwaysFloated is never read, and the hint is a fixed label above the input that
        /// never moves into it on focus, as the library's floating hint does.
        /// </summary>
        public static readonly BindableProperty IsHintAlwaysFloatedProperty = Bp.Create<SfTextInputLayout, bool>(nameof(IsHintAlwaysFloated));
        public static readonly BindableProperty HelperTextProperty = Bp.Create<SfTextInputLayout, string>(nameof(HelperText), null, t => t.Arrange());
        public static readonly BindableProperty ShowHelperTextProperty = Bp.Create<SfTextInputLayout, bool>(nameof(ShowHelperText), true, t => t.Arrange());
        public static readonly BindableProperty ErrorTextProperty = Bp.Create<SfTextInputLayout, string>(nameof(ErrorText), null, t => t.Arrange());
        public static readonly BindableProperty HasErrorProperty = Bp.Create<SfTextInputLayout, bool>(nameof(HasError), false, t => t.Arrange());
        /// <summary>
        /// ContainerType and FocusedColor are stored but not drawn: no filled or outlined border
        /// appears and focus changes no colour, unlike the library.
        /// </summary>
        public static readonly BindableProperty ContainerTypeProperty = Bp.Create<SfTextInputLayout, ContainerType>(nameof(ContainerType));
        public static readonly BindableProperty ContainerBackgroundColorProperty = Bp.Create<SfTextInputLayout, Color>(nameof(ContainerBackgroundColor), default, t => t.Arrange());
        public static readonly BindableProperty FocusedColorProperty = Bp.Create<SfTextInputLayout, Color>(nameof(FocusedColor));

        private readonly Label hintLabel = new Label { StyleId = "textinputlayout_hint" };
        private readonly Label assistiveLabel = new Label { StyleId = "textinputlayout_assistive" };
        private readonly ContentView container = new ContentView();
        private readonly Grid grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

        public SfTextInputLayout()
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(hintLabel, 0, 2, 0, 1);
            grid.Children.Add(container, 0, 1);
            grid.Children.Add(assistiveLabel, 0, 2, 2, 3);
            Content = grid;
            Arrange();
        }

        public View InputView { get => (View)GetValue(InputViewProperty); set => SetValue(InputViewProperty, value); }

        public View TrailingView { get => (View)GetValue(TrailingViewProperty); set => SetValue(TrailingViewProperty, value); }

        public ViewPosition TrailingViewPosition { get => (ViewPosition)GetValue(TrailingViewPositionProperty); set => SetValue(TrailingViewPositionProperty, value); }

        public Thickness InputViewPadding { get => (Thickness)GetValue(InputViewPaddingProperty); set => SetValue(InputViewPaddingProperty, value); }

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }

        public bool ShowHint { get => (bool)GetValue(ShowHintProperty); set => SetValue(ShowHintProperty, value); }

        public bool IsHintAlwaysFloated { get => (bool)GetValue(IsHintAlwaysFloatedProperty); set => SetValue(IsHintAlwaysFloatedProperty, value); }

        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }

        public bool ShowHelperText { get => (bool)GetValue(ShowHelperTextProperty); set => SetValue(ShowHelperTextProperty, value); }

        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }

        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }

        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }

        public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }

        public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }

        /// <summary>
        /// HintLabelStyle.FontSize is never applied to the hint label.
        /// </summary>
        public LabelStyle HintLabelStyle { get; } = new LabelStyle();

        private void Arrange()
        {
            if (grid == null)
            {
                return;
            }

            container.Content = InputView;
            container.Padding = InputViewPadding;
            container.BackgroundColor = ContainerBackgroundColor;
            var trailing = grid.Children.Count > 3 ? grid.Children[3] : null;
            if (trailing != TrailingView)
            {
                if (trailing != null)
                {
                    grid.Children.Remove(trailing);
                }

                if (TrailingView != null)
                {
                    grid.Children.Add(TrailingView, 1, 1);
                }
            }

            hintLabel.Text = Hint;
            hintLabel.IsVisible = ShowHint && !string.IsNullOrEmpty(Hint);
            assistiveLabel.Text = HasError ? ErrorText : HelperText;
            assistiveLabel.IsVisible = (HasError || ShowHelperText) && !string.IsNullOrEmpty(assistiveLabel.Text);
        }
    }
}
