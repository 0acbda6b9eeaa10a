// Phone stand-in: the screen model. Lists what is visible on the top page as numbered items and does what a finger
// would (tap, type, back, answer an alert). Used by the console loop (Program) and by the tests alike.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using CarouselView.FormsPlugin.Abstractions;

using SkiaSharp;

using Syncfusion.ListView.XForms;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace AppTrainer.Host
{
    /// <summary>One numbered line of the screen: Kind is title, toolbar, label, web, image, map, entry, editor, button,
    /// tap, switch, check, picker, date, time, row, alert, sheet, answer or overlay; Element is the Xamarin.Forms object behind it.</summary>
    public sealed class ScreenItem
    {
        public int Number { get; internal set; }
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public object Element { get; internal set; }
        internal Action OnTap;

        /// <summary>The images inside a tappable view or a list row, apart from its text.</summary>
        public List<string> Images { get; } = new List<string>();

        public bool Tappable => OnTap != null;

        /// <summary>"kind: text [images]", the line without its number.</summary>
        public string Line => $"{Kind}: {Text}" + (Images.Count == 0 ? "" : (Text.Length == 0 ? "[" : " [") + string.Join(", ", Images) + "]");

        public override string ToString() => $"{Number,3} {Line}";
    }

    public sealed class Screen
    {
        static readonly FieldInfo IsFocusedKey = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>Extra lines drawn above the app (e.g. open progress dialogs); set by whoever owns them.</summary>
        public static Func<IEnumerable<string>> Overlays;

        readonly List<object> _dialogs = new List<object>();
        readonly HashSet<Page> _shown = new HashSet<Page>();
        List<ScreenItem> _items = new List<ScreenItem>();

        public Screen(Platform platform)
        {
            Platform = platform;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => _dialogs.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => _dialogs.Add(a));
        }

        public Platform Platform { get; }

        public IReadOnlyList<ScreenItem> Items => _items;

        /// <summary>The page on top: the current page inside the top modal page, else inside MainPage.</summary>
        public Page Page => VisiblePages().LastOrDefault();

        /// <summary>The open alert (AlertArguments) or action sheet (ActionSheetArguments), or null.</summary>
        public object Dialog => _dialogs.FirstOrDefault();

        public ScreenItem this[int number] => _items.FirstOrDefault(i => i.Number == number) ?? throw new ArgumentException($"no item {number} on the screen:\n{this}");

        public override string ToString() => string.Join("\n", _items);

        /// <summary>The first item whose "kind: text [images]" contains text (case-insensitive), preferring exact text matches, then tappable items.</summary>
        public ScreenItem Find(string text)
        {
            return _items.Where(i => i.Line.Contains(text, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(i => string.Equals(i.Text, text, StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(i => i.Tappable)
                .FirstOrDefault();
        }

        public bool Shows(string text) => Find(text) != null;

        ScreenItem Get(string text) => Find(text) ?? throw new ArgumentException($"'{text}' is not on the screen:\n{this}");

        public void Tap(int number) => Tap(this[number]);

        public void Tap(string text) => Tap(Get(text));

        public void Type(int number, string text) => Type(this[number], text);

        public void Type(string find, string text) => Type(Get(find), text);

        /// <summary>A finger swipes the item to the left or right: turns the carousel it is on (left: the next page) or
        /// swipes its list row (left shows the row's right swipe template, right its left one).</summary>
        public void Swipe(int number, bool left)
        {
            var item = this[number];
            var on = item.Element as Element;
            while (on != null && !(on is CarouselViewControl) && !(on is SfListView))
                on = on.Parent;
            if (on is CarouselViewControl carousel)
            {
                int last = (carousel.ItemsSource?.Cast<object>().Count() ?? 0) - 1;
                carousel.Position = Math.Max(0, Math.Min(last, carousel.Position + (left ? 1 : -1)));
            }
            else if (!(on is SfListView list && list.Swipe(((BindableObject)item.Element).BindingContext, left)))
            {
                throw new InvalidOperationException($"item {item} cannot be swiped");
            }
            WaitIdle();
        }

        void Tap(ScreenItem item)
        {
            if (item.OnTap == null)
                throw new InvalidOperationException($"item {item} cannot be tapped");
            item.OnTap();
            WaitIdle();
        }

        /// <summary>Types into an entry/editor (focus, text, Completed, unfocus) or picks a picker item / date / time.</summary>
        void Type(ScreenItem item, string text)
        {
            switch (item.Element)
            {
                case InputView input:
                    Focus(input, true);
                    input.Text = text;
                    (input as Entry)?.SendCompleted();
                    (input as Editor)?.SendCompleted();
                    Focus(input, false);
                    break;
                case Picker picker:
                    var names = PickerNames(picker);
                    int index = names.FindIndex(n => string.Equals(n, text, StringComparison.OrdinalIgnoreCase));
                    picker.SelectedIndex = index >= 0 ? index : throw new ArgumentException($"'{text}' is not one of: {string.Join(", ", names)}");
                    break;
                case DatePicker datePicker:
                    // As the picker shows it (its Format's order of day, month and year), or ISO; ISO only while it
                    // shows no date.
                    var culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                    if (datePicker.Format?.Trim().Length > 1)
                        culture.DateTimeFormat.ShortDatePattern = datePicker.Format;
                    bool empty = datePicker.Format == " ";
                    if (empty ? !DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                        : !DateTime.TryParse(text, culture, DateTimeStyles.None, out date))
                        throw new FormatException(empty ? "the picker shows no date yet: type it as yyyy-MM-dd"
                            : $"'{text}' is no date as the picker shows it ({culture.DateTimeFormat.ShortDatePattern}) or as yyyy-MM-dd");
                    datePicker.Date = date.Date;
                    break;
                case TimePicker timePicker:
                    timePicker.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new InvalidOperationException($"item {item} does not take text");
            }
            WaitIdle();
        }

        static void Focus(VisualElement element, bool focused)
        {
            if (IsFocusedKey?.GetValue(null) is BindablePropertyKey key)
                element.SetValueFromRenderer(key, focused);
        }

        /// <summary>The hardware back button: closes an open dialog, else asks the top page, else pops the modal page.</summary>
        public void Back()
        {
            if (Dialog != null)
            {
                Close(null);
            }
            else
            {
                var app = Application.Current;
                var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
                if (!(modal ?? app.MainPage).SendBackButtonPressed())
                {
                    if (modal != null)
                        app.MainPage.Navigation.PopModalAsync();
                    else
                        Services.Record("back on the first page: the app would go to the background");
                }
            }
            WaitIdle();
        }

        /// <summary>Answers the open alert (by its accept or cancel text) or action sheet (by one of its buttons).</summary>
        public void Answer(string text)
        {
            object dialog = Dialog ?? throw new InvalidOperationException("no alert is open");
            var choices = DialogButtons(dialog).ToList();
            string choice = choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"'{text}' is not one of: {string.Join(", ", choices)}");
            Close(choice);
            WaitIdle();
        }

        void Close(string choice)
        {
            object dialog = _dialogs[0];
            _dialogs.RemoveAt(0);
            if (dialog is AlertArguments alert)
                alert.SetResult(choice != null && choice == alert.Accept);
            else
                ((ActionSheetArguments)dialog).SetResult(choice ?? ((ActionSheetArguments)dialog).Cancel);
        }

        static IEnumerable<string> DialogButtons(object dialog)
        {
            if (dialog is AlertArguments alert)
                return new[] { alert.Accept, alert.Cancel }.Where(b => b != null);
            var sheet = (ActionSheetArguments)dialog;
            return new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Cancel).Where(b => b != null);
        }

        /// <summary>Runs the UI queue until it is idle: nothing queued, for ~200 ms since the call nothing posted, no web
        /// request in flight and no background work run, and no async handler still running (unless an alert waits for
        /// an answer or nothing happened for a second); at most maxMilliseconds.</summary>
        public void WaitIdle(int maxMilliseconds = 15000)
        {
            var dispatcher = Platform.Dispatcher;
            long start = Environment.TickCount64, end = start + maxMilliseconds;
            while (true)
            {
                Platform.RunUntilIdle();
                ShowPages();
                Platform.Background.Poll();
                long quiet = Environment.TickCount64 - Math.Max(start, Math.Max(dispatcher.LastPostTicks, Platform.Background.LastActivityTicks));
                bool settled = dispatcher.PendingOperations <= 0 || Dialog != null || quiet >= 1000;
                if (!dispatcher.HasPending && quiet >= 200 && settled || Environment.TickCount64 > end)
                    break;
                Thread.Sleep(10);
            }
            Refresh();
        }

        /// <summary>What a platform does for the pages it shows: enables them (so pending alerts are sent), lays the
        /// root out at phone size, and sends Appearing / Disappearing as pages come and go.</summary>
        void ShowPages()
        {
            for (int round = 0; round < 10; round++)
            {
                var visible = VisiblePages().ToList();
                var app = Application.Current;
                if (app?.MainPage != null)
                    app.MainPage.IsPlatformEnabled = true;
                var gone = _shown.Where(p => !visible.Contains(p)).ToList();
                var added = visible.Where(p => !_shown.Contains(p)).ToList();
                if (gone.Count == 0 && added.Count == 0)
                    return;
                foreach (var page in gone)
                {
                    _shown.Remove(page);
                    page.SendDisappearing();
                }
                foreach (var page in added)
                {
                    _shown.Add(page);
                    page.IsPlatformEnabled = true;
                    if (page is NavigationPage navigation)
                    {
                        navigation.PopRequested -= OnPopRequested;
                        navigation.PopRequested += OnPopRequested;
                    }
                }
                var root = visible.FirstOrDefault();
                if (root != null && (root.Width != Platform.ScreenWidth || root.Height != Platform.ScreenHeight))
                    root.Layout(new Rectangle(0, 0, Platform.ScreenWidth, Platform.ScreenHeight));
                foreach (var page in added)
                    page.SendAppearing();
                Platform.RunUntilIdle();
            }
        }

        /// <summary>As the phone does on a pop: the popped page disappears and the page beneath appears while the popped
        /// page is still on the navigation stack.</summary>
        void OnPopRequested(object sender, NavigationRequestedEventArgs args)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            if (_shown.Remove(args.Page))
                args.Page.SendDisappearing();
            var beneath = stack.Count > 1 ? stack[stack.Count - 2] : null;
            if (beneath != null && _shown.Add(beneath))
            {
                beneath.IsPlatformEnabled = true;
                beneath.SendAppearing();
            }
        }

        static IEnumerable<Page> VisiblePages()
        {
            var app = Application.Current;
            if (app?.MainPage == null)
                return Enumerable.Empty<Page>();
            return PageChain(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage);
        }

        static IEnumerable<Page> PageChain(Page page)
        {
            while (page != null)
            {
                yield return page;
                if (page is FlyoutPage flyout)
                {
                    if (flyout.IsPresented)
                        yield return flyout.Flyout;
                    page = flyout.Detail;
                }
                else
                {
                    page = (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
        }

        /// <summary>Reads the screen again (WaitIdle does this).</summary>
        public void Refresh()
        {
            var items = new List<ScreenItem>();
            foreach (string line in Overlays?.Invoke() ?? Enumerable.Empty<string>())
                items.Add(new ScreenItem { Kind = "overlay", Text = line });
            if (Dialog != null)
            {
                object dialog = Dialog;
                items.Add(dialog is AlertArguments a
                    ? new ScreenItem { Kind = "alert", Text = a.Title + (string.IsNullOrEmpty(a.Message) ? "" : " - " + a.Message), Element = a }
                    : new ScreenItem { Kind = "sheet", Text = ((ActionSheetArguments)dialog).Title, Element = dialog });
                foreach (string button in DialogButtons(dialog))
                    items.Add(new ScreenItem { Kind = "answer", Text = button, Element = dialog, OnTap = () => Answer(button) });
            }
            var pages = VisiblePages().ToList();
            var top = pages.LastOrDefault();
            if (top != null)
            {
                string title = pages.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
                items.Add(new ScreenItem { Kind = "title", Text = title ?? "", Element = top });
                foreach (var tool in pages.SelectMany(p => p.ToolbarItems).Distinct())
                    items.Add(new ScreenItem { Kind = "toolbar", Text = string.IsNullOrEmpty(tool.Text) ? tool.IconImageSource?.ToString() : tool.Text, Element = tool, OnTap = () => ((IMenuItemController)tool).Activate() });
                foreach (var page in pages.Where(p => !(p is IPageContainer<Page>) && !(p is FlyoutPage)))
                    Walk(page, items, null);
            }
            for (int i = 0; i < items.Count; i++)
                items[i].Number = i + 1;
            _items = items;
        }

        /// <summary>Lists e and what is inside it. Labels inside a tappable view or a list row become part of its text.</summary>
        static void Walk(Element e, List<ScreenItem> items, ScreenItem owner)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            if (e is WebView web)
            {
                items.AddRange(WebLines(web).Select(line => new ScreenItem { Kind = "web", Text = line, Element = e }));
                return;
            }
            ScreenItem item = Describe(e);
            Action tap = e is View view ? Tapper(view) : null;
            if (tap != null && (item == null || item.Kind == "label" || item.Kind == "image"))
            {
                item = new ScreenItem { Kind = "tap", Text = item?.Text ?? "", Element = e, OnTap = tap };
            }
            else if (tap != null && item.OnTap == null)
            {
                item.OnTap = tap;
            }
            else if (item?.Kind == "label" && owner != null)
            {
                owner.Text = string.IsNullOrEmpty(owner.Text) ? item.Text : owner.Text + " | " + item.Text;
                return;
            }
            else if (item?.Kind == "image" && owner != null)
            {
                owner.Images.Add(item.Text);
                return;
            }
            if (item != null)
                items.Add(item);
            if (e is ListView list)
            {
                WalkRows(list, items);
                return;
            }
            if (item?.Kind == "switch" || item?.Kind == "check" || e is InputView || e is Picker)
                return;
            var inner = item?.Kind == "tap" || item?.Kind == "button" ? item : owner;
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Walk(child, items, inner);
        }

        static ScreenItem Describe(Element e)
        {
            switch (e)
            {
                case Label label:
                    string text = label.Text ?? (label.FormattedText == null ? null : string.Concat(label.FormattedText.Spans.Select(s => s.Text)));
                    return string.IsNullOrWhiteSpace(text) ? null : new ScreenItem { Kind = "label", Text = text, Element = e };
                case Entry entry:
                    return new ScreenItem { Kind = "entry", Text = Shown(entry.Text, entry.Placeholder, entry.IsPassword), Element = e };
                case Editor editor:
                    return new ScreenItem { Kind = "editor", Text = Shown(editor.Text, editor.Placeholder, false), Element = e };
                case Button button:
                    return new ScreenItem { Kind = "button", Text = button.Text ?? button.ImageSource?.ToString() ?? "", Element = e, OnTap = button.SendClicked };
                case ImageButton imageButton:
                    return new ScreenItem { Kind = "button", Text = imageButton.Source?.ToString() ?? "", Element = e, OnTap = imageButton.SendClicked };
                case Switch sw:
                    return new ScreenItem { Kind = "switch", Text = sw.IsToggled ? "on" : "off", Element = e, OnTap = () => sw.IsToggled = !sw.IsToggled };
                case CheckBox check:
                    return new ScreenItem { Kind = "check", Text = check.IsChecked ? "[x]" : "[ ]", Element = e, OnTap = () => check.IsChecked = !check.IsChecked };
                case Picker picker:
                    return new ScreenItem { Kind = "picker", Text = $"{(picker.SelectedIndex >= 0 ? PickerNames(picker)[picker.SelectedIndex] : "(" + picker.Title + ")")} of {string.Join(", ", PickerNames(picker))}", Element = e };
                case DatePicker date:
                    return new ScreenItem { Kind = "date", Text = date.Format == " " ? "" : date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format, CultureInfo.CurrentCulture), Element = e };
                case TimePicker time:
                    return new ScreenItem { Kind = "time", Text = time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture), Element = e };
                case Image image:
                    return image.Source == null ? null : new ScreenItem { Kind = "image", Text = Shown(image.Source), Element = e };
                case Map map:
                    string pins = string.Join("; ", map.Pins.Select(p => string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.0000}, {2:0.0000})", p.Label, p.Position.Latitude, p.Position.Longitude)));
                    return new ScreenItem { Kind = "map", Text = pins.Length == 0 ? "(no pins)" : pins, Element = e };
            }
            return DescribeStandIn(e);
        }

        /// <summary>Third-party stand-ins that are not built from Xamarin.Forms buttons or switches: a public
        /// SendClicked() makes a button, a bool IsOn / IsChecked property a switch / check box.</summary>
        static ScreenItem DescribeStandIn(Element e)
        {
            System.Type type = e.GetType();
            if (type.Namespace?.StartsWith("Xamarin.Forms", StringComparison.Ordinal) == true)
                return null;
            PropertyInfo textProperty = type.GetProperties().FirstOrDefault(p => p.Name == "Text" && p.CanRead && p.GetIndexParameters().Length == 0);
            string text = textProperty?.GetValue(e) as string;
            MethodInfo send = type.GetMethod("SendClicked", System.Type.EmptyTypes);
            if (send != null)
                return new ScreenItem { Kind = "button", Text = text ?? "", Element = e, OnTap = () => send.Invoke(e, null) };
            foreach (string name in new[] { "IsOn", "IsChecked" })
            {
                PropertyInfo property = type.GetProperties().FirstOrDefault(p => p.Name == name && p.CanRead && p.CanWrite);
                if (property?.PropertyType == typeof(bool?) || property?.PropertyType == typeof(bool))
                {
                    bool on = property.GetValue(e) as bool? == true;
                    string state = name == "IsOn" ? (on ? "on" : "off") : (on ? "[x]" : "[ ]");
                    return new ScreenItem { Kind = name == "IsOn" ? "switch" : "check", Text = text == null ? state : state + " " + text, Element = e, OnTap = () => property.SetValue(e, !on) };
                }
            }
            return null;
        }

        /// <summary>An image by its file name, or as a picture of its pixel size when it comes from bytes. The app's
        /// stream is left as it was: some sources hand out the same stream every time.</summary>
        static string Shown(ImageSource source)
        {
            if (!(source is StreamImageSource stream))
                return source.ToString();
            var bytes = stream.Stream(CancellationToken.None).GetAwaiter().GetResult();
            if (bytes == null || !bytes.CanRead || !bytes.CanSeek)
                return "picture";
            long position = bytes.Position;
            var copy = new MemoryStream();
            bytes.Position = 0;
            bytes.CopyTo(copy);
            bytes.Position = position;
            var info = SKBitmap.DecodeBounds(copy.ToArray());
            return info.Width > 0 ? $"picture {info.Width}x{info.Height}" : "picture";
        }

        /// <summary>A web view's text without tags, a line per block.</summary>
        static IEnumerable<string> WebLines(WebView web)
        {
            string html = (web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url ?? "";
            html = Regex.Replace(html, @"<(head|style|script)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<br\s*/?>|</(p|div|h[1-6]|li|tr)>", "\n", RegexOptions.IgnoreCase);
            string text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
            return text.Split('\n').Select(line => Regex.Replace(line, @"\s+", " ").Trim()).Where(line => line.Length > 0);
        }

        static string Shown(string text, string placeholder, bool password)
        {
            if (string.IsNullOrEmpty(text))
                return "(" + placeholder + ")";
            return password ? new string('*', text.Length) : text;
        }

        static List<string> PickerNames(Picker picker) => picker.Items.ToList();

        /// <summary>What a finger on the view runs: its TapGestureRecognizers (Command and Tapped).</summary>
        static Action Tapper(View view)
        {
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
                return null;
            return () => taps.ForEach(t => t.SendTapped(view));
        }

        static void WalkRows(ListView list, List<ScreenItem> items)
        {
            var cells = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    var group = ((ITemplatedItemsList<Cell>)cells).GetGroup(g);
                    for (int i = 0; i < group.Count; i++)
                        AddRow(list, group[i], items, g, i);
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++)
                    AddRow(list, cells[i], items, -1, i);
            }
        }

        static void AddRow(ListView list, Cell cell, List<ScreenItem> items, int group, int index)
        {
            var row = new ScreenItem { Kind = "row", Text = "", Element = cell };
            row.OnTap = () =>
            {
                if (group < 0)
                    list.NotifyRowTapped(index, cell);
                else
                    list.NotifyRowTapped(group, index, cell);
            };
            items.Add(row);
            if (cell is TextCell textCell)
                row.Text = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail);
            else if (cell is ViewCell viewCell && viewCell.View != null)
                Walk(viewCell.View, items, row);
        }
    }
}
