/*
 * A Xamarin.Forms page that shows the current profile picture, or a "no picture" label, and lets
 * the user delete it, take a new photo or pick one from the gallery. Setup stacks the label and
 * the avatar in the same grid cell and shows one of them, based on the length of DataUiManager's
 * ProfileImage bytes. The pencil button opens an action sheet. The take and pick paths check and
 * request permissions, show the shared progress dialog, and push ProfileImageEditorPage with the
 * chosen file. Deleting calls DataUiManager, then pops the page. A "ProfileImageChanged"
 * subscription made in the constructor swaps the avatar and label when new bytes arrive.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AppTrainer.Controls;
using AppTrainer.DataController;
using AppTrainer.Elements;
using AppTrainer.Elements.Buttons;
using AppTrainer.Localization;
using AppTrainer.Pages.Profile;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppTrainer.Pages {
	public class ProfileImagePage : ContentPage {
		/// <summary>
		/// Shared by DeleteImage, TakeImage and PickImage; each call replaces it with a new dialog,
		/// so Hide only reaches the one created most recently.
		/// </summary>
		IProgressDialog profileImageWaitingDialog;

		private readonly bool isIOS;

		readonly ImageSource image;

		Syncfusion.XForms.AvatarView.SfAvatarView profileImage;
		Label noImageLabel;
		Grid content;
		public ProfileImagePage(ImageSource source) {
			StyleId = "profile_image_page";
			AutomationId = StyleId;
			Title = AppResources.change_profile_image;
			this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
			NavigationPage.SetBackButtonTitle(this, "");

			// Decides whether the action sheet gets a title and whether camera or photos
			// permission is required; on other platforms only storage permission gates the flows.
			isIOS = Device.RuntimePlatform == Device.iOS ? true : false;

			image = source;

			this.Setup();

			// Subscribed after Setup, so profileImage and noImageLabel already exist when
			// OnProfileImageChanged runs.
			MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "ProfileImageChanged", OnProfileImageChanged);
		}

		void Setup() {
			// Row 0 takes the remaining height for the picture or label, and row 1 is a fixed 40
			// units for the edit button.
			content = new Grid {
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = 40 }
				},
				Padding = new Thickness(10, 0, 10, 20)
			};


			noImageLabel = new Label {
				StyleId = "profile_image_label",
				AutomationId = StyleId,
				Text = AppResources.NoProfilePicture,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			noImageLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel1), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel1));

			profileImage = new Syncfusion.XForms.AvatarView.SfAvatarView {
				StyleId = "profile_image",
				AutomationId = StyleId,
				BorderColor = Color.Transparent,
				BorderWidth = 0,
				HeightRequest = 300,
				WidthRequest = 300,

				CornerRadius = 150,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				ContentType = Syncfusion.XForms.AvatarView.ContentType.Image,
				ImageSource = image
			};
			profileImage.SetAppThemeColor(Syncfusion.XForms.AvatarView.SfAvatarView.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel3), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

			var ChangeImageButton = new eSDefaultIconButton {
				TransparentBackground = true,
				HasBorder = false,
				ImageSourceLightMode = Register.IconPencil,
				ImageSourceDarkMode = Register.IconPencil,
				HorizontalOptions = LayoutOptions.Center,
				Command = new Command(() => { ButtonClicked(); })
			};

			// The label and avatar share cell (0,0); the visibility flags below and in
			// OnProfileImageChanged keep only one of them shown.
			content.Children.Add(noImageLabel, 0, 0);
			content.Children.Add(profileImage, 0, 0);

			// A byte array of length 0 or 1 counts as "no image". OnProfileImageChanged uses the
			// same rule (more than one byte shows the picture).
			if (DataUiManager.Instance.ProfileImage.Length == 1 || DataUiManager.Instance.ProfileImage.Length == 0) {
				noImageLabel.IsVisible = true;
				profileImage.IsVisible = false;
			}
			else {
				noImageLabel.IsVisible = false;
				profileImage.IsVisible = true;
			}

			content.Children.Add(ChangeImageButton, 0, 1);

			var scrollview = new ScrollView { Content = content };

			Content = scrollview;
		}

		async void ButtonClicked() {
			try {
				
				var changed = false;

				// The action sheet returns the text of the tapped button. Cancel or dismissing
				// matches none of the branches, so changed stays false.
				var action = await DisplayActionSheet(isIOS ? null : AppResources.EditImage, AppResources.Cancel, AppResources.DeleteImage, AppResources.TakeImage, AppResources.SelectImage);

				if (action == AppResources.DeleteImage) {
					changed = await DeleteImage();
				}
				else if (action == AppResources.TakeImage) {
					changed = await TakeImage();
				}
				else if (action == AppResources.SelectImage) {
					changed = await PickImage();	
				}

				// Only a successful delete shows the alert and leaves the page. Take and pick
				// return true after pushing the editor, so this page stays underneath it.
				if (changed && action == AppResources.DeleteImage) {
					await DisplayAlert(AppResources.change_successful, AppResources.ImageDeletedContent, AppResources.Ok);
					// Awaited before PopAsync, so the load call finishes before the page is
					// removed.
					await DataUiManager.Instance.LoadProfileImage(true);
					await Navigation.PopAsync();
				}
			}
			catch (Exception ex) { Crashes.TrackError(ex); }
		}

		async Task<bool> DeleteImage() {
			ProgressDialogConfig config = new ProgressDialogConfig()
				.SetTitle(AppResources.NoticeDeletingImage)
				.SetIsDeterministic(false)
				.SetAutoShow(false)
				.SetMaskType(MaskType.None);
			// AutoShow is off, so the dialog appears only through the explicit Show call.
			profileImageWaitingDialog = UserDialogs.Instance.Progress(config);
			profileImageWaitingDialog.Show();

			var success = await DataUiManager.Instance.DeleteProfileImage();

			profileImageWaitingDialog.Hide();

			return success;
		}

		async Task<bool> TakeImage() {
			ProgressDialogConfig config = new ProgressDialogConfig()
					.SetTitle(AppResources.notice_loading_image)
					.SetIsDeterministic(false)
					.SetAutoShow(false)
					.SetMaskType(MaskType.None);
			profileImageWaitingDialog = UserDialogs.Instance.Progress(config);
			profileImageWaitingDialog.Show();

			var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
			var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
			// A request is made only when a required permission is missing. For example, on
			// Android with storage granted and camera denied, nothing is requested and the flow
			// continues.
			if ((isIOS && cameraStatus != PermissionStatus.Granted) || storageStatus != PermissionStatus.Granted) {
				var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);

				cameraStatus = results[Permission.Camera];
				storageStatus = results[Permission.Storage];
			}

			if ((isIOS ? cameraStatus == PermissionStatus.Granted : true) && storageStatus == PermissionStatus.Granted) {
				// On iOS the dialog is hidden while the camera UI is up and shown again
				// afterwards.
				if (isIOS) {
					profileImageWaitingDialog.Hide();
				}

				MediaFile file;
				try {
					file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions {
						PhotoSize = Plugin.Media.Abstractions.PhotoSize.Full,
						Directory = "ProfileImages",
						Name = "ProfileImage.png",
						SaveToAlbum = false,
						DefaultCamera = CameraDevice.Rear,
						CompressionQuality = 100,
						AllowCropping = true
					});
				}
				catch (Exception) {
					// Hides the dialog before rethrowing to ButtonClicked, so the spinner does not
					// stay on screen.
					profileImageWaitingDialog.Hide();
					throw;
				}

				if (isIOS) {
					profileImageWaitingDialog.Show();
				}

				// A null file from the camera is treated as a cancel and reported as no change.
				if (file == null) {
					profileImageWaitingDialog.Hide();
					return false;
				}

				// The dialog is hidden only after the editor page has been pushed.
				await Navigation.PushAsync(new ProfileImageEditorPage(file));
				profileImageWaitingDialog.Hide();
				return true;
			}
			else {
				profileImageWaitingDialog.Hide();
				// DisplayAlert returns true for Ok, which just returns. The settings button
				// returns false, which falls through to open the app settings; both paths report
				// no change.
				if (await DisplayAlert(AppResources.NoCameraHeader, AppResources.NoCameraContent, AppResources.Ok, AppResources.settings)) {
					return false;
				}

				CrossPermissions.Current.OpenAppSettings();
				return false;
			}
		}

		async Task<bool> PickImage() {
			ProgressDialogConfig config = new ProgressDialogConfig()
					.SetTitle(AppResources.notice_loading_image)
					.SetIsDeterministic(false)
					.SetAutoShow(false)
					.SetMaskType(MaskType.None);
			profileImageWaitingDialog = UserDialogs.Instance.Progress(config);
			profileImageWaitingDialog.Show();

			// Both statuses are checked, but the branches below need photos only on iOS and
			// storage only on other platforms.
			var mediaStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
			var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
			if ((isIOS && mediaStatus != PermissionStatus.Granted) || storageStatus != PermissionStatus.Granted) {
				var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos, Permission.Storage);

				mediaStatus = results[Permission.Photos];
				storageStatus = results[Permission.Storage];
			}

			if (isIOS ? mediaStatus == PermissionStatus.Granted : true) {
				// On iOS this condition is always true, so storage status does not matter there.
				if (!isIOS ? storageStatus == PermissionStatus.Granted : true) {
					try {
						if (isIOS) {
							profileImageWaitingDialog.Hide();
						}

						var file = await CrossMedia.Current.PickPhotoAsync();

						if (isIOS) {
							profileImageWaitingDialog.Show();
						}

						if (file == null) {
							profileImageWaitingDialog.Hide();
							return false;
						}

						await Navigation.PushAsync(new ProfileImageEditorPage(file));
						profileImageWaitingDialog.Hide();
						return true;
					}
					catch (Exception) {
						profileImageWaitingDialog.Hide();
						return false;
					}
				}
				else {
					// Storage was denied on a non-iOS device; the handling matches the outer else
					// branch below.
					profileImageWaitingDialog.Hide();
					if(await DisplayAlert(AppResources.NoPickerHeader, AppResources.NoPickerContent, AppResources.Ok, AppResources.settings)) {
						return false;
					}

					CrossPermissions.Current.OpenAppSettings();
					return false;
				}
			}
			else {
				profileImageWaitingDialog.Hide();
				if (await DisplayAlert(AppResources.NoPickerHeader, AppResources.NoPickerContent, AppResources.Ok, AppResources.settings)) {
					return false;
				}

				CrossPermissions.Current.OpenAppSettings();

				return false;
			}
		}

		protected override void OnDisappearing() {
		}

		protected override void OnAppearing() {
			// When the page reappears with exactly four pages on the stack, it pops itself; any
			// other count leaves it in place. The returned task is not awaited.
			if (Navigation.NavigationStack.Count == 4)
				Navigation.PopAsync();
		}

		void OnProfileImageChanged(object sender, DataReceivedEventArgs args) {
			// Only messages with IsComplete false are handled. Data must be a byte array, or the
			// cast throws.
			if (!args.IsComplete) {
				// Uses the same threshold as Setup. The byte count comes from args.Data, but the
				// displayed image is read from DataUiManager.Instance.ProfileImage.
				if (((Byte[])args.Data).Length > 1) {
					// The UI changes are marshalled onto the main thread, since the message may be
					// sent from another thread.
					Device.BeginInvokeOnMainThread(() => {
						// The FromStream factory builds a new MemoryStream each time the image
						// source is loaded.
						profileImage.ImageSource = ImageSource.FromStream(() => new MemoryStream(DataUiManager.Instance.ProfileImage));

						noImageLabel.IsVisible = false;
						profileImage.IsVisible = true;
					});
				}
				else {
					Device.BeginInvokeOnMainThread(() => {
						// The placeholder is set even though the avatar is hidden, so it shows if
						// the avatar is made visible again before new bytes arrive.
						profileImage.ImageSource = Register.ImagePlaceholder;

						noImageLabel.IsVisible = true;
						profileImage.IsVisible = false;
					});
				}
			}
		}
	}
}
