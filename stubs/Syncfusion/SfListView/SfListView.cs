// Stand-in for Syncfusion.ListView.XForms (+ .Control, .Control.Helpers and the imported-only Syncfusion.SfListView.XForms,
// Syncfusion.GridCommon.ScrollAxis namespaces) of Syncfusion Essential Studio for Xamarin, not served here:
// a list that builds one row per displayed item from its templates inside a scroll view.
namespace Syncfusion.ListView.XForms
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Windows.Input;
    using Syncfusion.DataSource;
    using Syncfusion.DataSource.Extensions;
    using Syncfusion.ListView.XForms.Control;
    using Xamarin.Forms;

    public enum AutoFitMode
    {
        None,
        Height
    }

    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public enum LoadMoreOption
    {
        None,
        Manual,
        Auto
    }

    public class GridLayout
    {
        public int SpanCount { get; set; } = 1;
    }

    /// <summary>Busy spinner of the list (also used on its own).</summary>
    public class LoadMoreIndicator : ActivityIndicator
    {
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }
    }

    public class SwipingEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }

        public double SwipeOffSet { get; set; }

        public bool Handled { get; set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }

        public double SwipeOffset { get; set; }
    }

    public class SfListView : ContentView, IDisposable
    {
        public static readonly BindableProperty ItemsSourceProperty = P<IEnumerable>(nameof(ItemsSource), null, (l, v) => l.DataSource.Source = (IEnumerable)v);
        public static readonly BindableProperty ItemTemplateProperty = P<DataTemplate>(nameof(ItemTemplate), null, Render);
        public static readonly BindableProperty HeaderTemplateProperty = P<DataTemplate>(nameof(HeaderTemplate), null, Render);
        public static readonly BindableProperty GroupHeaderTemplateProperty = P<DataTemplate>(nameof(GroupHeaderTemplate), null, Render);
        public static readonly BindableProperty LeftSwipeTemplateProperty = P<DataTemplate>(nameof(LeftSwipeTemplate), null);
        public static readonly BindableProperty RightSwipeTemplateProperty = P<DataTemplate>(nameof(RightSwipeTemplate), null);
        public static readonly BindableProperty ItemSizeProperty = P(nameof(ItemSize), -1d, Render);
        public static readonly BindableProperty ItemSpacingProperty = P(nameof(ItemSpacing), default(Thickness), Render);
        /// <summary>
        /// AutoFitMode, LayoutManager, SelectionMode, SelectionBackgroundColor,
        /// AllowGroupExpandCollapse and IsScrollingEnabled are stored but never read by this stub,
        /// so rows lay out in one column, show no selection, cannot collapse and scroll regardless;
        /// Syncfusion's list applies each of them.
        /// </summary>
        public static readonly BindableProperty AutoFitModeProperty = P(nameof(AutoFitMode), AutoFitMode.None);
        public static readonly BindableProperty LayoutManagerProperty = P<GridLayout>(nameof(LayoutManager), null);
        public static readonly BindableProperty SelectionModeProperty = P(nameof(SelectionMode), SelectionMode.Single);
        public static readonly BindableProperty SelectionBackgroundColorProperty = P(nameof(SelectionBackgroundColor), Color.Default);
        public static readonly BindableProperty AllowGroupExpandCollapseProperty = P(nameof(AllowGroupExpandCollapse), false);
        public static readonly BindableProperty AllowSwipingProperty = P(nameof(AllowSwiping), false);
        public static readonly BindableProperty SwipeOffsetProperty = P(nameof(SwipeOffset), 100d);
        public static readonly BindableProperty IsScrollingEnabledProperty = P(nameof(IsScrollingEnabled), true);
        public static readonly BindableProperty LoadMoreOptionProperty = P(nameof(LoadMoreOption), LoadMoreOption.None, (l, v) => l.UpdateLoadMore());
        public static readonly BindableProperty LoadMoreCommandProperty = P<ICommand>(nameof(LoadMoreCommand), null, (l, v) => l.OnLoadMoreCommandChanged());
        public static readonly BindableProperty IsBusyProperty = P(nameof(IsBusy), false, (l, v) => l.UpdateLoadMore());

        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        readonly ContentView loadMoreSlot = new ContentView();
        ICommand loadMoreCommand;
        Grid swipedRow;

        public SfListView()
        {
            ScrollView = new ExtendedScrollView { Content = rows };
            Content = ScrollView;
            DataSource.DisplayItemsChanged += (s, e) => Render(this, null);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        public event EventHandler<SwipingEventArgs> Swiping;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public DataSource DataSource { get; } = new DataSource();

        internal ExtendedScrollView ScrollView { get; }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }

        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }

        public DataTemplate LeftSwipeTemplate { get => (DataTemplate)GetValue(LeftSwipeTemplateProperty); set => SetValue(LeftSwipeTemplateProperty, value); }

        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }

        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }

        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }

        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }

        public GridLayout LayoutManager { get => (GridLayout)GetValue(LayoutManagerProperty); set => SetValue(LayoutManagerProperty, value); }

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }

        public bool AllowGroupExpandCollapse { get => (bool)GetValue(AllowGroupExpandCollapseProperty); set => SetValue(AllowGroupExpandCollapseProperty, value); }

        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }

        public double SwipeOffset { get => (double)GetValue(SwipeOffsetProperty); set => SetValue(SwipeOffsetProperty, value); }

        public bool IsScrollingEnabled { get => (bool)GetValue(IsScrollingEnabledProperty); set => SetValue(IsScrollingEnabledProperty, value); }

        public LoadMoreOption LoadMoreOption { get => (LoadMoreOption)GetValue(LoadMoreOptionProperty); set => SetValue(LoadMoreOptionProperty, value); }

        public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        /// <summary>Tap on an item's row: raises ItemTapped (host hook; each row also has a TapGestureRecognizer).</summary>
        public void TapItem(object item)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
        }

        /// <summary>Swipe of an item's row (host hook): raises SwipeStarted, Swiping and SwipeEnded and shows
        /// RightSwipeTemplate (right = true) or LeftSwipeTemplate beside the row until ResetSwipe. False when swiping is off.</summary>
        public bool Swipe(object item, bool right = true)
        {
            var row = rows.Children.OfType<Grid>().FirstOrDefault(r => r.StyleId == RowId && Equals(r.BindingContext, item));
            if (!AllowSwiping || row == null)
            {
                return false;
            }

            ResetSwipe(false);
            var index = DataSource.DisplayItems.IndexOf(item);
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs { ItemIndex = index, ItemData = item });
            Swiping?.Invoke(this, new SwipingEventArgs { ItemIndex = index, ItemData = item, SwipeOffSet = SwipeOffset });
            var template = right ? RightSwipeTemplate : LeftSwipeTemplate;
            if (template != null)
            {
                var view = Create(template, item);
                view.WidthRequest = SwipeOffset;
                row.ColumnDefinitions[1].Width = GridLength.Auto;
                row.Children.Add(view, 1, 0);
                swipedRow = row;
            }
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemIndex = index, ItemData = item, SwipeOffset = SwipeOffset });
            return true;
        }

        /// <summary>
        /// The animated argument is ignored and the swipe view is removed at once; Syncfusion's
        /// list can animate the reset.
        /// </summary>
        public void ResetSwipe(bool animated = true)
        {
            if (swipedRow != null)
            {
                while (swipedRow.Children.Count > 1)
                {
                    swipedRow.Children.RemoveAt(1);
                }
                swipedRow.ColumnDefinitions[1].Width = 0;
                swipedRow = null;
            }
        }

        /// <summary>
        /// The animated argument is ignored and the jump is immediate; Syncfusion's ScrollTo
        /// animates when it is true.
        /// </summary>
        public void ScrollTo(double offset, bool animated = false)
        {
            ScrollView.SetScrolledPosition(0, offset);
        }

        public void Dispose()
        {
            ItemTapped = null;
            DataSource.Dispose();
            rows.Children.Clear();
        }

        const string RowId = "SfListView.Row";

        /// <summary>
        /// Every call discards and rebuilds all rows, one per displayed item, so each source change
        /// or template change costs a full rebuild; Syncfusion's list reuses a window of rows
        /// instead.
        /// </summary>
        static void Render(SfListView list, object value)
        {
            list.swipedRow = null;
            list.rows.Children.Clear();
            if (list.HeaderTemplate != null)
            {
                list.rows.Children.Add(Create(list.HeaderTemplate, null));
            }
            foreach (var item in list.DataSource.DisplayItems)
            {
                if (item is GroupResult)
                {
                    if (list.GroupHeaderTemplate != null)
                    {
                        list.rows.Children.Add(Create(list.GroupHeaderTemplate, item));
                    }
                    continue;
                }

                var row = new Grid { StyleId = RowId, BindingContext = item, ColumnSpacing = 0, Padding = list.ItemSpacing, HeightRequest = list.ItemSize };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = 0 });
                if (list.ItemTemplate != null)
                {
                    row.Children.Add(Create(list.ItemTemplate, item), 0, 0);
                }
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => list.TapItem(item);
                row.GestureRecognizers.Add(tap);
                list.rows.Children.Add(row);
            }
            list.rows.Children.Add(list.loadMoreSlot);
            list.UpdateLoadMore();
        }

        static View Create(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, null);
            }
            var content = template.CreateContent();
            if (content is ViewCell cell)
            {
                if (item != null)
                {
                    cell.BindingContext = item;
                }
                content = cell.View;
            }
            var view = (View)content;
            if (item != null)
            {
                view.BindingContext = item;
            }
            return view;
        }

        void OnLoadMoreCommandChanged()
        {
            if (loadMoreCommand != null)
            {
                loadMoreCommand.CanExecuteChanged -= OnCanLoadMoreChanged;
            }
            loadMoreCommand = LoadMoreCommand;
            if (loadMoreCommand != null)
            {
                loadMoreCommand.CanExecuteChanged += OnCanLoadMoreChanged;
            }
            UpdateLoadMore();
        }

        void OnCanLoadMoreChanged(object sender, EventArgs e) => UpdateLoadMore();

        /// <summary>Footer row: a busy indicator while IsBusy, else a "Load more" button when LoadMoreOption is set and the command can run.</summary>
        void UpdateLoadMore()
        {
            if (IsBusy)
            {
                loadMoreSlot.Content = new LoadMoreIndicator { IsRunning = true };
            }
            else if (LoadMoreOption != LoadMoreOption.None && LoadMoreCommand != null && LoadMoreCommand.CanExecute(this))
            {
                // LoadMoreOption.Auto gets the same button as Manual here; Syncfusion's list runs
                // LoadMoreCommand by itself in Auto mode when the end of the list is reached.
                var button = new Button { Text = "Load more" };
                button.Clicked += (s, e) =>
                {
                    if (LoadMoreCommand?.CanExecute(this) == true)
                    {
                        LoadMoreCommand.Execute(this);
                    }
                };
                loadMoreSlot.Content = button;
            }
            else
            {
                loadMoreSlot.Content = null;
            }
        }

        static BindableProperty P<T>(string name, T value, Action<SfListView, object> changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(SfListView), value, propertyChanged: changed == null ? null : (BindableProperty.BindingPropertyChangedDelegate)((b, o, n) => changed((SfListView)b, n)));
    }
}

namespace Syncfusion.ListView.XForms.Control
{
    using Xamarin.Forms;

    /// <summary>The scroll view inside an SfListView (see SfListViewHelper.GetScrollView).</summary>
    public class ExtendedScrollView : ScrollView
    {
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    using Syncfusion.ListView.XForms.Control;

    public static class SfListViewHelper
    {
        public static ExtendedScrollView GetScrollView(this SfListView listView) => listView.ScrollView;
    }
}

namespace Syncfusion.SfListView.XForms
{
    /// <summary>Marker: the namespace is only imported by the app.</summary>
    public static class SfListViewNamespace
    {
    }
}

namespace Syncfusion.GridCommon.ScrollAxis
{
    /// <summary>Marker: the namespace is only imported by the app.</summary>
    public static class ScrollAxisNamespace
    {
    }
}
