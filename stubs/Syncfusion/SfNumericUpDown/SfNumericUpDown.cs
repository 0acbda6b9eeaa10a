// Stand-in for Syncfusion.SfNumericUpDown.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// SfNumericUpDown is the numeric Entry of the SfNumericTextBox stand-in plus "-" and "+" Buttons that
// change Value by StepValue.
namespace Syncfusion.SfNumericUpDown.XForms
{
    using System;
    using Xamarin.Forms;

    public enum SpinButtonAlignment
    {
        Right,
        Left,
        Both
    }

    public class SfNumericUpDown : Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox
    {
        public static readonly BindableProperty StepValueProperty = Bp.Create<SfNumericUpDown, double>(nameof(StepValue), 1d);
        /// <summary>
        /// SpinButtonAlignment is stored but never read: the buttons always sit right of the editor
        /// with "-" before "+", whereas the library places them by this setting.
        /// </summary>
        public static readonly BindableProperty SpinButtonAlignmentProperty = Bp.Create<SfNumericUpDown, SpinButtonAlignment>(nameof(SpinButtonAlignment));
        /// <summary>
        /// UpDownButtonColor is stored but never applied to the buttons here, unlike the library.
        /// </summary>
        public static readonly BindableProperty UpDownButtonColorProperty = Bp.Create<SfNumericUpDown, Color>(nameof(UpDownButtonColor));

        public SfNumericUpDown()
        {
            var grid = new Grid { ColumnSpacing = 0 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Content = null;
            grid.Children.Add(Editor, 0, 0);
            grid.Children.Add(SpinButton("-", -1), 1, 0);
            grid.Children.Add(SpinButton("+", 1), 2, 0);
            Content = grid;
        }

        public double StepValue { get => (double)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }

        public SpinButtonAlignment SpinButtonAlignment { get => (SpinButtonAlignment)GetValue(SpinButtonAlignmentProperty); set => SetValue(SpinButtonAlignmentProperty, value); }

        public Color UpDownButtonColor { get => (Color)GetValue(UpDownButtonColorProperty); set => SetValue(UpDownButtonColorProperty, value); }

        public int MaximumDecimalDigits { get => MaximumNumberDecimalDigits; set => MaximumNumberDecimalDigits = value; }

        private Button SpinButton(string text, int direction)
        {
            var button = new Button { Text = text, StyleId = direction > 0 ? "numeric_up" : "numeric_down" };
            button.Clicked += (s, e) => Value = (Value is double d ? d : 0d) + direction * StepValue;
            return button;
        }
    }
}
