// Shared helper of the Syncfusion Essential Studio for Xamarin stand-ins (not part of the package):
// creates the controls' BindableProperties in one line each.
namespace Syncfusion
{
    using System;
    using Xamarin.Forms;

    internal static class Bp
    {
        public static BindableProperty Create<TOwner, T>(string name, T defaultValue = default, Action<TOwner> changed = null, BindingMode mode = BindingMode.OneWay)
            where TOwner : BindableObject
        {
            return BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, mode,
                propertyChanged: changed == null ? null : (b, o, n) => changed((TOwner)b));
        }
    }
}
