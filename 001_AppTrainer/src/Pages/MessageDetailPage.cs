/*
 * Shows one message on its own page: a header with subject, sender avatar and date, the body
 * rendered as HTML in a WebView, and an optional list of attachments. The constructor builds the
 * whole view tree once. Its hasAttachment argument decides whether the attachment area is part of
 * the layout at all. LoadData must then be called with the message to fill the page, mark the
 * message read and start the avatar load. Tapping an attachment checks storage permission,
 * downloads the file under a shared cancellation token while a progress dialog is shown, and hands
 * it to a platform document viewer.
 */
using AppTrainer.DataController;
using AppTrainer.Elements;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.XForms.AvatarView;
using AppTrainer.Tools;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace AppTrainer.Pages
{
	/// <summary>
	/// Holds the controls that LoadData and the event handlers update after construction, plus the
	/// download state that the progress dialog and the attachment handler share.
	/// </summary>
	public class MessageDetailPage : ContentPage
	{
		private readonly WebView _contentWebView;
		private readonly Label _subjectLabel;
		private readonly Label _fromLabel;
		private readonly SfAvatarView _fromImage;
		private readonly Label _dateLabel;

		private readonly Label _attachmentLabel;
		private readonly ListView _fileView;
		private readonly StackLayout _fileViewLayout;

		private readonly Grid _mainLayout;
		/// <summary>
		/// Grid wrapping the WebView; its bottom margin depends on whether the page was built with
		/// attachments.
		/// </summary>
		private readonly Grid stackLayout;
		/// <summary>
		/// Initial page content; on Android, SizeChanged replaces it with the bare main grid unless
		/// the landscape height is under 500.
		/// </summary>
		private readonly ScrollView scrollView;

		/// <summary>
		/// Set by LoadData; the attachment tap handler reads its Key, so a tap before LoadData ends
		/// in that handler's catch.
		/// </summary>
		private Message _currentMessage;
		private readonly IProgressDialog _loadingDialog;
		/// <summary>
		/// Not readonly: the attachment handler swaps in a new source after a cancelled or empty
		/// download.
		/// </summary>
		private CancellationTokenSource _downloadCancellationTokenSource;

		/// <summary>
		/// hasAttachment only shapes the layout, choosing the content margin and whether the
		/// attachment row is added; the list itself stays hidden until LoadData sees a message with
		/// attachments.
		/// </summary>
		public MessageDetailPage(bool hasAttachment)
		{
			Title = AppResources.Message;

			StyleId = "message_page_detail";
			AutomationId = "message_page_detail";
			this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

			string xaml = @"<WebView StyleId=""message_page_detail_content"" AutomationId=""message_page_detail_content"" Margin=""10, 0, 10, 0"" BackgroundColor=""Transparent"" MinimumHeightRequest=""100"" Source=""""/>";
			// LoadFromXaml applies the XAML attributes to this existing instance, so the
			// initializer's options and the XAML margin, minimum height and empty source all end
			// up on the same WebView.
			_contentWebView = new WebView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			}.LoadFromXaml(xaml);

			// Set after the XAML, this themed colour replaces the transparent background the XAML
			// gave.
			_contentWebView.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
			_contentWebView.Navigating += (s, e) =>
				{
					// Links starting with https open outside the app and the WebView's own
					// navigation is cancelled, so the message stays on screen; any other URL,
					// including the initial HTML load, navigates normally.
					if (e.Url.StartsWith("https"))
					{
						try
						{
							Launcher.OpenAsync(new Uri(e.Url));
						}
						catch (Exception ex)
						{
							// A malformed URL makes the Uri constructor throw; it is reported to
							// App Center instead of breaking the handler.
							Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
						}
						// Cancelled even when opening failed, so the WebView never leaves the
						// message.
						e.Cancel = true;
					}				
				};


			_subjectLabel = new Label
			{
				StyleId = "message_page_detail_subject",
				AutomationId = "message_page_detail_subject",
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Margin = new Thickness(0, 0, 0, 10),
				MaxLines = 2,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			_subjectLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			_fromImage = new SfAvatarView
			{
				StyleId = "message_page_detail_from_image",
				AutomationId = "message_page_detail_from_image",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent,
				BorderWidth = 1,
				WidthRequest = 50,
				HeightRequest = 50,
				CornerRadius = 25,
			};
			_fromImage.SetAppThemeColor(SfAvatarView.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));


			_fromLabel = new Label
			{
				StyleId = "message_page_detail_from",
				AutomationId = "message_page_detail_from",
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			_fromLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));


			_dateLabel = new Label
			{
				StyleId = "message_page_detail_data",
				AutomationId = "message_page_detail_data",
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			_dateLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel3), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel3));

			var horizontalLayout = new Grid
			{
				ColumnDefinitions =
					{
						new ColumnDefinition{ Width = GridLength.Auto },
						new ColumnDefinition{ Width = GridLength.Auto }
					}
			};

			var verticalLayout = new Grid
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 0, 0, 0),
				RowDefinitions =
					{
						new RowDefinition{ Height = GridLength.Auto },
						new RowDefinition{ Height = GridLength.Auto }
					}
			};

			verticalLayout.Children.Add(_fromLabel, 0, 0);
			verticalLayout.Children.Add(_dateLabel, 0, 1);

			horizontalLayout.Children.Add(_fromImage, 0, 0);
			horizontalLayout.Children.Add(verticalLayout, 1, 0);

			var headerLayout = new Grid
			{
				StyleId = "message_page_detail_title",
				AutomationId = "message_page_detail_title",
				Margin = new Thickness(10, 10, 10, 5),
				Padding = new Thickness(Register.GlobalPadding * 2, Register.GlobalPadding, Register.GlobalPadding * 2, Register.GlobalPadding * 2),
				VerticalOptions = LayoutOptions.Start,
				RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
			};
			headerLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			headerLayout.Children.Add(_subjectLabel, 0, 0);
			headerLayout.Children.Add(horizontalLayout, 0, 1);

			this._fileView = new ListView
			{
				StyleId = "message_page_detail_file",
				AutomationId = "message_page_detail_file",
				ItemTemplate = new DataTemplate(typeof(CustomMessageAttachmentCell)),
				IsVisible = false,
				HasUnevenRows = false,
				SeparatorColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
			};

			//Dynamic row height according to the device FontSize
			var styleSize = DependencyService.Get<IDeviceSettings>().SizeCategory();
			// Example: size category 6 gives 35 + 2 * 8 = 51; every category of 4 or below gives
			// 35.
			this._fileView.RowHeight = 35 + Math.Max((styleSize - 4), 0) * 8;

			_attachmentLabel = new Label
			{
				StyleId = "message_page_detail_header",
				AutomationId = "message_page_detail_header",
				Text = AppResources.messages_attachments,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				Margin =new Thickness(0,0,0,5),
				IsVisible = false
			};
			_attachmentLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

			_fileView.ItemTapped += FileView_ItemTapped;

			this._fileViewLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(10, 0, 10, 18),
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(Register.GlobalPadding*2, 10, Register.GlobalPadding * 2, Register.GlobalPadding),
				Children =
				{
					this._attachmentLabel,
					this._fileView
				}
			};

			this.stackLayout = new Grid
			{
				Padding = new Thickness(Register.GlobalPadding, 20, 5, Register.GlobalPadding),
			};
			stackLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

			
			// With the attachment area below, the content keeps a bottom margin of 5; without it,
			// 10.
			if (hasAttachment)
				stackLayout.Margin = new Thickness(10, 0, 10, 5);
			else
				stackLayout.Margin = new Thickness(10, 0, 10, 10);
			stackLayout.Children.Add(_contentWebView);

			// Rows: header sized to content, message body taking the remaining height, attachment
			// area sized to content; the third row stays empty without attachments.
			this._mainLayout = new Grid
			{
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Auto }
				},
			};
			_mainLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

			this._mainLayout.Children.Add(headerLayout, 0, 0);

			this._mainLayout.Children.Add(stackLayout, 0, 1);

			if (hasAttachment)
				this._mainLayout.Children.Add(_fileViewLayout, 0, 2);


			scrollView = new ScrollView
			{
				Content = _mainLayout
			};

			this.Content = scrollView;
			// Re-evaluated on every size change, which includes rotation.
			base.SizeChanged += MessageDetailPage_SizeChanged;

			this._downloadCancellationTokenSource = new CancellationTokenSource();
			// Created once and reused for each download; it is not shown automatically, shows no
			// percentage, and its title is filled in per file.
			var progressDialogConfig = new ProgressDialogConfig()
										.SetTitle("...")
										.SetIsDeterministic(false)
										.SetAutoShow(false)
										.SetCancel(AppResources.cancel_download, () => this._downloadCancellationTokenSource.Cancel())
										.SetMaskType(MaskType.None);

			this._loadingDialog = UserDialogs.Instance.Progress(progressDialogConfig);
		}

		private void MessageDetailPage_SizeChanged(object sender, EventArgs e)
		{
			// On iOS landscape, frameless phones get a left padding of 33; other landscape iOS
			// devices keep whatever padding they already had, and portrait resets it to zero.
			if (Device.RuntimePlatform == "iOS")
			{
				if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
				{
					if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
					{
						_mainLayout.Padding = new Thickness(33, 0, 0, 0);
					}
				}
				else
				{
					_mainLayout.Padding = new Thickness(0, 0, 0, 0);
				}
			}

			if (Device.RuntimePlatform == "Android")
			{
				if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
				{
					// Short landscape Android screens get a fixed 500-high grid inside the scroll
					// view so the body row is not squeezed; returning here skips the reset below.
					if (Application.Current.MainPage.Height < 500)
					{
						_mainLayout.HeightRequest = 500;
						this.Content = scrollView;
						return;
					}
				}
			}


			if (Device.RuntimePlatform == "Android")
			{
				// -1 clears the height request, and the grid replaces the scroll view as page
				// content so its Star row fills the screen.
				_mainLayout.HeightRequest = -1;
				this.Content = _mainLayout;
			}

		}

		/// <summary>
		/// async void: runs in the background after LoadData returns, and any failure ends in the
		/// catch below.
		/// </summary>
		private async void LoadImage(Guid? id)
		{
			byte[] imageSource;
			try
			{
				imageSource = await DataUiManager.Instance.LoadContactProfileImage(id);
				// Only an array longer than one byte counts as an image; null, empty or one-byte
				// results fall back to initials.
				if (imageSource != null && imageSource.Length != 1 && imageSource.Length != 0)
				{
					_fromImage.BorderWidth = 0;
					_fromImage.ContentType = ContentType.Custom;
					// The factory opens a new MemoryStream over the same bytes each time the image
					// source reads it.
					_fromImage.ImageSource = ImageSource.FromStream(() => new MemoryStream(imageSource));

				}
				else
				{
					_fromImage.ContentType = ContentType.Default;
					// Initials come from the sender text, which LoadData sets before calling this:
					// the first character, plus the first character after the last space. "Jane
					// Doe" gives "JD" and "Jane" gives "J". Empty or null text, or text ending in
					// a space, throws and lands in the catch.
					var initial = _fromLabel.Text.Substring(0, 1);
					if (_fromLabel.Text.LastIndexOf(" ") != -1)
					{
						_fromImage.InitialsType = InitialsType.DoubleCharacter;
						initial += _fromLabel.Text.Substring(_fromLabel.Text.LastIndexOf(" ") + 1, 1);
					}
					else
					{
						_fromImage.InitialsType = InitialsType.SingleCharacter;
					}
					_fromImage.SetAppThemeColor(SfAvatarView.InitialsColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
					_fromImage.FontFamily = null;
					_fromImage.AvatarName = initial;

				}

			}
			catch (Exception)
			{
				// Any failure leaves the avatar in custom mode with whatever image it already had.
				_fromImage.ContentType = ContentType.Custom;
			}
		}

		#region Attachment Handling

		/// <summary>
		/// Event handlers are async void, so exceptions from the download are caught here and sent
		/// to App Center rather than escaping.
		/// </summary>
		private async void FileView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				if (e == null) return; // has been set to null, do not 'process' tapped event
				((ListView)sender).SelectedItem = null; // de-select the row
				if (e.Item is MessageAttachment messageAttachment)
				{
					await HandleMessageAttachment(_currentMessage.Key, messageAttachment);
				}
			}
			catch (Exception ex)
			{
			Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			}
		}

		private async Task HandleMessageAttachment(string messageId, MessageAttachment messageAttachment)
		{
			try
			{
				// Storage permission is checked first and requested through the helper only when
				// not yet granted; if it is still not granted, the tap does nothing and no dialog
				// appears.
				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				if (status != PermissionStatus.Granted)
				{
					status = await PermissionHelper.CheckPermissions(Permission.Storage);
				}

				if (status == PermissionStatus.Granted)
				{
					this._loadingDialog.Title = string.Format(AppResources.is_downloading, messageAttachment.Name);
					this.ShowLoadingDialog();

					// The page-wide token is passed, so the dialog's cancel button reaches this
					// download.
					var filePath = await DataManagerComp.Instance.DownloadAttachmentAsync(messageId, messageAttachment, this._downloadCancellationTokenSource.Token);
					if (!string.IsNullOrEmpty(filePath))
					{
						// A non-empty path goes to the platform viewer together with the localized
						// open_file_with text.
						DependencyService.Get<IDocumentViewer>().ShowDocumentFile(filePath, AppResources.open_file_with);
					}
					else
					{
						// An empty path is taken to mean the download was cancelled or gave
						// nothing. The token source is replaced because the dialog's Cancel button
						// may have cancelled the old one, and a cancelled token would abort every
						// later download at once. The dialog's cancel action always cancels the
						// current source.
						this._downloadCancellationTokenSource = new CancellationTokenSource();
					}

					// The dialog is hidden here on the normal path, and in the catch below when
					// the download or the viewer throws.
					this._loadingDialog.Title = "";
					this.ShowLoadingDialog(false);
				}
			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				// The source is replaced only when it has been cancelled; a failure without
				// cancellation keeps it for later downloads.
				if (this._downloadCancellationTokenSource.IsCancellationRequested)
				{
					this._downloadCancellationTokenSource = new CancellationTokenSource();
				}
				this._loadingDialog.Title = "";
				this.ShowLoadingDialog(false);
			}
		}

		/// <summary>
		/// Both showing and hiding go through this check, which skips them when no dialog exists.
		/// </summary>
		private void ShowLoadingDialog(bool show = true)
		{
			if (this._loadingDialog != null)
			{
				if (show)
				{
					this._loadingDialog.Show();
				}
				else
				{
					this._loadingDialog.Hide();
				}
			}
		}

		#endregion

		/// <summary>
		/// The flag is set before the server call, so the message counts as read at once. A thrown
		/// call reverts it to false, while a false result leaves it true. ConfigureAwait(false)
		/// lets the continuation run off the UI thread.
		/// </summary>
		private static async void MarkAsRead(Message message)
		{
			message.IsRead = true;
			try
			{
				var result = await DataUiManager.Instance.ChangeMessageReadStatus(message.Key, true).
					ConfigureAwait(false);

				if (result)
					message.IsRead = true;
			}
			catch (Exception)
			{
				message.IsRead = false;
			}

		}

		/// <summary>
		/// Must be called after construction to fill the page; it always returns true.
		/// </summary>
		public bool LoadData(Message message)
		{
			_currentMessage = message;
			// Not awaited: marking read and the avatar load below run in the background while the
			// page is filled.
			MarkAsRead(message);

			var assembly = typeof(App).GetTypeInfo().Assembly;

			// The HTML template is chosen by the theme at load time; a later theme switch does not
			// reload it.
			var stream = App.OSAppTheme == OSAppTheme.Dark ? assembly.GetManifestResourceStream("AppTrainer.Html.Message_dark.html")
                : assembly.GetManifestResourceStream("AppTrainer.Html.Message_light.html");

            var text = string.Empty;
			using (var reader = new System.IO.StreamReader(stream))
			{
				text = reader.ReadToEnd();
			}

			if (!string.IsNullOrEmpty(message.Content))
			{
				// The template's {0} receives the converted body, so any other braces in the HTML
				// must be doubled for string.Format. Null or empty content becomes an empty body.
				text = string.Format(text, StringHelper.ConvertTextToHtml(message.Content));
			}
			else
			{
				text = string.Format(text, StringHelper.ConvertTextToHtml(string.Empty));
			}

			var federatedSource = new HtmlWebViewSource
			{
				BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
				Html = text
			};

			_contentWebView.Source = federatedSource;



			_subjectLabel.Text = message.Subject;
			_fromLabel.Text = message.Sender;
			LoadImage(message.SenderId);

			if (message.HasAttachment)
			{
				this._fileViewLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

				// The list shows at most three 35-high rows and scrolls beyond that: 2 attachments
				// give 70, and 5 give 105.
				if (message.Attachments.Count>3)
				{
					_fileView.HeightRequest = 105;
				}
				else
				{
					_fileView.HeightRequest = message.Attachments.Count * 35;
				}

				_fileView.ItemsSource = message.Attachments;
				_fileView.IsVisible = true;
				_attachmentLabel.IsVisible = true;
			}

			// A time of exactly midnight is treated as a date without a time, so only the
			// culture's short date shows; 14:05 gives the message_date_label text filled with the
			// short date and "14:05".
			if (message.CreationDate.Hour == 0 && message.CreationDate.Minute == 0)
			{
				_dateLabel.Text = message.CreationDate.ToString("d", Thread.CurrentThread.CurrentCulture);
			}
			else
			{
				_dateLabel.Text = string.Format(AppResources.message_date_label, message.CreationDate.ToString("d", Thread.CurrentThread.CurrentCulture), message.CreationDate.ToString("HH:mm"));
			}
			return true;
		}
	}
}
