// Stand-in for Syncfusion.XForms.Accordion (Syncfusion Essential Studio for Xamarin, not served here):
// SfAccordion hosts every item's Header and Content as its own direct children (a header's Parent is the
// accordion); tapping a header expands/collapses the item; SingleOrNone keeps at most one item open.
namespace Syncfusion.XForms.Accordion
{
    using System;
    using System.Collections.ObjectModel;
    using Xamarin.Forms;

    public enum ExpandMode
    {
        Single,
        SingleOrNone,
        Multiple,
        MultipleOrNone
    }

    public class ExpandingAndCollapsingEventArgs : EventArgs
    {
        public int Index { get; internal set; }

        public bool Cancel { get; set; }
    }

    /// <summary>Holds its Header and Content; the accordion shows them. Its BindingContext is passed to both.</summary>
    public class AccordionItem : View
    {
        /// <summary>
        /// In this stub, tapping a header toggles the item and raises Expanding or Collapsing, and
        /// only the SingleOrNone mode limits how many items are open.
        /// </summary>
        public static readonly BindableProperty HeaderProperty = Bp.Create<AccordionItem, View>(nameof(Header), null, i => i.OnViewsChanged());
        public static readonly BindableProperty ContentProperty = Bp.Create<AccordionItem, View>(nameof(Content), null, i => i.OnViewsChanged());
        public static readonly BindableProperty IsExpandedProperty = Bp.Create<AccordionItem, bool>(nameof(IsExpanded), false, i => i.OnExpandedChanged(), BindingMode.TwoWay);
        public static readonly BindableProperty HeaderBackgroundColorProperty = Bp.Create<AccordionItem, Color>(nameof(HeaderBackgroundColor));
        public static readonly BindableProperty IconColorProperty = Bp.Create<AccordionItem, Color>(nameof(IconColor));

        private readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public AccordionItem()
        {
            headerTap.Tapped += (s, e) => Owner?.Toggle(this);
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }

        public Color IconColor { get => (Color)GetValue(IconColorProperty); set => SetValue(IconColorProperty, value); }

        internal SfAccordion Owner { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnViewsChanged();
        }

        private void OnViewsChanged()
        {
            if (Header != null && !Header.GestureRecognizers.Contains(headerTap))
            {
                Header.GestureRecognizers.Add(headerTap);
            }

            foreach (var view in new[] { Header, Content })
            {
                if (view != null && BindingContext != null)
                {
                    view.BindingContext = BindingContext;
                }
            }

            OnExpandedChanged();
            Owner?.Rebuild();
        }

        private void OnExpandedChanged()
        {
            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
            }

            // Only SingleOrNone collapses the other items here. Single, Multiple and
            // MultipleOrNone set no limit, so Single lets several items stay open and every mode
            // lets the last one close, unlike Syncfusion's accordion, where Single keeps exactly
            // one item open and Multiple keeps at least one open.
            if (IsExpanded && Owner?.ExpandMode == ExpandMode.SingleOrNone)
            {
                foreach (var other in Owner.Items)
                {
                    if (other != this)
                    {
                        other.IsExpanded = false;
                    }
                }
            }
        }
    }

    public class SfAccordion : StackLayout
    {
        public static readonly BindableProperty ExpandModeProperty = Bp.Create<SfAccordion, ExpandMode>(nameof(ExpandMode), ExpandMode.Single);
        public static readonly BindableProperty ItemSpacingProperty = Bp.Create<SfAccordion, double>(nameof(ItemSpacing), 0d, a => a.Spacing = a.ItemSpacing);

        public SfAccordion()
        {
            Spacing = 0;
            Items.CollectionChanged += (s, e) => Rebuild();
        }

        public event EventHandler<ExpandingAndCollapsingEventArgs> Expanding;

        public event EventHandler<ExpandingAndCollapsingEventArgs> Collapsing;

        public ObservableCollection<AccordionItem> Items { get; } = new ObservableCollection<AccordionItem>();

        public ExpandMode ExpandMode { get => (ExpandMode)GetValue(ExpandModeProperty); set => SetValue(ExpandModeProperty, value); }

        public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }

        /// <summary>What a tap on an item's header does.</summary>
        public void Toggle(AccordionItem item)
        {
            var args = new ExpandingAndCollapsingEventArgs { Index = Items.IndexOf(item) };
            (item.IsExpanded ? Collapsing : Expanding)?.Invoke(this, args);
            if (!args.Cancel)
            {
                item.IsExpanded = !item.IsExpanded;
            }
        }

        internal void Rebuild()
        {
            Children.Clear();
            foreach (var item in Items)
            {
                item.Owner = this;
                foreach (var view in new[] { item.Header, item.Content })
                {
                    if (view != null)
                    {
                        Children.Add(view);
                    }
                }
            }
        }
    }
}
