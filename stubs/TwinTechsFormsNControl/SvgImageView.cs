// Stand-in for TwinTechsForms.NControl (SvgImageView, not served here): a placeholder view of the
// requested size; the SVG is named by an embedded resource of SvgAssembly but not drawn.
namespace TwinTechsForms.NControl
{
    using System.Reflection;
    using Xamarin.Forms;

    public class SvgImageView : View
    {
        // The app sets the path through SetOnAppTheme<FileImageSource>, so the value is a
        // FileImageSource (or a plain string).
        public static readonly BindableProperty SvgPathProperty =
            BindableProperty.Create(nameof(SvgPath), typeof(object), typeof(SvgImageView), null);

        public Assembly SvgAssembly { get; set; }

        public object SvgPath
        {
            get => GetValue(SvgPathProperty);
            set => SetValue(SvgPathProperty, value);
        }

        /// <summary>The embedded resource name the view shows.</summary>
        public string ResourceName => (SvgPath as FileImageSource)?.File ?? SvgPath as string;
    }
}
