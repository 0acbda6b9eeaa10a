// Stand-in for Syncfusion.SfCalendar.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// a month view of tappable day cells with event markers and an inline agenda for the selected day.
namespace Syncfusion.SfCalendar.XForms
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Xamarin.Forms;

    public enum ViewMode
    {
        MonthView,
        YearView
    }

    public enum NavigationDirection
    {
        Horizontal,
        Vertical
    }

    public enum InlineViewMode
    {
        Inline,
        Agenda
    }

    public enum SelectionMode
    {
        SingleSelection,
        MultiSelection,
        RangeSelection
    }

    public enum SelectionShape
    {
        Circle,
        Fill
    }

    public enum CellGridOptions
    {
        None,
        VerticalLines,
        HorizontalLines,
        Both,
        SingleDayCell
    }

    public class MonthChangedEventArgs : EventArgs
    {
        public List<DateTime> VisibleDates { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public List<DateTime> DateAdded { get; set; }
    }

    public class MonthCellLoadedEventArgs : EventArgs
    {
        public DateTime Date { get; set; }

        public Color BackgroundColor { get; set; }
    }

    public class InlineEventArgs : EventArgs
    {
        public CalendarEventCollection Appointments { get; set; }

        /// <summary>When set by a handler, shown instead of the agenda rows.</summary>
        public View View { get; set; }
    }

    public class InlineItemTappedEventArgs : EventArgs
    {
        public CalendarInlineEvent InlineEvent { get; set; }
    }

    public class MonthViewSettings : BindableObject
    {
        public static readonly BindableProperty PreviousMonthBackgroundColorProperty = C(nameof(PreviousMonthBackgroundColor));
        public static readonly BindableProperty CurrentMonthBackgroundColorProperty = C(nameof(CurrentMonthBackgroundColor));
        public static readonly BindableProperty CurrentMonthTextColorProperty = C(nameof(CurrentMonthTextColor));
        public static readonly BindableProperty SelectedDayTextColorProperty = C(nameof(SelectedDayTextColor));
        public static readonly BindableProperty DateSelectionColorProperty = C(nameof(DateSelectionColor));
        public static readonly BindableProperty DayHeaderBackgroundColorProperty = C(nameof(DayHeaderBackgroundColor));
        public static readonly BindableProperty DayHeaderTextColorProperty = C(nameof(DayHeaderTextColor));
        public static readonly BindableProperty TodayTextColorProperty = C(nameof(TodayTextColor));
        public static readonly BindableProperty TodaySelectionTextColorProperty = C(nameof(TodaySelectionTextColor));
        public static readonly BindableProperty TodaySelectionBackgroundColorProperty = C(nameof(TodaySelectionBackgroundColor));
        public static readonly BindableProperty AgendaSelectedDateColorProperty = C(nameof(AgendaSelectedDateColor));
        public static readonly BindableProperty InlineBackgroundColorProperty = C(nameof(InlineBackgroundColor));

        public Color PreviousMonthBackgroundColor { get => (Color)GetValue(PreviousMonthBackgroundColorProperty); set => SetValue(PreviousMonthBackgroundColorProperty, value); }

        public Color CurrentMonthBackgroundColor { get => (Color)GetValue(CurrentMonthBackgroundColorProperty); set => SetValue(CurrentMonthBackgroundColorProperty, value); }

        public Color CurrentMonthTextColor { get => (Color)GetValue(CurrentMonthTextColorProperty); set => SetValue(CurrentMonthTextColorProperty, value); }

        public Color SelectedDayTextColor { get => (Color)GetValue(SelectedDayTextColorProperty); set => SetValue(SelectedDayTextColorProperty, value); }

        public Color DateSelectionColor { get => (Color)GetValue(DateSelectionColorProperty); set => SetValue(DateSelectionColorProperty, value); }

        public Color DayHeaderBackgroundColor { get => (Color)GetValue(DayHeaderBackgroundColorProperty); set => SetValue(DayHeaderBackgroundColorProperty, value); }

        public Color DayHeaderTextColor { get => (Color)GetValue(DayHeaderTextColorProperty); set => SetValue(DayHeaderTextColorProperty, value); }

        public Color TodayTextColor { get => (Color)GetValue(TodayTextColorProperty); set => SetValue(TodayTextColorProperty, value); }

        public Color TodaySelectionTextColor { get => (Color)GetValue(TodaySelectionTextColorProperty); set => SetValue(TodaySelectionTextColorProperty, value); }

        public Color TodaySelectionBackgroundColor { get => (Color)GetValue(TodaySelectionBackgroundColorProperty); set => SetValue(TodaySelectionBackgroundColorProperty, value); }

        public Color AgendaSelectedDateColor { get => (Color)GetValue(AgendaSelectedDateColorProperty); set => SetValue(AgendaSelectedDateColorProperty, value); }

        public Color InlineBackgroundColor { get => (Color)GetValue(InlineBackgroundColorProperty); set => SetValue(InlineBackgroundColorProperty, value); }

        /// <summary>
        /// BorderColor, TodayBorderColor, CellGridOptions, SelectionShape, DayFontSize,
        /// DayHeaderFontSize and DayHeaderFormat are kept but never read by Draw in this stub, nor
        /// are the TodaySelection colours or AgendaSelectedDateColor, whereas the real settings
        /// style the grid lines, selection shape, fonts and day-name format with them.
        /// </summary>
        public Color BorderColor { get; set; }

        public Color TodayBorderColor { get; set; }

        public CellGridOptions CellGridOptions { get; set; }

        public SelectionShape SelectionShape { get; set; }

        public double DayFontSize { get; set; }

        public double DayHeaderFontSize { get; set; }

        public string DayHeaderFormat { get; set; }

        public double DayHeight { get; set; } = -1;

        public DataTemplate InlineItemTemplate { get; set; }

        static BindableProperty C(string name) => BindableProperty.Create(name, typeof(Color), typeof(MonthViewSettings), Color.Default);
    }

    public class SfCalendar : ContentView, IDisposable
    {
        public static readonly BindableProperty DataSourceProperty = P<CalendarEventCollection>(nameof(DataSource), null, false);
        /// <summary>
        /// Setting SelectedDate or DataSource directly does not redraw in this stub, so the
        /// highlight and markers change only after SelectDate, Refresh, a month move or a change to
        /// a redrawing property, whereas the real SfCalendar updates its view when these are set.
        /// </summary>
        public static readonly BindableProperty SelectedDateProperty = P<DateTime?>(nameof(SelectedDate), null, false);
        public static readonly BindableProperty MonthViewSettingsProperty = P<MonthViewSettings>(nameof(MonthViewSettings), null, true);
        public static readonly BindableProperty HeaderViewProperty = P<View>(nameof(HeaderView), null, true);
        public static readonly BindableProperty HeaderHeightProperty = P(nameof(HeaderHeight), -1d, true);
        public static readonly BindableProperty AgendaViewHeightProperty = P(nameof(AgendaViewHeight), -1d, true);
        public static readonly BindableProperty FirstDayofWeekProperty = P(nameof(FirstDayofWeek), 0, true);
        public static readonly BindableProperty ShowLeadingAndTrailingDaysProperty = P(nameof(ShowLeadingAndTrailingDays), true, true);
        public static readonly BindableProperty ShowInlineEventsProperty = P(nameof(ShowInlineEvents), false, true);
        public static readonly BindableProperty MaximumEventIndicatorCountProperty = P(nameof(MaximumEventIndicatorCount), 5, true);
        public static readonly BindableProperty LocaleProperty = P<CultureInfo>(nameof(Locale), null, true);
        /// <summary>
        /// ViewMode, InlineViewMode, NavigationDirection and SelectionMode are stored but never
        /// read by Draw here, so this stub always shows one month grid with single-date selection,
        /// unlike the real SfCalendar, which also offers a year view and multiple or range
        /// selection.
        /// </summary>
        public static readonly BindableProperty ViewModeProperty = P(nameof(ViewMode), ViewMode.MonthView, false);
        public static readonly BindableProperty InlineViewModeProperty = P(nameof(InlineViewMode), InlineViewMode.Inline, false);
        public static readonly BindableProperty NavigationDirectionProperty = P(nameof(NavigationDirection), NavigationDirection.Horizontal, false);
        public static readonly BindableProperty SelectionModeProperty = P(nameof(SelectionMode), SelectionMode.SingleSelection, false);

        readonly StackLayout root = new StackLayout { Spacing = 0 };
        EventHandler<MonthChangedEventArgs> monthChanged;
        DateTime month = DateTime.Today.AddDays(1 - DateTime.Today.Day);
        DateTime? agendaDate;
        bool drawn;
        bool monthShown;

        public SfCalendar()
        {
            Content = root;
        }

        /// <summary>Raised for the first month once shown (posted when the first handler is attached) and after Forward/Backward.</summary>
        public event EventHandler<MonthChangedEventArgs> MonthChanged
        {
            add
            {
                monthChanged += value;
                if (!monthShown)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!monthShown && monthChanged != null)
                        {
                            monthShown = true;
                            month = MonthOf(SelectedDate ?? DateTime.Today);
                            Draw();
                            RaiseMonthChanged();
                        }
                    });
                }
            }
            remove => monthChanged -= value;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<InlineItemTappedEventArgs> InlineItemTapped;

        public event EventHandler<MonthCellLoadedEventArgs> OnMonthCellLoaded;

        public event EventHandler<InlineEventArgs> OnInlineLoaded;

        public CalendarEventCollection DataSource { get => (CalendarEventCollection)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }

        public MonthViewSettings MonthViewSettings { get => (MonthViewSettings)GetValue(MonthViewSettingsProperty); set => SetValue(MonthViewSettingsProperty, value); }

        public View HeaderView { get => (View)GetValue(HeaderViewProperty); set => SetValue(HeaderViewProperty, value); }

        public double HeaderHeight { get => (double)GetValue(HeaderHeightProperty); set => SetValue(HeaderHeightProperty, value); }

        public double AgendaViewHeight { get => (double)GetValue(AgendaViewHeightProperty); set => SetValue(AgendaViewHeightProperty, value); }

        /// <summary>First column of a week as DayOfWeek number (0 Sunday, 1 Monday).</summary>
        public int FirstDayofWeek { get => (int)GetValue(FirstDayofWeekProperty); set => SetValue(FirstDayofWeekProperty, value); }

        public bool ShowLeadingAndTrailingDays { get => (bool)GetValue(ShowLeadingAndTrailingDaysProperty); set => SetValue(ShowLeadingAndTrailingDaysProperty, value); }

        public bool ShowInlineEvents { get => (bool)GetValue(ShowInlineEventsProperty); set => SetValue(ShowInlineEventsProperty, value); }

        public int MaximumEventIndicatorCount { get => (int)GetValue(MaximumEventIndicatorCountProperty); set => SetValue(MaximumEventIndicatorCountProperty, value); }

        public CultureInfo Locale { get => (CultureInfo)GetValue(LocaleProperty); set => SetValue(LocaleProperty, value); }

        public ViewMode ViewMode { get => (ViewMode)GetValue(ViewModeProperty); set => SetValue(ViewModeProperty, value); }

        public InlineViewMode InlineViewMode { get => (InlineViewMode)GetValue(InlineViewModeProperty); set => SetValue(InlineViewModeProperty, value); }

        public NavigationDirection NavigationDirection { get => (NavigationDirection)GetValue(NavigationDirectionProperty); set => SetValue(NavigationDirectionProperty, value); }

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        /// <summary>The dates shown for the current month (the whole 6-week grid when leading/trailing days are shown).</summary>
        public List<DateTime> VisibleDates
        {
            get
            {
                if (!ShowLeadingAndTrailingDays)
                {
                    return Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(i => month.AddDays(i)).ToList();
                }
                return Enumerable.Range(0, 42).Select(i => GridStart.AddDays(i)).ToList();
            }
        }

        DateTime GridStart => month.AddDays(-(((int)month.DayOfWeek - FirstDayofWeek + 7) % 7));

        public void Forward() => Move(1);

        public void Backward() => Move(-1);

        /// <summary>Redraws the cells and the open agenda from DataSource.</summary>
        public void Refresh() => Draw();

        /// <summary>Tap on a day cell (host hook): selects it, raises SelectionChanged and shows that day's inline agenda.</summary>
        public void SelectDate(DateTime date)
        {
            SelectedDate = date.Date;
            agendaDate = ShowInlineEvents ? date.Date : (DateTime?)null;
            Draw();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { DateAdded = new List<DateTime> { date.Date } });
        }

        /// <summary>Tap on an agenda row (host hook; rows also have a TapGestureRecognizer).</summary>
        public void TapInlineItem(CalendarInlineEvent inlineEvent)
        {
            InlineItemTapped?.Invoke(this, new InlineItemTappedEventArgs { InlineEvent = inlineEvent });
        }

        public void Dispose()
        {
            monthChanged = null;
            SelectionChanged = null;
            InlineItemTapped = null;
            OnMonthCellLoaded = null;
            OnInlineLoaded = null;
            root.Children.Clear();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (!drawn && Parent != null)
            {
                month = monthShown ? month : MonthOf(SelectedDate ?? DateTime.Today);
                Draw();
            }
        }

        void Move(int months)
        {
            month = month.AddMonths(months);
            agendaDate = null;
            monthShown = true;
            Draw();
            RaiseMonthChanged();
        }

        void RaiseMonthChanged() => monthChanged?.Invoke(this, new MonthChangedEventArgs { VisibleDates = VisibleDates });

        static DateTime MonthOf(DateTime date) => date.Date.AddDays(1 - date.Day);

        CalendarEventCollection EventsOn(DateTime day)
        {
            var events = new CalendarEventCollection();
            foreach (var e in DataSource ?? Enumerable.Empty<CalendarInlineEvent>())
            {
                // Every day from the start date to the end date.
                if (e.StartTime.Date <= day && day <= (e.EndTime > e.StartTime ? e.EndTime : e.StartTime).Date)
                {
                    events.Add(e);
                }
            }
            return events;
        }

        void Draw()
        {
            drawn = true;
            var settings = MonthViewSettings ?? new MonthViewSettings();
            var culture = Locale ?? CultureInfo.CurrentCulture;
            root.Children.Clear();
            root.Children.Add(HeaderView ?? DefaultHeader(culture));
            (HeaderView ?? root.Children[0]).HeightRequest = HeaderHeight;

            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            for (int column = 0; column < 7; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(new Label
                {
                    Text = culture.DateTimeFormat.ShortestDayNames[(FirstDayofWeek + column) % 7],
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = settings.DayHeaderTextColor,
                    BackgroundColor = settings.DayHeaderBackgroundColor
                }, column, 0);
            }

            var start = GridStart;
            for (int i = 0; i < 42; i++)
            {
                var date = start.AddDays(i);
                var inMonth = date.Month == month.Month;
                if (!inMonth && !ShowLeadingAndTrailingDays)
                {
                    continue;
                }

                var selected = SelectedDate?.Date == date;
                var dayLabel = new Label
                {
                    Text = date.Day.ToString(culture),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None,
                    TextColor = date == DateTime.Today ? settings.TodayTextColor : selected ? settings.SelectedDayTextColor : settings.CurrentMonthTextColor,
                    BackgroundColor = selected ? settings.DateSelectionColor : Color.Default
                };
                var markers = new FormattedString();
                foreach (var e in EventsOn(date).Take(MaximumEventIndicatorCount))
                {
                    markers.Spans.Add(new Span { Text = "•", TextColor = e.Color });
                }
                var cell = new StackLayout { Spacing = 0, HeightRequest = settings.DayHeight, StyleId = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
                cell.Children.Add(dayLabel);
                cell.Children.Add(new Label { FormattedText = markers, HorizontalTextAlignment = TextAlignment.Center });
                var args = new MonthCellLoadedEventArgs { Date = date, BackgroundColor = inMonth ? settings.CurrentMonthBackgroundColor : settings.PreviousMonthBackgroundColor };
                OnMonthCellLoaded?.Invoke(this, args);
                cell.BackgroundColor = args.BackgroundColor;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => SelectDate(date);
                cell.GestureRecognizers.Add(tap);
                grid.Children.Add(cell, i % 7, i / 7 + 1);
            }
            root.Children.Add(grid);

            if (agendaDate.HasValue)
            {
                root.Children.Add(Agenda(agendaDate.Value, settings));
            }
        }

        View Agenda(DateTime date, MonthViewSettings settings)
        {
            var events = EventsOn(date);
            var args = new InlineEventArgs { Appointments = events };
            OnInlineLoaded?.Invoke(this, args);
            if (args.View != null)
            {
                return args.View;
            }

            var agenda = new StackLayout { BackgroundColor = settings.InlineBackgroundColor, HeightRequest = AgendaViewHeight };
            foreach (var e in events)
            {
                var row = settings.InlineItemTemplate?.CreateContent() is object content
                    ? (content is ViewCell cell ? cell.View : (View)content)
                    : new Label { Text = e.Subject };
                row.BindingContext = e;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, a) => TapInlineItem(e);
                row.GestureRecognizers.Add(tap);
                agenda.Children.Add(row);
            }
            return agenda;
        }

        View DefaultHeader(CultureInfo culture)
        {
            var back = new Label { Text = "<" };
            var forward = new Label { Text = ">", HorizontalOptions = LayoutOptions.End };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) => Backward();
            back.GestureRecognizers.Add(backTap);
            var forwardTap = new TapGestureRecognizer();
            forwardTap.Tapped += (s, e) => Forward();
            forward.GestureRecognizers.Add(forwardTap);
            var header = new Grid();
            header.Children.Add(back);
            header.Children.Add(new Label { Text = month.ToString("MMMM yyyy", culture), HorizontalTextAlignment = TextAlignment.Center });
            header.Children.Add(forward);
            return header;
        }

        static BindableProperty P<T>(string name, T value, bool redraw) =>
            BindableProperty.Create(name, typeof(T), typeof(SfCalendar), value,
                propertyChanged: redraw ? (b, o, n) =>
                {
                    if (((SfCalendar)b).drawn)
                    {
                        ((SfCalendar)b).Draw();
                    }
                } : (BindableProperty.BindingPropertyChangedDelegate)null);
    }
}
