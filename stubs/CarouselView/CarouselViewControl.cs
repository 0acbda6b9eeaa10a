// Stand-in for CarouselView.FormsPlugin (CarouselView.FormsPlugin.Abstractions, not served here):
// shows the page that ItemTemplate (or its DataTemplateSelector) gives for the item at Position.
// Indicators are not drawn; their settings are kept as properties.
namespace CarouselView.FormsPlugin.Abstractions
{
    using System.Collections;
    using System.Linq;
    using Xamarin.Forms;

    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: Refresh);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: Refresh);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: Refresh);

        public static readonly BindableProperty IndicatorsTintColorProperty =
            BindableProperty.Create(nameof(IndicatorsTintColor), typeof(Color), typeof(CarouselViewControl), Color.Silver);

        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Gray);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public Color IndicatorsTintColor
        {
            get => (Color)GetValue(IndicatorsTintColorProperty);
            set => SetValue(IndicatorsTintColorProperty, value);
        }

        public Color CurrentPageIndicatorTintColor
        {
            get => (Color)GetValue(CurrentPageIndicatorTintColorProperty);
            set => SetValue(CurrentPageIndicatorTintColorProperty, value);
        }

        /// <summary>
        /// These three are plain properties here, so XAML bindings on them fail, while in the
        /// plugin each is a BindableProperty.
        /// </summary>
        public int InterPageSpacing { get; set; }

        public CarouselViewOrientation Orientation { get; set; }

        public bool ShowIndicators { get; set; }

        private static void Refresh(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            var template = carousel.ItemTemplate;
            if (items == null || template == null || carousel.Position < 0 || carousel.Position >= items.Count)
            {
                carousel.Content = null;
                return;
            }

            var item = items[carousel.Position];
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, carousel);
            }

            // Only the item at Position gets a view, rebuilt on each change of ItemsSource,
            // ItemTemplate or Position, with no swiping and no watching of collection changes,
            // while the plugin pages through all items and follows INotifyCollectionChanged.
            var content = template.CreateContent();
            var view = content is ViewCell cell ? cell.View : (View)content;
            view.BindingContext = item;
            carousel.Content = view;
        }
    }
}
