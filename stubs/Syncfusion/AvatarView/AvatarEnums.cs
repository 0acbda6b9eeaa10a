// Stand-in for Syncfusion.XForms.AvatarView (Syncfusion Essential Studio for Xamarin, not served here):
// the two avatar enums the app's student items expose for binding.
namespace Syncfusion.XForms.AvatarView
{
    public enum ContentType
    {
        Default,
        Initials,
        Image,
        Custom,
    }

    public enum InitialsType
    {
        SingleCharacter,
        DoubleCharacter,
    }
}
