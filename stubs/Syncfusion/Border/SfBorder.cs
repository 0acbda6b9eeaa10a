// Stand-in for Syncfusion.XForms.Border (Syncfusion Essential Studio for Xamarin, not served here):
// SfBorder, a ContentView with border/shape properties; base of SfButton and SfAvatarView.
namespace Syncfusion.XForms.Border
{
    using Xamarin.Forms;

    public class SfBorder : ContentView
    {
        /// <summary>
        /// These properties only store their values in this stub and draw no border, corners or
        /// shadow, unlike Syncfusion's SfBorder, which renders them.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = Bp.Create<SfBorder, Color>(nameof(BorderColor));
        public static readonly BindableProperty BorderWidthProperty = Bp.Create<SfBorder, double>(nameof(BorderWidth), 1d);
        public static readonly BindableProperty CornerRadiusProperty = Bp.Create<SfBorder, Thickness>(nameof(CornerRadius));
        public static readonly BindableProperty HasShadowProperty = Bp.Create<SfBorder, bool>(nameof(HasShadow));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }
}
