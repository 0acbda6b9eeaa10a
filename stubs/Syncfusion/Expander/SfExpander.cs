// Stand-in for Syncfusion.XForms.Expander (Syncfusion Essential Studio for Xamarin, not served here):
// the app only imports the namespace.
namespace Syncfusion.XForms.Expander
{
    using Xamarin.Forms;

    public class SfExpander : ContentView
    {
    }
}
