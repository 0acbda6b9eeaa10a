// Stand-in for Syncfusion.XForms.AvatarView (Syncfusion Essential Studio for Xamarin, not served here):
// SfAvatarView shows ImageSource (ContentType Image/Custom, or Default with an image) in an Image, otherwise
// the initials of AvatarName (InitialsType) in a Label.
namespace Syncfusion.XForms.AvatarView
{
    using System;
    using System.Linq;
    using Syncfusion.XForms.Border;
    using Xamarin.Forms;

    public enum ContentType
    {
        Default,
        Initials,
        Image,
        Custom
    }

    public enum InitialsType
    {
        SingleCharacter,
        DoubleCharacter
    }

    public class SfAvatarView : SfBorder
    {
        public static readonly BindableProperty ContentTypeProperty = Bp.Create<SfAvatarView, ContentType>(nameof(ContentType), ContentType.Default, a => a.Render());
        public static readonly BindableProperty ImageSourceProperty = Bp.Create<SfAvatarView, ImageSource>(nameof(ImageSource), null, a => a.Render());
        public static readonly BindableProperty InitialsTypeProperty = Bp.Create<SfAvatarView, InitialsType>(nameof(InitialsType), InitialsType.SingleCharacter, a => a.Render());
        public static readonly BindableProperty AvatarNameProperty = Bp.Create<SfAvatarView, string>(nameof(AvatarName), null, a => a.Render());
        public static readonly BindableProperty InitialsColorProperty = Bp.Create<SfAvatarView, Color>(nameof(InitialsColor), default, a => a.Render());
        public static readonly BindableProperty FontFamilyProperty = Bp.Create<SfAvatarView, string>(nameof(FontFamily), null, a => a.Render());

        private readonly Image image = new Image { StyleId = "avatar_image", Aspect = Aspect.AspectFill };
        private readonly Label initials = new Label { StyleId = "avatar_initials", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public SfAvatarView()
        {
            Content = new Grid { Children = { image, initials } };
            Render();
        }

        public ContentType ContentType { get => (ContentType)GetValue(ContentTypeProperty); set => SetValue(ContentTypeProperty, value); }

        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

        public InitialsType InitialsType { get => (InitialsType)GetValue(InitialsTypeProperty); set => SetValue(InitialsTypeProperty, value); }

        public string AvatarName { get => (string)GetValue(AvatarNameProperty); set => SetValue(AvatarNameProperty, value); }

        public Color InitialsColor { get => (Color)GetValue(InitialsColorProperty); set => SetValue(InitialsColorProperty, value); }

        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

        private void Render()
        {
            var showImage = ContentType == ContentType.Image || ContentType == ContentType.Custom || (ContentType == ContentType.Default && ImageSource != null);
            image.Source = showImage ? ImageSource : null;
            image.IsVisible = showImage;
            var words = (AvatarName ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var text = words.Length == 0 ? string.Empty
                : InitialsType == InitialsType.SingleCharacter ? words[0].Substring(0, 1)
                : words.Length > 1 ? words[0].Substring(0, 1) + words.Last().Substring(0, 1)
                : words[0].Substring(0, Math.Min(2, words[0].Length));
            initials.Text = text.ToUpperInvariant();
            initials.TextColor = InitialsColor;
            initials.FontFamily = FontFamily;
            initials.IsVisible = !showImage;
        }
    }
}
