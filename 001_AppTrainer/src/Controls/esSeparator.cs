/*
 * Keeps a separator's line in step with its settings. The colour property's change callback and
 * each plain property setter store the value and rerun UpdateLine, which rewrites colour,
 * placement, size requests and padding together. Because every call rewrites all of them, the
 * order in which settings are assigned does not matter.
 */
using Xamarin.Forms;

namespace AppTrainer.Controls
{
    /// <summary>
    /// The line of Views.Separator with a bindable colour, an orientation, a stroke placement and
    /// spacing before and after the line.
    /// </summary>
    public class esSeparator : Views.Separator
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(esSeparator), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((esSeparator)bindable).UpdateLine());

        private SeparatorOrientation _orientation;
        private StrokeType _strokeType;
        private double _spacingBefore;
        private double _spacingAfter;

        /// <summary>
        /// Running UpdateLine here applies the field defaults at once: Horizontal, SingleLine and
        /// zero spacing.
        /// </summary>
        public esSeparator() : base(Color.Default)
        {
            UpdateLine();
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public SeparatorOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; UpdateLine(); }
        }

        public StrokeType StrokeType
        {
            get { return _strokeType; }
            set { _strokeType = value; UpdateLine(); }
        }

        public double SpacingBefore
        {
            get { return _spacingBefore; }
            set { _spacingBefore = value; UpdateLine(); }
        }

        public double SpacingAfter
        {
            get { return _spacingAfter; }
            set { _spacingAfter = value; UpdateLine(); }
        }

        private void UpdateLine()
        {
            // While Content is not a BoxView nothing is touched, and the stored settings wait for
            // the next update.
            if (!(Content is BoxView line))
                return;

            line.Color = Color;
            // Center sets CenterAndExpand on the cross axis and SingleLine sets Start, so a single
            // line sits at the top or left edge.
            var placement = StrokeType == StrokeType.Center ? LayoutOptions.CenterAndExpand : LayoutOptions.Start;
            if (Orientation == SeparatorOrientation.Horizontal)
            {
                line.HorizontalOptions = LayoutOptions.FillAndExpand;
                line.VerticalOptions = placement;
                line.HeightRequest = 1;
                // -1 clears the other size request, so switching from Vertical leaves no width of
                // 1 behind.
                line.WidthRequest = -1;
                // Spacing becomes padding above and below: SpacingBefore 4 and SpacingAfter 8 give
                // Thickness(0, 4, 0, 8).
                Padding = new Thickness(0, SpacingBefore, 0, SpacingAfter);
            }
            else
            {
                line.VerticalOptions = LayoutOptions.FillAndExpand;
                line.HorizontalOptions = placement;
                line.WidthRequest = 1;
                line.HeightRequest = -1;
                // Vertical lines take the spacing on the left and right instead.
                Padding = new Thickness(SpacingBefore, 0, SpacingAfter, 0);
            }
        }
    }
}
