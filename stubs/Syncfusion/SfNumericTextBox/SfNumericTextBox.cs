// Stand-in for Syncfusion.SfNumericTextBox.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// SfNumericTextBox edits a number in a Xamarin.Forms Entry. Value (two-way) holds a double clamped to
// Minimum..Maximum and rounded to MaximumNumberDecimalDigits, or null when AllowNull and the text is empty;
// bindings to int properties convert it. Base of the SfNumericUpDown stand-in.
namespace Syncfusion.SfNumericTextBox.XForms
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public enum Parsers
    {
        Numeric,
        Decimal
    }

    public class SfNumericTextBox : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), 0d, BindingMode.TwoWay,
            coerceValue: (b, v) => ((SfNumericTextBox)b).Coerce(v), propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ShowValue());
        public static readonly BindableProperty MinimumProperty = Bp.Create<SfNumericTextBox, double>(nameof(Minimum), double.MinValue, n => n.Recoerce());
        public static readonly BindableProperty MaximumProperty = Bp.Create<SfNumericTextBox, double>(nameof(Maximum), double.MaxValue, n => n.Recoerce());
        public static readonly BindableProperty MaximumNumberDecimalDigitsProperty = Bp.Create<SfNumericTextBox, int>(nameof(MaximumNumberDecimalDigits), 2, n => n.Recoerce());
        public static readonly BindableProperty AllowNullProperty = Bp.Create<SfNumericTextBox, bool>(nameof(AllowNull), true);
        public static readonly BindableProperty FormatStringProperty = Bp.Create<SfNumericTextBox, string>(nameof(FormatString), null, n => n.ShowValue());
        public static readonly BindableProperty CultureProperty = Bp.Create<SfNumericTextBox, CultureInfo>(nameof(Culture), CultureInfo.CurrentCulture, n => n.ShowValue());
        /// <summary>
        /// ParserMode, SelectAllOnFocus and BorderColor are stored but never read by this stub, so
        /// both parser modes parse to a double, focusing selects no text and no border is drawn;
        /// Syncfusion's box applies each of them.
        /// </summary>
        public static readonly BindableProperty ParserModeProperty = Bp.Create<SfNumericTextBox, Parsers>(nameof(ParserMode));
        public static readonly BindableProperty ReturnTypeProperty = Bp.Create<SfNumericTextBox, ReturnType>(nameof(ReturnType), ReturnType.Default, n => n.Editor.ReturnType = n.ReturnType);
        public static readonly BindableProperty SelectAllOnFocusProperty = Bp.Create<SfNumericTextBox, bool>(nameof(SelectAllOnFocus), true);
        public static readonly BindableProperty TextColorProperty = Bp.Create<SfNumericTextBox, Color>(nameof(TextColor), default, n => n.Editor.TextColor = n.TextColor);
        public static readonly BindableProperty FontSizeProperty = Bp.Create<SfNumericTextBox, double>(nameof(FontSize), 14d, n => n.Editor.FontSize = n.FontSize);
        public static readonly BindableProperty TextAlignmentProperty = Bp.Create<SfNumericTextBox, TextAlignment>(nameof(TextAlignment), TextAlignment.Start, n => n.Editor.HorizontalTextAlignment = n.TextAlignment);
        public static readonly BindableProperty BorderColorProperty = Bp.Create<SfNumericTextBox, Color>(nameof(BorderColor));

        private bool typing;

        public SfNumericTextBox()
        {
            Editor.TextChanged += (s, e) => OnTyped();
            Editor.Completed += (s, e) => ShowValue();
            Editor.Unfocused += (s, e) => ShowValue();
            Content = Editor;
            ShowValue();
        }

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public int MaximumNumberDecimalDigits { get => (int)GetValue(MaximumNumberDecimalDigitsProperty); set => SetValue(MaximumNumberDecimalDigitsProperty, value); }

        public bool AllowNull { get => (bool)GetValue(AllowNullProperty); set => SetValue(AllowNullProperty, value); }

        public string FormatString { get => (string)GetValue(FormatStringProperty); set => SetValue(FormatStringProperty, value); }

        public CultureInfo Culture { get => (CultureInfo)GetValue(CultureProperty); set => SetValue(CultureProperty, value); }

        public Parsers ParserMode { get => (Parsers)GetValue(ParserModeProperty); set => SetValue(ParserModeProperty, value); }

        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }

        public bool SelectAllOnFocus { get => (bool)GetValue(SelectAllOnFocusProperty); set => SetValue(SelectAllOnFocusProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

        protected Entry Editor { get; } = new Entry { StyleId = "numeric_entry", Keyboard = Keyboard.Numeric };

        private object Coerce(object value)
        {
            if (value == null || value is string s && string.IsNullOrWhiteSpace(s))
            {
                return AllowNull ? null : (object)Math.Max(Minimum, Math.Min(Maximum, 0d));
            }

            double number;
            try
            {
                number = value is string text ? double.Parse(text, NumberStyles.Number, Culture) : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return Value;
            }

            return Math.Round(Math.Max(Minimum, Math.Min(Maximum, number)), Math.Max(0, Math.Min(15, MaximumNumberDecimalDigits)));
        }

        private void Recoerce()
        {
            Value = Coerce(Value);
            ShowValue();
        }

        private void OnTyped()
        {
            if (typing)
            {
                return;
            }

            typing = true;
            if (string.IsNullOrWhiteSpace(Editor.Text) || double.TryParse(Editor.Text, NumberStyles.Number, Culture, out _))
            {
                Value = Editor.Text;
            }

            typing = false;
        }

        private void ShowValue()
        {
            if (typing || Editor == null)
            {
                return;
            }

            typing = true;
            var format = FormatString ?? "F";
            Editor.Text = Value is double d ? d.ToString(format.Length == 1 ? format + MaximumNumberDecimalDigits : format, Culture) : string.Empty;
            typing = false;
        }
    }
}
