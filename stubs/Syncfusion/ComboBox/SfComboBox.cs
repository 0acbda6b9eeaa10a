// Stand-in for Syncfusion.XForms.ComboBox (Syncfusion Essential Studio for Xamarin, not served here):
// SfComboBox picks one entry of DataSource with a Xamarin.Forms Picker; SelectedItem, SelectedValue and
// SelectedIndex stay in step and every change of the selection raises ValueChanged. A selection made before
// anyone listened is announced once after the box is placed in a layout (as when it is first shown).
namespace Syncfusion.XForms.ComboBox
{
    using System;
    using System.Collections;
    using System.Linq;
    using Xamarin.Forms;

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = Bp.Create<SfComboBox, IEnumerable>(nameof(DataSource), null, c => c.OnDataSource());
        public static readonly BindableProperty SelectedItemProperty = Bp.Create<SfComboBox, object>(nameof(SelectedItem), null, c => c.Select(c.SelectedItem), BindingMode.TwoWay);
        public static readonly BindableProperty SelectedValueProperty = Bp.Create<SfComboBox, object>(nameof(SelectedValue), null, c => c.Select(c.SelectedValue), BindingMode.TwoWay);
        public static readonly BindableProperty SelectedIndexProperty = Bp.Create<SfComboBox, int>(nameof(SelectedIndex), -1, c => c.Select(c.ItemAt(c.SelectedIndex)), BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = Bp.Create<SfComboBox, Color>(nameof(TextColor), default, c => c.picker.TextColor = c.TextColor);
        /// <summary>
        /// TextSize, the drop-down settings, IsEditableMode and ShowClearButton are stored but
        /// never applied to the picker in this stub, unlike Syncfusion's SfComboBox, which uses
        /// them.
        /// </summary>
        public static readonly BindableProperty TextSizeProperty = Bp.Create<SfComboBox, double>(nameof(TextSize), 14d);
        public static readonly BindableProperty DropDownBackgroundColorProperty = Bp.Create<SfComboBox, Color>(nameof(DropDownBackgroundColor));
        public static readonly BindableProperty DropDownTextColorProperty = Bp.Create<SfComboBox, Color>(nameof(DropDownTextColor));
        public static readonly BindableProperty DropDownTextSizeProperty = Bp.Create<SfComboBox, double>(nameof(DropDownTextSize), 14d);
        public static readonly BindableProperty DropDownWidthProperty = Bp.Create<SfComboBox, double>(nameof(DropDownWidth));
        public static readonly BindableProperty MaximumDropDownHeightProperty = Bp.Create<SfComboBox, double>(nameof(MaximumDropDownHeight), 400d);
        public static readonly BindableProperty IsEditableModeProperty = Bp.Create<SfComboBox, bool>(nameof(IsEditableMode));
        public static readonly BindableProperty ShowClearButtonProperty = Bp.Create<SfComboBox, bool>(nameof(ShowClearButton), true);

        private readonly Picker picker = new Picker { StyleId = "sfcombobox_picker" };
        private bool syncing;
        private bool announced;
        private bool placed;
        private object shown;

        public SfComboBox()
        {
            picker.SelectedIndexChanged += (s, e) => Select(ItemAt(picker.SelectedIndex));
            Content = picker;
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public object SelectedValue { get => GetValue(SelectedValueProperty); set => SetValue(SelectedValueProperty, value); }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }

        public Color DropDownBackgroundColor { get => (Color)GetValue(DropDownBackgroundColorProperty); set => SetValue(DropDownBackgroundColorProperty, value); }

        public Color DropDownTextColor { get => (Color)GetValue(DropDownTextColorProperty); set => SetValue(DropDownTextColorProperty, value); }

        public double DropDownTextSize { get => (double)GetValue(DropDownTextSizeProperty); set => SetValue(DropDownTextSizeProperty, value); }

        public double DropDownWidth { get => (double)GetValue(DropDownWidthProperty); set => SetValue(DropDownWidthProperty, value); }

        public double MaximumDropDownHeight { get => (double)GetValue(MaximumDropDownHeightProperty); set => SetValue(MaximumDropDownHeightProperty, value); }

        public bool IsEditableMode { get => (bool)GetValue(IsEditableModeProperty); set => SetValue(IsEditableModeProperty, value); }

        public bool ShowClearButton { get => (bool)GetValue(ShowClearButtonProperty); set => SetValue(ShowClearButtonProperty, value); }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && !placed)
            {
                placed = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!announced && SelectedItem != null)
                    {
                        Announce();
                    }
                });
            }
        }

        private object ItemAt(int index)
        {
            var items = DataSource?.Cast<object>().ToList();
            return items != null && index >= 0 && index < items.Count ? items[index] : null;
        }

        /// <summary>A new list keeps the selection if it holds it, else clears it without an event.</summary>
        private void OnDataSource()
        {
            var items = DataSource?.Cast<object>().ToList();
            syncing = true;
            picker.ItemsSource = items;
            syncing = false;
            var keep = items != null && items.Contains(SelectedItem) ? SelectedItem : null;
            if (keep == null)
            {
                shown = null;
            }

            Select(keep);
        }

        private void Select(object item)
        {
            if (syncing)
            {
                return;
            }

            var items = DataSource?.Cast<object>().ToList();
            var index = items?.IndexOf(item) ?? -1;
            item = index < 0 ? null : item;
            syncing = true;
            SelectedItem = item;
            // SelectedValue is always the item itself here, whereas Syncfusion's SfComboBox can
            // take it from the item property named by SelectedValuePath.
            SelectedValue = item;
            SelectedIndex = index;
            picker.SelectedIndex = index;
            syncing = false;
            if (!Equals(item, shown))
            {
                shown = item;
                Announce();
            }
        }

        private void Announce()
        {
            if (ValueChanged != null)
            {
                announced = true;
                ValueChanged(this, new ValueChangedEventArgs(SelectedItem));
            }
        }
    }
}
