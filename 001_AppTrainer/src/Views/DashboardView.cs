/*
 * Builds a Xamarin.Forms dashboard tab. It is a pull-to-refresh scroll area that stacks cards for
 * messages, an optional unconfirmed-events card, a calendar list of upcoming appointments, and
 * updates. Each card binds by property name to a DashboardViewModel, and taps go to its
 * NavigateToDetails command. The constructor builds the whole tree and then subscribes to
 * DataUiManager messages through MessagingCenter. When a load reports IsComplete, the matching
 * handler switches to the main thread and has the view model refresh that panel, rebinding the
 * calendar list where needed. LoadData takes no results back from DataUiManager, so the view
 * learns of new data only through those messages.
 */
using System;
using System.Threading.Tasks;
using AppTrainer.Configuration;
using AppTrainer.DataController;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.ViewModels;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppResources = AppTrainer.Localization.AppResources;

namespace AppTrainer.Views
{
	/// <summary>
	/// Tab content whose BindingContext is the view model, so every string passed to SetBinding
	/// here names a DashboardViewModel property or command, resolved at runtime by name.
	/// </summary>
	public class DashboardView : TabContentView
	{
		private readonly CustomTabbedView _parent;
		/// <summary>
		/// Wraps the scroll view. Its IsRefreshing flag is driven only by PullToRefresh_Refreshing
		/// in this class.
		/// </summary>
		private readonly SfPullToRefresh pullToRefresh;
		/// <summary>
		/// Calendar list, created inside GetCalendarGrid. The message handlers rebind its
		/// ItemsSource and sorting, and they depend on it being non-null. The constructor keeps
		/// that true by building the calendar grid in both layout branches before it subscribes.
		/// </summary>
		private SfListView listView;
		/// <summary>
		/// Outer grid holding the cards. Whether it has three or four rows is decided once in the
		/// constructor.
		/// </summary>
		private Grid root;
		private readonly DashboardViewModel vm;

		public DashboardView(CustomTabbedView tabbedBar)
		{
			_parent = tabbedBar;

			// The view model gets this view's Navigation object at construction time, together
			// with the tab bar it was created from.
			vm = new DashboardViewModel(tabbedBar)
			{
				Navigation = this.Navigation
			};

			// Child grids inherit this BindingContext, so the bindings inside every card below
			// also resolve against this view model.
			BindingContext = vm;

			// StyleId and AutomationId carry the same value here and on each control below, giving
			// UI automation a fixed lookup key per element.
			StyleId = "dashboard_page";
			AutomationId = "dashboard_page";

			Title = AppResources.Dashboard;

			// Size changes recompute the calendar panel and adjust the iOS landscape margin; see
			// DashboardView_SizeChanged.
			SizeChanged += DashboardView_SizeChanged;

			// A single RowDefinition whose height follows the view model's CalendarRowHeight. It
			// becomes the calendar row in either layout below, so the calendar card is the only
			// row with a bound height while the others size to their content.
			RowDefinition rowDefinition = new RowDefinition();
			rowDefinition.SetBinding(RowDefinition.HeightProperty, "CalendarRowHeight");

			root = new Grid
			{
				StyleId = "dashboard_page_root",
				AutomationId = "dashboard_page_root",
				Padding = new Thickness(10, 10, 10, 10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 15
			};

			// Every SetAppThemeColor call in this class takes a light value and a dark value from
			// the app configuration, and the framework picks the one matching the current system
			// theme.
			root.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

			// Adds 20 units of bottom padding on iOS when the main page is taller than 800 units.
			// This reads Application.Current.MainPage, so a main page must already be set when the
			// dashboard is constructed, or the access throws.
			if (Device.RuntimePlatform == Device.iOS && Application.Current.MainPage.Height > 800)
			{
				root.Padding = new Thickness(10, 10, 10, 20);
			}

			// Uses the three-row layout when the API version is below 2103 or ChangeEventsOption
			// is off. Otherwise a fourth row for unconfirmed events goes between messages and
			// calendar. Both conditions are read once here, so changing them later neither adds
			// nor removes the card.
			if (Settings.CurrentApiVersion < 2103 || DataUiManager.Instance.ChangeEventsOption == false)
			{
				root.RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = GridLength.Auto },
					rowDefinition,
					new RowDefinition { Height = GridLength.Auto }
				};
				// The row indices follow the RowDefinitions order above, so the bound calendar row
				// is index 1 in this layout.
				root.Children.Add(GetMessagesGrid(), 0, 0);
				root.Children.Add(GetCalendarGrid(), 0, 1);
				root.Children.Add(GetUpdatesGrid(), 0, 2);
			}
			else
			{
				root.RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					rowDefinition,
					new RowDefinition { Height = GridLength.Auto }
				};
				// In the four-row layout the bound calendar row moves to index 2, after the
				// unconfirmed-events card.
				root.Children.Add(GetMessagesGrid(), 0, 0);
				root.Children.Add(GetUnconfirmedEventsGrid(), 0, 1);
				root.Children.Add(GetCalendarGrid(), 0, 2);
				root.Children.Add(GetUpdatesGrid(), 0, 3);
			}

			var scrollView = new ScrollView
			{
				Content = root
			};

			// The refresh indicator slides over the content, and the pullable content is the
			// scroll view holding all cards, so a pull anywhere on the dashboard triggers a
			// reload.
			pullToRefresh = new SfPullToRefresh
			{
				StyleId = "dashboard_pullToRefresh",
				AutomationId = "dashboard_pullToRefresh",
				RefreshContentHeight = 50,
				RefreshContentWidth = 50,
				TransitionMode = TransitionType.SlideOnTop,
				IsRefreshing = false,
				PullableContent = scrollView
			};
			pullToRefresh.SetAppThemeColor(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor));
			// Pulling runs LoadData with refresh set to true; see PullToRefresh_Refreshing.
			pullToRefresh.Refreshing += PullToRefresh_Refreshing;

			Content = pullToRefresh;

			// This instance is the subscriber key, and nothing in this class unsubscribes. Each
			// handler ignores messages whose IsComplete is false and does its UI work on the main
			// thread.
			MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "CalendarAppointmentsChanged", OnCalendarAppointmentsChanged);
			MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "InstructorDatesChanged", OnInstructorDatesChanged);
			MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "UpdatesChanged", OnUpdatesChanged);
			// This subscription depends only on the API version, not on ChangeEventsOption. With
			// version 2103 or later and the option off, the handler still updates the view model
			// even though no unconfirmed-events card was built.
			if (Settings.CurrentApiVersion >= 2103)
			{
				MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "UnconfirmedEventsChanged", OnUnconfirmedEventsChanged);
			}
		}

		private void DashboardView_SizeChanged(object sender, EventArgs e)
		{
			// Queued on the main thread because it sets Margin and calls into the view model.
			// SizeChanged can fire many times, and each firing recomputes the calendar panel.
			Device.BeginInvokeOnMainThread(() =>
			{
				vm.UpdateCalendarPanel();

				if (Device.RuntimePlatform == Device.iOS)
				{
					if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
					{
						// Landscape on a frameless iOS device that is not a tablet shifts content
						// 30 units right. Landscape without those conditions leaves Margin at its
						// previous value, and portrait resets it to 0.
						if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
						{
							Margin = new Thickness(30, 0, 0, 0);
						}
					}
					else
					{
						Margin = new Thickness(0);
					}
				}
			});
		}

		/// <summary>
		/// Builds the messages card. A header row is sized to its label, then a content row has a
		/// 75-unit icon column beside a frame showing the unread count, the UnreadMessages text and
		/// a chevron. The unconfirmed-events and updates cards repeat this structure with other
		/// bindings and command parameters.
		/// </summary>
		private View GetMessagesGrid()
		{
			var messagesGrid = new Grid
			{
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition
					{
						Height = GridLength.Auto
					},
					new RowDefinition{ Height = GridLength.Star }
				}
			};

			var messagesGridLabel = new Label
			{
				StyleId = "dashboard_messages_grid_header_label",
				AutomationId = "dashboard_messages_grid_header_label",
				Margin = new Thickness(0, 0, 0, 0),
				Text = AppResources.Messages,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
			};
			messagesGridLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
			messagesGrid.Children.Add(messagesGridLabel,
									  0, // Column
									  0  // Row
									 );

			var iconGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = 75 },
					new ColumnDefinition { Width = GridLength.Star }
				},
				BackgroundColor = Color.Transparent
			};

			var imageSurroundGrid = new Grid();
			imageSurroundGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
			// The icon tile's height follows the view model's ItemHeightRequest rather than the
			// 50-unit image inside it.
			imageSurroundGrid.SetBinding(VisualElement.HeightRequestProperty, new Binding("ItemHeightRequest"));

			var iconImage = new Image
			{
				StyleId = "dashboard_messages_image",
				AutomationId = "dashboard_messages_image",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				Margin = new Thickness(0, 0, 0, 0)
			};
			// Light and dark themes get the same icon file.
			iconImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Messages_Orange.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Messages_Orange.Name);
			imageSurroundGrid.Children.Add(iconImage);

			var frameGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Padding = new Thickness(15, 5, 5, 5)
			};
			frameGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			// The count is shown at 2.5 times the Large named size. Android nudges it up 3 units
			// and iOS centres it vertically to line it up with the text beside it.
			var unreadLabel = new Label
			{
				StyleId = "dashboard_messages_grid_unreadMessagesCount_label",
				AutomationId = "dashboard_messages_grid_unreadMessagesCount_label",
				Margin = new Thickness(0, 0, 0, 0),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 2.5
			};
			unreadLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			if (Device.RuntimePlatform == Device.Android)
			{
				unreadLabel.Margin = new Thickness(0, -3, 0, 0);
			}

			if (Device.RuntimePlatform == Device.iOS)
			{
				unreadLabel.VerticalOptions = LayoutOptions.Center;
			}

			// Shows the view model's UnreadMessagesCount, converted to text by the binding.
			unreadLabel.SetBinding(Label.TextProperty, "UnreadMessagesCount");

			// Takes the flexible middle column and allows up to two lines before truncating at the
			// tail.
			var nameLabel = new Label
			{
				StyleId = "dashboard_messages_grid_unreadMessages_label",
				AutomationId = "dashboard_messages_grid_unreadMessages_label",
				Margin = new Thickness(10, 0, 0, 0),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 0.9,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 2,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			nameLabel.SetBinding(Label.TextProperty, "UnreadMessages");

			var chevronImage = new Image
			{
				StyleId = "dashboard_messages_grid_chevron",
				AutomationId = "dashboard_messages_grid_chevron",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 30,
				WidthRequest = 30,
				Margin = new Thickness(0, 0, 0, 0),
			};
			chevronImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name);

			frameGrid.Children.Add(unreadLabel, 0, 0);
			frameGrid.Children.Add(nameLabel, 1, 0);
			frameGrid.Children.Add(chevronImage, 2, 0);

			iconGrid.Children.Add(imageSurroundGrid, 0, 0);
			iconGrid.Children.Add(frameGrid, 1, 0);

			messagesGrid.Children.Add(iconGrid, 0, 1);

			// The recognizer is attached to the whole card, header included. A tap runs
			// NavigateToDetails with the string "Message", which is the only thing telling that
			// command which card was tapped.
			var TapGestureRecognizer = new TapGestureRecognizer();
			TapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToDetails");
			TapGestureRecognizer.CommandParameter = "Message";
			messagesGrid.GestureRecognizers.Add(TapGestureRecognizer);

			return messagesGrid;
		}

		/// <summary>
		/// Builds the same card layout as the messages card, bound to UnconfirmedEventsCount and
		/// UnconfirmedEvents under the recent_events header. The constructor calls it only for the
		/// four-row layout.
		/// </summary>
		private View GetUnconfirmedEventsGrid()
		{
			var unconfirmedEventsGrid = new Grid
			{
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition
					{
						Height = GridLength.Auto
					},
					new RowDefinition{ Height = GridLength.Star }
				}
			};

			var unconfirmedEventsGridLabel = new Label
			{
				StyleId = "dashboard_unconfirmed_events_grid_header_label",
				AutomationId = "dashboard_unconfirmed_events_grid_header_label",
				Margin = new Thickness(0, 0, 0, 0),
				Text = AppResources.recent_events,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
			};
			unconfirmedEventsGridLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
			unconfirmedEventsGrid.Children.Add(unconfirmedEventsGridLabel,
									  0, // Column
									  0  // Row
									 );

			var iconGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = 75 },
					new ColumnDefinition { Width = GridLength.Star }
				},
				BackgroundColor = Color.Transparent
			};

			var imageSurroundGrid = new Grid();
			imageSurroundGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
			imageSurroundGrid.SetBinding(VisualElement.HeightRequestProperty, new Binding("ItemHeightRequest"));

			var iconImage = new Image
			{
				StyleId = "dashboard_unconfirmed_events_image",
				AutomationId = "dashboard_unconfirmed_events_image",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				Margin = new Thickness(0, 0, 0, 0)
			};
			iconImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.UnconfirmedEvents_Orange.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.UnconfirmedEvents_Orange.Name);
			imageSurroundGrid.Children.Add(iconImage);

			var frameGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Padding = new Thickness(15, 5, 5, 5)
			};
			frameGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			var unreadLabel = new Label
			{
				StyleId = "dashboard_unconfirmed_events_grid_unconfirmedEventsCount_label",
				AutomationId = "dashboard_unconfirmed_events_grid_unconfirmedEventsCount_label",
				Margin = new Thickness(0, 0, 0, 0),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 2.5
			};
			unreadLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			if (Device.RuntimePlatform == Device.Android)
			{
				unreadLabel.Margin = new Thickness(0, -3, 0, 0);
			}

			if (Device.RuntimePlatform == Device.iOS)
			{
				unreadLabel.VerticalOptions = LayoutOptions.Center;
			}

			// Shows the view model's UnconfirmedEventsCount in the large count slot.
			unreadLabel.SetBinding(Label.TextProperty, "UnconfirmedEventsCount");

			var nameLabel = new Label
			{
				StyleId = "dashboard_unconfirmed_events_grid_unconfirmedEvents_label",
				AutomationId = "dashboard_unconfirmed_events_grid_unconfirmedEvents_label",
				Margin = new Thickness(10, 0, 0, 0),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 0.9,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 2,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			nameLabel.SetBinding(Label.TextProperty, "UnconfirmedEvents");

			var chevronImage = new Image
			{
				StyleId = "dashboard_unconfirmed_events_grid_chevron",
				AutomationId = "dashboard_unconfirmed_events_grid_chevron",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 30,
				WidthRequest = 30,
				Margin = new Thickness(0, 0, 0, 0),
			};
			chevronImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name);

			frameGrid.Children.Add(unreadLabel, 0, 0);
			frameGrid.Children.Add(nameLabel, 1, 0);
			frameGrid.Children.Add(chevronImage, 2, 0);

			iconGrid.Children.Add(imageSurroundGrid, 0, 0);
			iconGrid.Children.Add(frameGrid, 1, 0);

			unconfirmedEventsGrid.Children.Add(iconGrid, 0, 1);

			var TapGestureRecognizer = new TapGestureRecognizer();
			TapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToDetails");
			// Taps on this card pass "UnconfirmedEvents" to NavigateToDetails.
			TapGestureRecognizer.CommandParameter = "UnconfirmedEvents";
			unconfirmedEventsGrid.GestureRecognizers.Add(TapGestureRecognizer);

			return unconfirmedEventsGrid;
		}

		/// <summary>
		/// Builds the same card again for updates, bound to NewUpdatesCount and NewUpdates. The
		/// content sits inside an extra transparent outer grid, and the recognizer is on the inner
		/// grid.
		/// </summary>
		private View GetUpdatesGrid()
		{
			var updatesGrid = new Grid
			{
				BackgroundColor = Color.Transparent
			};

			var internalGrid = new Grid
			{
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition
					{
						Height = GridLength.Auto
					},
					new RowDefinition{ Height = GridLength.Star }
				}
			};

			var updatesGridLabel = new Label
			{
				StyleId = "dashboard_updates_grid_header_label",
				AutomationId = "dashboard_updates_grid_header_label",
				Margin = new Thickness(0, 0, 0, 0),
				Text = AppResources.Updates,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
			};
			updatesGridLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
			internalGrid.Children.Add(updatesGridLabel,
									  0, // Column
									  0  // Row
									 );

			var iconGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = 75 },
					new ColumnDefinition { Width = GridLength.Star }
				},
				BackgroundColor = Color.Transparent
			};

			var imageSurroundGrid = new Grid();
			imageSurroundGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
			imageSurroundGrid.SetBinding(VisualElement.HeightRequestProperty, new Binding("ItemHeightRequest"));

			var iconImage = new Image
			{
				StyleId = "dashboard_updates_image",
				AutomationId = "dashboard_updates_image",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				Margin = new Thickness(0, 0, 0, 0)
			};
			iconImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Updates_Orange.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Updates_Orange.Name);
			imageSurroundGrid.Children.Add(iconImage);

			var frameGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				Padding = new Thickness(15, 5, 5, 5)
			};
			frameGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			var unreadLabel = new Label
			{
				StyleId = "dashboard_updates_grid_newUpdatesCount_label",
				AutomationId = "dashboard_updates_grid_newUpdatesCount_label",
				Margin = new Thickness(0, 0, 0, 0),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 2.5
			};
			unreadLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			if (Device.RuntimePlatform == Device.Android)
			{
				unreadLabel.Margin = new Thickness(0, -3, 0, 0);
			}

			if (Device.RuntimePlatform == Device.iOS)
			{
				unreadLabel.VerticalOptions = LayoutOptions.Center;
			}

			// Shows the view model's NewUpdatesCount in the large count slot.
			unreadLabel.SetBinding(Label.TextProperty, "NewUpdatesCount");

			var nameLabel = new Label
			{
				StyleId = "dashboard_updates_grid_newUpdates_label",
				AutomationId = "dashboard_updates_grid_newUpdates_label",
				Margin = new Thickness(10, 0, 0, 0),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 0.9,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 2,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			nameLabel.SetBinding(Label.TextProperty, "NewUpdates");

			var chevronImage = new Image
			{
				StyleId = "dashboard_updates_grid_chevron",
				AutomationId = "dashboard_updates_grid_chevron",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 30,
				WidthRequest = 30,
				Margin = new Thickness(0, 0, 0, 0),
			};
			chevronImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name);

			frameGrid.Children.Add(unreadLabel, 0, 0);
			frameGrid.Children.Add(nameLabel, 1, 0);
			frameGrid.Children.Add(chevronImage, 2, 0);

			iconGrid.Children.Add(imageSurroundGrid, 0, 0);
			iconGrid.Children.Add(frameGrid, 1, 0);

			internalGrid.Children.Add(iconGrid, 0, 1);

			var TapGestureRecognizer = new TapGestureRecognizer();
			TapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToDetails");
			// Taps on this card pass "Update" to NavigateToDetails.
			TapGestureRecognizer.CommandParameter = "Update";
			internalGrid.GestureRecognizers.Add(TapGestureRecognizer);

			updatesGrid.Children.Add(internalGrid);

			return updatesGrid;
		}


		/// <summary>
		/// Builds the calendar card: an icon column on the left and, on the right, one cell where
		/// the appointment list and a no-appointments panel overlap, each shown through its own
		/// view-model flag. It also assigns the listView field that the message handlers later
		/// rebind.
		/// </summary>
		private View GetCalendarGrid()
		{
			var calendarGrid = new Grid
			{
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition
					{
						Height = GridLength.Auto
					},
					new RowDefinition{ Height = GridLength.Star }
				},
				BackgroundColor = Color.Transparent,
			};

			var calendarGridLabel = new Label
			{
				StyleId = "dashboard_calendar_grid_header_label",
				AutomationId = "dashboard_calendar_grid_header_label",
				Margin = new Thickness(0, 0, 0, 0),
				Text = AppResources.Calendar,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
			};
			calendarGridLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
			calendarGrid.Children.Add(calendarGridLabel,
									  0, // Column
									  0  // Row
									 );

			var iconGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = 75 },
					new ColumnDefinition { Width = GridLength.Star }
				},
				BackgroundColor = Color.Transparent
			};

			var imageGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
			};

			var imageSurroundGrid = new Grid();
			// StartAndExpand keeps the icon tile at the top of its column while the list beside it
			// grows taller.
			imageSurroundGrid.VerticalOptions = LayoutOptions.StartAndExpand;
			imageSurroundGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
			imageSurroundGrid.SetBinding(VisualElement.HeightRequestProperty, new Binding("ItemHeightRequest"));

			var iconImage = new Image
			{
				StyleId = "dashboard_calendar_image",
				AutomationId = "dashboard_calendar_image",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				Margin = new Thickness(0, 5, 0, 0)
			};
			iconImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Calendar_Orange.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Calendar_Orange.Name);

			// One recognizer instance is attached to both the icon tile and the no-appointments
			// panel, so tapping either runs NavigateToDetails with "Calendar". Taps on list items
			// go through ItemTapped instead.
			var TapGestureRecognizer = new TapGestureRecognizer();
			TapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToDetails");
			TapGestureRecognizer.CommandParameter = "Calendar";
			imageSurroundGrid.GestureRecognizers.Add(TapGestureRecognizer);

			imageSurroundGrid.Children.Add(iconImage);

			imageGrid.Children.Add(imageSurroundGrid);

			var calendarListGrid = new Grid
			{
				BackgroundColor = Color.Transparent,
			};


			// Item heights auto-fit, with a single column from a GridLayout span of 1 and a 5-unit
			// gap under each item. ItemsSource is not set here; it is bound only when a
			// CalendarAppointmentsChanged or InstructorDatesChanged message arrives with
			// IsComplete.
			listView = new SfListView
			{
				StyleId = "dashboard_calendar_grid_listView",
				AutomationId = "dashboard_calendar_grid_listView",
				ItemSpacing = new Thickness(0, 0, 0, 5),
				AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.Height,
				ItemTemplate = ItemTemplate(),
				LayoutManager = new GridLayout { SpanCount = 1 },
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = Color.Transparent,
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			listView.SetBinding(VisualElement.IsVisibleProperty, "ListViewAppointmentsVisibility");
			// Item taps open a detail page directly from this view; see
			// Dashboard_CalendarItemTapped.
			listView.ItemTapped += Dashboard_CalendarItemTapped;
			// The list header comes from a template the view model supplies through
			// ListViewHeader.
			listView.SetBinding(SfListView.HeaderTemplateProperty, "ListViewHeader");

			// Starts hidden and then follows the view model's NoAppointmentsGridVisibility once
			// the binding resolves.
			var noAppointmentsGrid = new Grid
			{
				Padding = new Thickness(15, 5, 5, 5),
				IsVisible = false,
			};
			noAppointmentsGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			if (Device.RuntimePlatform == Device.iOS)
			{
				noAppointmentsGrid.Margin = new Thickness(0, 0, 0, 0);
			}

			// The no_dates text is only the initial value; the NoAppointmentsText binding below
			// replaces it once it resolves.
			var noAppointmentsLabel = new Label
			{
				StyleId = "dashboard_calendar_grid_noAppointmentsView",
				AutomationId = "dashboard_calendar_grid_noAppointmentsView",
				Margin = new Thickness(2, 0, 0, 0),
				Text = AppResources.no_dates,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = true,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			noAppointmentsLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
			noAppointmentsGrid.Children.Add(noAppointmentsLabel);
			noAppointmentsGrid.SetBinding(VisualElement.IsVisibleProperty, "NoAppointmentsGridVisibility");

			noAppointmentsLabel.SetBinding(Label.TextProperty, "NoAppointmentsText");

			noAppointmentsGrid.GestureRecognizers.Add(TapGestureRecognizer);

			// Both children occupy the same cell. The panel added second is drawn above the list
			// when both are visible at once.
			calendarListGrid.Children.Add(listView);
			calendarListGrid.Children.Add(noAppointmentsGrid);

			iconGrid.Children.Add(imageGrid, 0, 0);
			iconGrid.Children.Add(calendarListGrid, 1, 0);

			calendarGrid.Children.Add(iconGrid, 0, 1);
			return calendarGrid;
		}

		/// <summary>
		/// Refreshes the calendar panel, then clears ItemsSource and binds CalendarDataCollection
		/// again so the list reads the view model's collection afresh. Clearing SortDescriptors
		/// before adding leaves exactly one StartTime ascending descriptor; without the Clear,
		/// every message would stack another copy.
		/// </summary>
		private void OnCalendarAppointmentsChanged(DataUiManager sender, DataReceivedEventArgs args)
		{
			if (args.IsComplete)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					vm.UpdateCalendarPanel();
					listView.ItemsSource = null;
					listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("CalendarDataCollection"));

					listView.DataSource.SortDescriptors.Clear();
					listView.DataSource.SortDescriptors.Add(SortDescriptor());
				});
			}
		}

		/// <summary>
		/// Same steps as for calendar appointments, but GroupDescriptors are also cleared. Any
		/// grouping on the list's data source is therefore dropped each time instructor dates
		/// arrive, while calendar-appointment messages leave grouping in place.
		/// </summary>
		private void OnInstructorDatesChanged(DataUiManager sender, DataReceivedEventArgs args)
		{
			if (args.IsComplete)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					vm.UpdateCalendarPanel();
					listView.ItemsSource = null;
					listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("CalendarDataCollection"));

					listView.DataSource.SortDescriptors.Clear();
					listView.DataSource.GroupDescriptors.Clear();
					listView.DataSource.SortDescriptors.Add(SortDescriptor());
				});
			}
		}

		/// <summary>
		/// Only the view model's unconfirmed-events panel is refreshed; no control in this view is
		/// touched directly.
		/// </summary>
		private void OnUnconfirmedEventsChanged(DataUiManager sender, DataReceivedEventArgs args)
		{
			if (args.IsComplete)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					vm.UpdateUnconfirmedEventsPanel();
				});
			}
		}

		/// <summary>
		/// Only the view model's updates panel is refreshed, on the main thread.
		/// </summary>
		private void OnUpdatesChanged(DataUiManager sender, DataReceivedEventArgs args)
		{
			if (args.IsComplete)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					vm.UpdateUpdatesPanel();
				});
			}
		}

		/// <summary>
		/// Returns a new descriptor on each call, ordering items by their StartTime property,
		/// earliest first. The property is looked up by name on each item object.
		/// </summary>
		private SortDescriptor SortDescriptor()
		{
			return new SortDescriptor { PropertyName = "StartTime", Direction = ListSortDirection.Ascending };
		}

		/// <summary>
		/// The factory runs each time the list creates an item view, so
		/// IDeviceSettings.SizeCategory is read per item and the row height reflects its value at
		/// that moment. The base height is 75, and the scaling below truncates to int.
		/// </summary>
		private DataTemplate ItemTemplate()
		{
			return new DataTemplate(() =>
			{
				// heightRequest
				int defaultHeightRequest = 75;
				int fontSizeCase = DependencyService.Get<IDeviceSettings>().SizeCategory();

				if (Device.RuntimePlatform == Device.Android)
				{
					// Android scales above category 4 by a factor of 1.16 per step with no upper
					// limit. Category 6 gives 75 × 1.3456 = 100.92, truncated to 100.
					if (fontSizeCase > 4)
					{
						defaultHeightRequest = (int)(defaultHeightRequest * Math.Pow(1.16, (fontSizeCase - 4)));
					}
				}
				else
				{
					// Other platforms scale above category 7 by a factor of 1.3 per step, for at
					// most three steps. Category 9 gives 75 × 1.69 = 126.75, so 126. Category 10
					// and above stop at 75 × 2.197 = 164.775, so 164.
					if (fontSizeCase > 7)
					{
						defaultHeightRequest = (int)(defaultHeightRequest * Math.Pow(1.3, Math.Min(fontSizeCase - 7, 3)));
					}
				}

				// The columns are a 3-unit category colour strip, the text block taking the
				// remaining width, and a chevron column sized to its content.
				var listViewItemGrid = new Grid
				{
					StyleId = "dashboard_calendar_grid_listView_item",
					AutomationId = "dashboard_calendar_grid_listView_item",
					ColumnDefinitions = new ColumnDefinitionCollection
					{
						new ColumnDefinition{ Width = 3 },
						new ColumnDefinition{ Width = GridLength.Star },
						new ColumnDefinition {Width = GridLength.Auto}
					},
					HeightRequest = defaultHeightRequest,

				};
				listViewItemGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

				var colorGrid = new Grid
				{
					StyleId = "dashboard_calendar_grid_listView_item_categoryColor",
					AutomationId = "dashboard_calendar_grid_listView_item_categoryColor",
					Margin = new Thickness(0)
				};
				// The strip colour comes from each item's CategoryColor property.
				colorGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("CategoryColor"));

				var labelGrid = new Grid
				{
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(6, 10, 0, 10),
					RowDefinitions = new RowDefinitionCollection
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};

				var timeLabel = new Label
				{
					StyleId = "dashboard_calendar_grid_listView_item_time",
					AutomationId = "dashboard_calendar_grid_listView_item_time",
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					MaxLines = 1,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				timeLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

				// The first line shows the item's DateStringDashboard text and the second its
				// EventName, each truncated to one line.
				timeLabel.SetBinding(Label.TextProperty, "DateStringDashboard");

				// The fixed light-mode TextColor is replaced by the themed colour set on the next
				// statement.
				var subjectLabel = new Label
				{
					StyleId = "dashboard_calendar_grid_listView_item_subject",
					AutomationId = "dashboard_calendar_grid_listView_item_subject",
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					TextColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
					FontAttributes = FontAttributes.Bold,
					MaxLines = 1,
					LineBreakMode = LineBreakMode.TailTruncation,
					Margin = new Thickness(0, 0, 10, 0)
				};
				subjectLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

				subjectLabel.SetBinding(Label.TextProperty, "EventName");

				labelGrid.Children.Add(timeLabel, 0, 0);
				labelGrid.Children.Add(subjectLabel, 0, 1);

				var chevronGrid = new Grid
				{
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(0, 0, 5, 0)
				};

				var chevronImage = new Image
				{
					StyleId = "dashboard_calendar_grid_listView_item_chevron",
					AutomationId = "dashboard_calendar_grid_listView_item_chevron",
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HeightRequest = 30,
					WidthRequest = 30,
					Margin = new Thickness(0, 0, 0, 0),
				};
				chevronImage.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.ChevronRight_Black.Name);

				chevronGrid.Children.Add(chevronImage);

				listViewItemGrid.Children.Add(colorGrid, 0, 0);
				listViewItemGrid.Children.Add(labelGrid, 1, 0);
				listViewItemGrid.Children.Add(chevronGrid, 2, 0);

				return listViewItemGrid;
			});
		}

		/// <summary>
		/// Opens the detail page matching the appointment's Type. Items that are not
		/// AppointmentBase, or whose Type is none of the four handled here, produce no navigation.
		/// PushAsync is not awaited, so the handler returns before the page is shown.
		/// </summary>
		private void Dashboard_CalendarItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			var appointment = e.ItemData as AppointmentBase;

			// Check for null
			if (appointment == null) return;

			if (appointment.Type == AppointmentType.Event)
			{
				// Only the event detail page gets the extra true argument.
				Navigation.PushAsync(new Pages.Appointment.AppointmentDetailPageEvent(appointment, true));
			}

			if (appointment.Type == AppointmentType.InstructorDate)
			{
				Navigation.PushAsync(new Pages.Appointment.AppointmentDetailPageInstructorDate(appointment));
			}

			if (appointment.Type == AppointmentType.PracticalTrainingUnit)
			{
				Navigation.PushAsync(new Pages.Appointment.AppointmentDetailPagePracticalTrainingUnit(appointment));
			}

			if (appointment.Type == AppointmentType.SingleAppointment)
			{
				Navigation.PushAsync(new Pages.Appointment.AppointmentDetailPageSingleAppointment(appointment));
			}
		}

		/// <summary>
		/// This handler is async void, so exceptions are caught here and reported to App Center
		/// instead of surfacing on the UI thread. IsRefreshing is set back to false once LoadData
		/// finishes, whether or not it throws.
		/// </summary>
		private async void PullToRefresh_Refreshing(object sender, EventArgs args)
		{
			try
			{
				// The flag is raised explicitly so the indicator stays visible for the whole load.
				pullToRefresh.IsRefreshing = true;
				await LoadData(true);
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
			}
			finally
			{
				pullToRefresh.IsRefreshing = false;
			}
		}

		#region ContentView Implementation

		/// <summary>
		/// Runs the loads one after another: messages first, then unconfirmed events when the API
		/// version is 2103 or later and ChangeEventsOption is on, then calendar appointments. Each
		/// view-model loading flag is raised just before its own load. An exception stops the
		/// sequence, so the later loads are skipped. refresh is passed unchanged to each
		/// DataUiManager call.
		/// </summary>
		public async Task LoadData(bool refresh = false)
		{
			vm.IsLoadingMessages = true;
			await DataUiManager.Instance.LoadMessages(refresh);

			if (Settings.CurrentApiVersion >= 2103 && DataUiManager.Instance.ChangeEventsOption)
			{
				vm.IsLoadingUnconfirmedEvents = true;
				// The period is multiplied by 7 to get days. A period of 2 gives 14, so the window
				// runs from midnight 14 days ago to midnight tomorrow, and today is included.
				vm.UnconfirmedEventsRangeInDays = (await DataUiManager.Instance.GetUnconfirmedEventsPeriod()) * 7;
				var dateStart = DateTime.Now.Date.AddDays(-vm.UnconfirmedEventsRangeInDays);
				var dateEnd = DateTime.Now.Date.AddDays(1);
				await DataUiManager.Instance.LoadUnconfirmedEventsAsync(dateStart, dateEnd, refresh);
			}

			vm.IsLoadingAppointments = true;
			// The start is today's midnight, but the end builds on DateTime.Now and keeps the time
			// of day. A call at 14:30 covers today from 00:00 up to 14:29:59.999 on the same day
			// next month; the millisecond subtraction keeps the end just short of that time.
			var startDateTime = DateTime.Now.Date;
			var endDateTime = DateTime.Now.AddMonths(1);
			await DataUiManager.Instance.LoadCalendarAppointmentsAsync(startDateTime, endDateTime.AddMilliseconds(-1), refresh);
		}

		/// <summary>
		/// Reloads with refresh set to true whenever the tab resumes. Because the method is async
		/// void, exceptions are caught and reported here; unlike pull-to-refresh, it never touches
		/// the refresh indicator.
		/// </summary>
		public override async void OnResume()
		{
			try
			{
				await LoadData(true);
			}
			catch (Exception e)
			{
				Crashes.TrackError(e);
			}
		}

		/// <summary>
		/// Has an empty body, so calls to it leave the dashboard unchanged; reloading goes through
		/// LoadData.
		/// </summary>
		public override void RefreshContent()
		{
		}
		#endregion
	}
}
