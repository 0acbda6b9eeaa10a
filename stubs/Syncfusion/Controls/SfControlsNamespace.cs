// Stand-in for Syncfusion.XForms.Controls (Syncfusion Essential Studio for Xamarin, not served here):
// the app only imports the namespace; this marker gives it a type.
namespace Syncfusion.XForms.Controls
{
    public static class SfControlsNamespace
    {
    }
}
