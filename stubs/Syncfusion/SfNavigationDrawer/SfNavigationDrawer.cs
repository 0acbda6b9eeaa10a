// Stand-in for Syncfusion.SfNavigationDrawer.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// SfNavigationDrawer shows ContentView as the main area and, only while IsOpen, a drawer over it made of
// DrawerHeaderView, DrawerContentView and DrawerFooterView. ToggleDrawer() opens/closes it.
namespace Syncfusion.SfNavigationDrawer.XForms
{
    using Xamarin.Forms;

    public enum Transition
    {
        SlideOnTop,
        Push,
        Reveal
    }

    public class SfNavigationDrawer : ContentView
    {
        public static readonly BindableProperty ContentViewProperty = Bp.Create<SfNavigationDrawer, View>(nameof(ContentView), null, d => d.main.Content = d.ContentView);
        public static readonly BindableProperty DrawerHeaderViewProperty = Bp.Create<SfNavigationDrawer, View>(nameof(DrawerHeaderView), null, d => d.header.Content = d.DrawerHeaderView);
        public static readonly BindableProperty DrawerContentViewProperty = Bp.Create<SfNavigationDrawer, View>(nameof(DrawerContentView), null, d => d.body.Content = d.DrawerContentView);
        public static readonly BindableProperty DrawerFooterViewProperty = Bp.Create<SfNavigationDrawer, View>(nameof(DrawerFooterView), null, d => d.footer.Content = d.DrawerFooterView);
        public static readonly BindableProperty DrawerWidthProperty = Bp.Create<SfNavigationDrawer, double>(nameof(DrawerWidth), 200d, d => d.drawer.WidthRequest = d.DrawerWidth);
        public static readonly BindableProperty DrawerHeaderHeightProperty = Bp.Create<SfNavigationDrawer, double>(nameof(DrawerHeaderHeight), 100d, d => d.header.HeightRequest = d.DrawerHeaderHeight);
        public static readonly BindableProperty DrawerFooterHeightProperty = Bp.Create<SfNavigationDrawer, double>(nameof(DrawerFooterHeight), 0d, d => d.footer.HeightRequest = d.DrawerFooterHeight);
        public static readonly BindableProperty IsOpenProperty = Bp.Create<SfNavigationDrawer, bool>(nameof(IsOpen), false, d => d.drawer.IsVisible = d.IsOpen, BindingMode.TwoWay);
        public static readonly BindableProperty OrientationProperty = Bp.Create<SfNavigationDrawer, StackOrientation>(nameof(Orientation));
        /// <summary>
        /// Transition is stored but never read, so the drawer just becomes visible over the main
        /// area without animation; Syncfusion's drawer slides, pushes or reveals according to it.
        /// </summary>
        public static readonly BindableProperty TransitionProperty = Bp.Create<SfNavigationDrawer, Transition>(nameof(Transition));

        private readonly ContentView main = new ContentView();
        private readonly ContentView header = new ContentView { HeightRequest = 100 };
        private readonly ContentView body = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        private readonly ContentView footer = new ContentView { HeightRequest = 0 };
        private readonly StackLayout drawer;

        public SfNavigationDrawer()
        {
            drawer = new StackLayout { StyleId = "navigation_drawer", Spacing = 0, WidthRequest = 200, HorizontalOptions = LayoutOptions.Start, IsVisible = false, Children = { header, body, footer } };
            drawer.SetBinding(BackgroundColorProperty, new Binding(nameof(BackgroundColor), source: this));
            Content = new Grid { Children = { main, drawer } };
        }

        public View ContentView { get => (View)GetValue(ContentViewProperty); set => SetValue(ContentViewProperty, value); }

        public View DrawerHeaderView { get => (View)GetValue(DrawerHeaderViewProperty); set => SetValue(DrawerHeaderViewProperty, value); }

        public View DrawerContentView { get => (View)GetValue(DrawerContentViewProperty); set => SetValue(DrawerContentViewProperty, value); }

        public View DrawerFooterView { get => (View)GetValue(DrawerFooterViewProperty); set => SetValue(DrawerFooterViewProperty, value); }

        public double DrawerWidth { get => (double)GetValue(DrawerWidthProperty); set => SetValue(DrawerWidthProperty, value); }

        public double DrawerHeaderHeight { get => (double)GetValue(DrawerHeaderHeightProperty); set => SetValue(DrawerHeaderHeightProperty, value); }

        public double DrawerFooterHeight { get => (double)GetValue(DrawerFooterHeightProperty); set => SetValue(DrawerFooterHeightProperty, value); }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public Transition Transition { get => (Transition)GetValue(TransitionProperty); set => SetValue(TransitionProperty, value); }

        /// <summary>
        /// Flipping IsOpen only toggles the drawer's visibility here; Syncfusion's drawer animates
        /// the opening and closing.
        /// </summary>
        public void ToggleDrawer()
        {
            IsOpen = !IsOpen;
        }
    }
}
