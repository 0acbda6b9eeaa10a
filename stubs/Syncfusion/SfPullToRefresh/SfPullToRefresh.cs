// Stand-in for Syncfusion.SfPullToRefresh.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// shows PullableContent under a busy indicator; a pull (host hook StartRefresh) raises Refreshing.
namespace Syncfusion.SfPullToRefresh.XForms
{
    using System;
    using Xamarin.Forms;

    public enum TransitionType
    {
        Push,
        SlideOnTop
    }

    public enum PullToRefreshState
    {
        Pulling,
        Refreshing,
        Refreshed
    }

    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false,
            propertyChanged: (b, o, n) => ((SfPullToRefresh)b).indicator.IsVisible = ((SfPullToRefresh)b).indicator.IsRunning = (bool)n);

        public static readonly BindableProperty PullableContentProperty = BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
            propertyChanged: (b, o, n) => ((SfPullToRefresh)b).OnPullableContentChanged((View)o, (View)n));

        public static readonly BindableProperty ProgressStrokeColorProperty = BindableProperty.Create(nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default,
            propertyChanged: (b, o, n) => ((SfPullToRefresh)b).indicator.Color = (Color)n);

        /// <summary>
        /// RefreshContentHeight, RefreshContentWidth and TransitionMode are stored but never read:
        /// the indicator keeps its own size and always sits in a fixed row above the content,
        /// rather than sliding in by TransitionMode as in the library.
        /// </summary>
        public static readonly BindableProperty RefreshContentHeightProperty = BindableProperty.Create(nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 48d);
        public static readonly BindableProperty RefreshContentWidthProperty = BindableProperty.Create(nameof(RefreshContentWidth), typeof(double), typeof(SfPullToRefresh), 48d);
        public static readonly BindableProperty TransitionModeProperty = BindableProperty.Create(nameof(TransitionMode), typeof(TransitionType), typeof(SfPullToRefresh), TransitionType.SlideOnTop);

        readonly ActivityIndicator indicator = new ActivityIndicator { IsVisible = false };
        readonly Grid root = new Grid { RowSpacing = 0 };

        public SfPullToRefresh()
        {
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.Children.Add(indicator, 0, 0);
            Content = root;
        }

        /// <summary>
        /// Refreshing is raised only through StartRefresh; no touch pull is detected here, whereas
        /// the library raises it when the user pulls the content down.
        /// </summary>
        public event EventHandler Refreshing;

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }

        public Color ProgressStrokeColor { get => (Color)GetValue(ProgressStrokeColorProperty); set => SetValue(ProgressStrokeColorProperty, value); }

        public double RefreshContentHeight { get => (double)GetValue(RefreshContentHeightProperty); set => SetValue(RefreshContentHeightProperty, value); }

        public double RefreshContentWidth { get => (double)GetValue(RefreshContentWidthProperty); set => SetValue(RefreshContentWidthProperty, value); }

        public TransitionType TransitionMode { get => (TransitionType)GetValue(TransitionModeProperty); set => SetValue(TransitionModeProperty, value); }

        /// <summary>The pull gesture (host hook): shows the indicator and raises Refreshing; ignored while refreshing.</summary>
        public void StartRefresh()
        {
            if (IsRefreshing)
            {
                return;
            }
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        void OnPullableContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null && root.Children.Contains(oldContent))
            {
                // The old content may meanwhile live in another parent (e.g. wrapped in a ScrollView); keep that parent.
                var parent = oldContent.Parent;
                root.Children.Remove(oldContent);
                if (parent != root)
                {
                    oldContent.Parent = parent;
                }
            }
            if (newContent != null)
            {
                root.Children.Add(newContent, 0, 1);
            }
        }
    }
}
