// Stand-in for Syncfusion.XForms.PopupLayout (Syncfusion Essential Studio for Xamarin, not served here):
// a standalone popup whose header, content and footer templates are built on Show and shown as a modal PopupPage.
namespace Syncfusion.XForms.PopupLayout
{
    using System;
    using System.Linq;
    using Xamarin.Forms;

    public enum AnimationMode
    {
        None,
        Zoom,
        Fade,
        SlideOnLeft,
        SlideOnRight,
        SlideOnTop,
        SlideOnBottom
    }

    public enum AppearanceMode
    {
        OneButton,
        TwoButton
    }

    public class PopupStyle : BindableObject
    {
        public static readonly BindableProperty OverlayColorProperty = BindableProperty.Create(nameof(OverlayColor), typeof(Color), typeof(PopupStyle), Color.Black);
        public static readonly BindableProperty OverlayOpacityProperty = BindableProperty.Create(nameof(OverlayOpacity), typeof(double), typeof(PopupStyle), 0.5);

        public Color OverlayColor { get => (Color)GetValue(OverlayColorProperty); set => SetValue(OverlayColorProperty, value); }

        public double OverlayOpacity { get => (double)GetValue(OverlayOpacityProperty); set => SetValue(OverlayOpacityProperty, value); }
    }

    /// <summary>Settings of the popup's box; never shown itself (its size and colours are applied to the built box).</summary>
    public class PopupView : View
    {
        public static readonly BindableProperty ShowHeaderProperty = P(nameof(ShowHeader), true);
        public static readonly BindableProperty ShowFooterProperty = P(nameof(ShowFooter), false);
        public static readonly BindableProperty ShowCloseButtonProperty = P(nameof(ShowCloseButton), false);
        public static readonly BindableProperty IsFullScreenProperty = P(nameof(IsFullScreen), false);
        public static readonly BindableProperty HeaderHeightProperty = P(nameof(HeaderHeight), -1d);
        /// <summary>
        /// AnimationMode is stored but never read, so the popup opens and closes with no animation,
        /// unlike the library.
        /// </summary>
        public static readonly BindableProperty AnimationModeProperty = P(nameof(AnimationMode), AnimationMode.Zoom);
        public static readonly BindableProperty AppearanceModeProperty = P(nameof(AppearanceMode), AppearanceMode.OneButton);
        public static readonly BindableProperty HeaderTemplateProperty = P<DataTemplate>(nameof(HeaderTemplate), null);
        public static readonly BindableProperty ContentTemplateProperty = P<DataTemplate>(nameof(ContentTemplate), null);
        public static readonly BindableProperty FooterTemplateProperty = P<DataTemplate>(nameof(FooterTemplate), null);

        public PopupStyle PopupStyle { get; } = new PopupStyle();

        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }

        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }

        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }

        public bool IsFullScreen { get => (bool)GetValue(IsFullScreenProperty); set => SetValue(IsFullScreenProperty, value); }

        public double HeaderHeight { get => (double)GetValue(HeaderHeightProperty); set => SetValue(HeaderHeightProperty, value); }

        public AnimationMode AnimationMode { get => (AnimationMode)GetValue(AnimationModeProperty); set => SetValue(AnimationModeProperty, value); }

        public AppearanceMode AppearanceMode { get => (AppearanceMode)GetValue(AppearanceModeProperty); set => SetValue(AppearanceModeProperty, value); }

        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }

        static BindableProperty P<T>(string name, T value) => BindableProperty.Create(name, typeof(T), typeof(PopupView), value);
    }

    /// <summary>The modal page an open popup is shown on; a host treats "back" on it as <see cref="SfPopupLayout.Dismiss"/>.</summary>
    public class PopupPage : ContentPage
    {
        public PopupPage(SfPopupLayout popup)
        {
            Popup = popup;
        }

        public SfPopupLayout Popup { get; }

        protected override bool OnBackButtonPressed()
        {
            Popup.Dismiss();
            return true;
        }
    }

    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
            propertyChanged: (b, o, n) =>
            {
                if ((bool)n)
                {
                    ((SfPopupLayout)b).Show(((SfPopupLayout)b).PopupView.IsFullScreen);
                }
                else
                {
                    ((SfPopupLayout)b).Dismiss();
                }
            });

        public static readonly BindableProperty StaysOpenProperty = BindableProperty.Create(nameof(StaysOpen), typeof(bool), typeof(SfPopupLayout), false);

        public event EventHandler Closed;

        public PopupView PopupView { get; } = new PopupView();

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public bool StaysOpen { get => (bool)GetValue(StaysOpenProperty); set => SetValue(StaysOpenProperty, value); }

        /// <summary>The page showing the popup while it is open, else null.</summary>
        public PopupPage Page { get; private set; }

        /// <summary>Builds header, content and footer from the templates and pushes them as a modal page; harmless when already open.</summary>
        public void Show(bool isFullScreen = false)
        {
            if (Page != null)
            {
                return;
            }

            var view = PopupView;
            var fullScreen = isFullScreen || view.IsFullScreen;
            var box = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = fullScreen ? LayoutOptions.Fill : LayoutOptions.Center,
                VerticalOptions = fullScreen ? LayoutOptions.Fill : LayoutOptions.Center
            };
            // Colour and size follow the popup while it is open (callers change them after Show).
            box.SetBinding(BackgroundColorProperty, new Binding(nameof(BackgroundColor), source: view.BackgroundColor != Color.Default ? (object)view : this));
            if (!fullScreen)
            {
                box.SetBinding(WidthRequestProperty, new Binding(nameof(WidthRequest), source: view));
                box.SetBinding(HeightRequestProperty, new Binding(nameof(HeightRequest), source: view));
            }
            if (view.ShowHeader || view.ShowCloseButton)
            {
                var header = new Grid { HeightRequest = view.HeaderHeight, IsVisible = view.ShowHeader };
                if (view.HeaderTemplate != null)
                {
                    header.Children.Add(Create(view.HeaderTemplate));
                }
                if (view.ShowCloseButton)
                {
                    var close = new Button { Text = "X", HorizontalOptions = LayoutOptions.End };
                    close.Clicked += (s, e) => Dismiss();
                    header.IsVisible = true;
                    header.Children.Add(close);
                }
                box.Children.Add(header);
            }
            if (view.ContentTemplate != null)
            {
                var content = Create(view.ContentTemplate);
                content.VerticalOptions = LayoutOptions.FillAndExpand;
                box.Children.Add(content);
            }
            if (view.ShowFooter)
            {
                box.Children.Add(view.FooterTemplate != null ? Create(view.FooterTemplate) : DefaultFooter());
            }

            var overlay = new Grid
            {
                Padding = Padding,
                BackgroundColor = view.PopupStyle.OverlayColor.MultiplyAlpha(view.PopupStyle.OverlayOpacity)
            };
            var overlayTap = new TapGestureRecognizer();
            overlayTap.Tapped += (s, e) =>
            {
                if (!StaysOpen)
                {
                    Dismiss();
                }
            };
            overlay.GestureRecognizers.Add(overlayTap);
            overlay.Children.Add(box);

            // The popup is shown as a modal page pushed without animation over the main page, not
            // drawn as an overlay inside the layout as the library does.
            Page = new PopupPage(this) { Content = overlay, BindingContext = BindingContext, BackgroundColor = Color.Transparent };
            IsOpen = true;
            Application.Current?.MainPage?.Navigation.PushModalAsync(Page, false);
        }

        /// <summary>Pops the popup's page, clears IsOpen and raises Closed; harmless when already closed.</summary>
        public void Dismiss()
        {
            var page = Page;
            if (page == null)
            {
                return;
            }

            Page = null;
            IsOpen = false;
            var navigation = Application.Current?.MainPage?.Navigation;
            if (navigation != null && navigation.ModalStack.LastOrDefault() == page)
            {
                navigation.PopModalAsync(false);
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }

        View DefaultFooter()
        {
            var footer = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
            if (PopupView.AppearanceMode == AppearanceMode.TwoButton)
            {
                var decline = new Button { Text = "Decline" };
                decline.Clicked += (s, e) => Dismiss();
                footer.Children.Add(decline);
            }
            var accept = new Button { Text = "Accept" };
            // Both default footer buttons only dismiss the popup; there is no accept or decline
            // command to run, as the library's popup offers.
            accept.Clicked += (s, e) => Dismiss();
            footer.Children.Add(accept);
            return footer;
        }

        static View Create(DataTemplate template)
        {
            var content = template.CreateContent();
            return content is ViewCell cell ? cell.View : (View)content;
        }
    }
}
