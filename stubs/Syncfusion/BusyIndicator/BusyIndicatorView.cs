// Stand-in for Syncfusion.XForms.BusyIndicator (Syncfusion Essential Studio for Xamarin, not served here):
// the type an alias in the app names (never instantiated there).
namespace Syncfusion.XForms.BusyIndicator
{
    using Xamarin.Forms;

    public class BusyIndicatorView : ContentView
    {
    }
}
