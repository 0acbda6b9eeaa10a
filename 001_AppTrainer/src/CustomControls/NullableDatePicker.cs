using System;

using Xamarin.Forms;

namespace AppTrainer.CustomControls
{
	/// <summary>
	/// A DatePicker whose value may be unset: NullableDate is null until a date is picked, and
	/// while it is null the picker shows no text.
	/// </summary>
	public class NullableDatePicker : DatePicker
	{
		public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateDate());

		private const string EmptyFormat = " ";
		private readonly PickerMode _mode;
		private string _format;

		public NullableDatePicker(PickerMode mode, string format)
		{
			_mode = mode;
			_format = format;
			Format = format;
			if (_mode == PickerMode.NotNullable)
			{
				NullableDate = Date;
			}
		}

		public DateTime? NullableDate
		{
			get { return (DateTime?)GetValue(NullableDateProperty); }
			set { SetValue(NullableDateProperty, value); }
		}

		/// <summary>
		/// Unsets the date (a not nullable picker keeps its date).
		/// </summary>
		public void CleanDate()
		{
			if (_mode == PickerMode.Nullable)
			{
				NullableDate = null;
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == DateProperty.PropertyName)
			{
				NullableDate = Date;
			}
			else if (propertyName == FormatProperty.PropertyName && Format != EmptyFormat)
			{
				_format = Format;
				if (NullableDate == null)
				{
					Format = EmptyFormat;
				}
			}
			else if (propertyName == IsFocusedProperty.PropertyName && !IsFocused && NullableDate == null)
			{
				// Closing the dialog confirms the shown date even when it was not changed.
				NullableDate = Date;
			}
		}

		private void UpdateDate()
		{
			if (NullableDate.HasValue)
			{
				Date = NullableDate.Value;
				Format = _format;
			}
			else
			{
				Format = EmptyFormat;
			}
		}
	}
}
