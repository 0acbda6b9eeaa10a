/*
 * Shows the user's messages in a pull-to-refresh list, with an error or empty text in place of the
 * list when there is nothing to show. The constructor builds the list and the label in one grid
 * cell inside the pull-to-refresh control and subscribes to DataUiManager's message notifications.
 * Refresh starts a server load through DataUiManager, and the notifications that load sends reach
 * OnMessageChanged, which passes them to ShowMessages on the main thread. When the load fails,
 * Refresh calls ShowMessages itself with whatever DataUiManager still holds. Tapping a row pushes
 * a MessageDetailPage, and Dispose removes the subscription and drops the content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppTrainer.DataController;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Views
{
    /// <summary>
    /// The messages tab. It lists DataUiManager's messages, newest first, with unread ones marked.
    /// A tap opens the message and marks it read; pull-to-refresh and every resume reload the list.
    /// </summary>
    public class MessageView : TabContentView, IDisposable
    {
        /// <summary>
        /// The tabbed view that hosts this tab. Each Refresh raises its load count and lowers it
        /// again afterwards, and the tap handler's Navigation comes from the same page stack.
        /// </summary>
        readonly CustomTabbedView _parent;

        /// <summary>
        /// Not readonly, because Dispose sets it to null. The size handler and Dispose test for
        /// that null.
        /// </summary>
        Grid messagesGrid;
        readonly SfPullToRefresh pullToRefresh;
        readonly SfListView listView;
        readonly Label noEntries;

        public MessageView(CustomTabbedView parent)
        {
            _parent = parent;

            // StyleId and AutomationId carry the same key so automated UI tests can find each
            // element.
            StyleId = "message_page";
            AutomationId = "message_page";
            Title = AppResources.Messages;
            // Takes the light or the dark background from the app configuration, following the
            // system theme.
            this.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            Margin = new Thickness(10, 5, 10, 5);
            // Rotation changes the size, so this handler resets the iOS landscape inset each time.
            SizeChanged += MessageView_SizeChanged;

            // The list shows whatever DataUiManager announces, so a load started elsewhere (the
            // dashboard, a push) also refreshes this tab.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.MessageChanged, OnMessageChanged);

            // The list and the empty label share the single cell; only one of them is visible.
            messagesGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                BackgroundColor = Color.Transparent
            };

            // Starts hidden and with the error text. ShowMessages sets the final text and
            // visibility, so nothing appears until the first data or failure arrives.
            noEntries = new Label
            {
                StyleId = "message_page_no_entries",
                AutomationId = "message_page_no_entries",
                Text = AppResources.ErrorWhileLoading,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 100, 0, 0),
                IsVisible = false
            };
            noEntries.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));

            // A single-column layout whose rows fit their height, so a subject wrapped onto two
            // lines is not cut off. The list stays hidden until ShowMessages finds entries.
            listView = new SfListView
            {
                StyleId = "message_page_listView",
                AutomationId = "message_page_listView",
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = ItemTemplate(),
                LayoutManager = new GridLayout { SpanCount = 1 },
                Margin = new Thickness(0, 0, 0, 15),
                BackgroundColor = Color.Transparent,
                AllowSwiping = false,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.SingleDeselect,
                AllowGroupExpandCollapse = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            // The handler ignores taps whose item is not a Message.
            listView.ItemTapped += ListView_ItemTapped;

            // The label is added after the list, so it would lie on top of it, but ShowMessages
            // never makes both visible.
            messagesGrid.Children.Add(listView, 0, 0);
            messagesGrid.Children.Add(noEntries, 0, 0);

            // The pull gesture wraps the whole grid, so the user can also pull when only the empty
            // or error label is shown.
            pullToRefresh = new SfPullToRefresh
            {
                StyleId = "message_page_pullToRefresh",
                AutomationId = "message_page_pullToRefresh",
                RefreshContentHeight = 50,
                RefreshContentWidth = 50,
                TransitionMode = TransitionType.SlideOnTop,
                IsRefreshing = false,
                PullableContent = messagesGrid
            };
            pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
            // A pull always forces a server reload.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            Content = pullToRefresh;
        }

        /// <summary>
        /// On frameless iOS phones in landscape, a left inset keeps the list clear of the screen
        /// edge; portrait clears it again.
        /// </summary>
        void MessageView_SizeChanged(object sender, EventArgs e)
        {
            // messagesGrid is null after Dispose, so a late size change does nothing. Other
            // platforms never get the inset.
            if (Device.RuntimePlatform == Device.iOS && messagesGrid != null)
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape
                    && DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                {
                    // A 30-unit left padding only. Top, right and bottom stay at zero.
                    messagesGrid.Padding = new Thickness(30, 0, 0, 0);
                }
                else
                {
                    messagesGrid.Padding = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// Reloads the messages from the server. The list itself is filled by OnMessageChanged,
        /// which the load announces; a failed load shows the error text.
        /// </summary>
        public async Task Refresh(bool forceUpdate)
        {
            // Shows the spinner for every reload, including those started by OnResume rather than
            // by a pull.
            pullToRefresh.IsRefreshing = true;
            _parent.AddLoadCount();
            try
            {
                await DataUiManager.Instance.LoadMessages(forceUpdate);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                // DataUiManager may still hold an earlier list, which then stays on screen. If it
                // holds nothing, ShowMessages gets null and shows the error text.
                ShowMessages(DataUiManager.Instance.Messages);
            }
            finally
            {
                // Runs after success and failure alike, so the parent's count stays balanced and
                // the spinner always stops.
                _parent.SubLoadCount();
                pullToRefresh.IsRefreshing = false;
            }
        }

        /// <summary>
        /// A batch carries the messages in Data; the final notification only ends the loading
        /// state and shows what DataUiManager holds.
        /// </summary>
        void OnMessageChanged(DataUiManager sender, DataReceivedEventArgs args)
        {
            // The final notification uses the full set from sender.Messages. A batch uses
            // args.Data, and if that is not a Message sequence, the cast gives null, which
            // ShowMessages shows as the error text.
            var data = args.IsComplete ? sender.Messages : args.Data as IEnumerable<Message>;
            // Notifications can come from a background load, and the list and label must be
            // changed on the main thread.
            Device.BeginInvokeOnMainThread(() => ShowMessages(data));
        }

        /// <summary>
        /// A copy of the sequence becomes the list source, sorted newest first. Null means the
        /// messages could not be loaded, an empty sequence that there are none.
        /// </summary>
        void ShowMessages(IEnumerable<Message> data)
        {
            try
            {
                var messages = data?.ToList();
                // The list never gets a null source: after a failure it is given an empty list,
                // and the label explains why.
                listView.ItemsSource = messages ?? new List<Message>();
                // Clearing first keeps the descriptors from piling up, since every call adds
                // another one.
                listView.DataSource.SortDescriptors.Clear();
                listView.DataSource.SortDescriptors.Add(new SortDescriptor
                {
                    PropertyName = "ChangeDate",
                    Direction = ListSortDirection.Descending
                });

                // For example, null shows the error text, an empty list shows the no-updates text,
                // and three messages show the list with the label hidden.
                noEntries.Text = messages == null ? AppResources.ErrorWhileLoading : AppResources.no_updates;
                listView.IsVisible = messages != null && messages.Count != 0;
                noEntries.IsVisible = !listView.IsVisible;
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        /// <summary>
        /// Opens the message; its page marks it read when it loads it.
        /// </summary>
        async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Rejects a null event and any tapped item that is not a Message before anything is
            // opened.
            if (!(e?.ItemData is Message message))
            {
                return;
            }

            try
            {
                // The page is built with the attachment flag, then given the message, and only
                // then pushed.
                var page = new MessageDetailPage(message.HasAttachment);
                page.LoadData(message);
                await Navigation.PushAsync(page);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            // Refresh handles load failures itself, so nothing escapes this async void handler
            // from there.
            await Refresh(true);
        }

        /// <summary>
        /// Each row shows the date and sender, an unread dot, the subject (bold while unread) and an
        /// attachment clip, followed by a separator line.
        /// </summary>
        DataTemplate ItemTemplate()
        {
            // The factory runs once for each row the list creates, so every row gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                // Column 0 (16 wide) holds the unread dot, column 1 the texts and column 2 the
                // clip. The rows hold the date line, the subject and the separator.
                var entry = new Grid
                {
                    StyleId = "message_page_listViewEntry",
                    AutomationId = "message_page_listViewEntry",
                    Padding = new Thickness(10, 7, 10, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 16 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                entry.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var unread = new Image
                {
                    StyleId = "message_page_listViewEntry_unread",
                    AutomationId = "message_page_listViewEntry_unread",
                    HeightRequest = 10,
                    WidthRequest = 10,
                    VerticalOptions = LayoutOptions.Center
                };
                unread.SetOnAppTheme<FileImageSource>(Image.SourceProperty,
                    App.AppConfiguration.AppStyle.Icons.Circle_Orange.Name,
                    App.AppConfiguration.AppStyle.Icons.Circle_Orange.Name);
                // Bound to IsRead, which notifies, so the dot disappears once the message is read.
                unread.Triggers.Add(new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsRead"),
                    Value = true,
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                });

                var date = new Label
                {
                    StyleId = "message_page_listViewEntry_date",
                    AutomationId = "message_page_listViewEntry_date",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                date.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel3),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel3));
                // Date and sender on one line, separated by two spaces.
                date.SetBinding(Label.TextProperty, new MultiBinding
                {
                    StringFormat = "{0}  {1}",
                    Bindings = { new Binding("Date"), new Binding("Sender") }
                });

                var subject = new Label
                {
                    StyleId = "message_page_listViewEntry_subject",
                    AutomationId = "message_page_listViewEntry_subject",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                subject.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                subject.SetBinding(Label.TextProperty, "Subject");
                // The subject starts bold, and this trigger removes the bold once IsRead becomes
                // true.
                subject.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsRead"),
                    Value = true,
                    Setters = { new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None } }
                });

                var attachment = new Image
                {
                    StyleId = "message_page_listViewEntry_attachment",
                    AutomationId = "message_page_listViewEntry_attachment",
                    HeightRequest = 16,
                    WidthRequest = 16,
                    VerticalOptions = LayoutOptions.Center
                };
                attachment.SetOnAppTheme<FileImageSource>(Image.SourceProperty,
                    App.AppConfiguration.AppStyle.Icons.Attachment_Grey.Name,
                    App.AppConfiguration.AppStyle.Icons.Attachment_Grey.Name);
                // The clip shows only for messages whose HasAttachment is true.
                attachment.SetBinding(VisualElement.IsVisibleProperty, "HasAttachment");

                var separator = new BoxView
                {
                    StyleId = "message_page_listViewEntry_separator",
                    AutomationId = "message_page_listViewEntry_separator",
                    HeightRequest = 1,
                    Opacity = 0.75,
                    Margin = new Thickness(0, 8, 0, 0)
                };
                separator.SetAppThemeColor(BoxView.ColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

                // The date sits above the subject in the text column; the dot and the clip share
                // the subject's row.
                entry.Children.Add(date, 1, 0);
                entry.Children.Add(unread, 0, 1);
                entry.Children.Add(subject, 1, 1);
                entry.Children.Add(attachment, 2, 1);
                // The separator spans all three columns in the last row.
                entry.Children.Add(separator, 0, 3, 2, 3);

                return entry;
            });
        }

        /// <summary>
        /// Every resume reloads the messages from the server, so read flags and new messages from
        /// elsewhere are shown.
        /// </summary>
        public override async void OnResume()
        {
            // Refresh catches load errors, but anything else thrown here would escape an async
            // void method, so it is recorded instead.
            try
            {
                await Refresh(true);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        public override void RefreshContent()
        {
        }

        public void Dispose()
        {
            // After this the view no longer reacts to message loads started elsewhere.
            MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, DataUiManager.MessageChanged);

            // Because messagesGrid is set to null below, a second Dispose skips this block.
            if (messagesGrid != null)
            {
                // Disposes the list, then drops the grid and the page content so the tab no longer
                // holds them.
                listView.Dispose();
                messagesGrid = null;
                Content = null;
            }
        }
    }
}
