// Stand-in for Syncfusion.XForms.Graphics (Syncfusion Essential Studio for Xamarin, not served here):
// the app only imports the namespace.
namespace Syncfusion.XForms.Graphics
{
    using Xamarin.Forms;

    public class SfGradientView : ContentView
    {
    }
}
