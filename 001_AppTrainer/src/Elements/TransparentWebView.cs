/*
 * Declares a WebView subclass whose constructor adds nothing to the base.
 */
using Xamarin.Forms;

namespace AppTrainer.Elements
{
    public class TransparentWebView : WebView
    {
        public TransparentWebView()
        {
        }
    }
}
