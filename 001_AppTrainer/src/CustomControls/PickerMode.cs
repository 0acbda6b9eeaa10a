/*
 * Chooses whether a picker may be left without a selected value.
 */
using System;

using Xamarin.Forms;

namespace AppTrainer.CustomControls
{
	public enum PickerMode { Nullable, NotNullable };
}
