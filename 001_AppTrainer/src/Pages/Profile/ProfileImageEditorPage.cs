/*
 * Shows an image editor loaded from the caller's stream, styled with the app's light and dark
 * background and text colours, with the text, shape and path tools hidden. When the user saves,
 * the editor's own save is cancelled. The edited image is instead scaled so its longer side is
 * 1000 pixels, re-encoded and uploaded as a byte array. After the result is shown, and on success
 * the profile image reloaded, the page pops itself. Exceptions in the save handler go to App
 * Center Crashes.
 */
using System;
using System.IO;
using Acr.UserDialogs;
using AppTrainer;
using AppTrainer.Localization;
using Microsoft.AppCenter.Crashes;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;

namespace AppTrainer.Pages.Profile {
	public class ProfileImageEditorPage : ContentPage {

		/// <summary>
		/// Kept for the page's life because the image source opens it through a factory when the
		/// editor loads the image.
		/// </summary>
		private readonly Stream inputStream;


		public ProfileImageEditorPage(Stream stream) {
			inputStream = stream;
			Setup();
		}

		public ProfileImageEditorPage(MediaFile file) {
			inputStream = file.GetStream();
			Setup();
		}

		private void Setup() {
			Title = AppResources.change_profile_image;

			this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));

			if (Device.RuntimePlatform == Device.iOS && DependencyService.Get<Interfaces.IDeviceSettings>().Frameless()) {
				Padding = new Thickness(0, 0, 0, 2 * VOs.Register.GlobalPadding);
			}

			// The factory returns the same stream instance every time it is called.
			ImageSource imageSource = ImageSource.FromStream(() => inputStream);

			SfImageEditor editor = new SfImageEditor {
				StyleId = "profile_image_editor",
				AutomationId = "profile_image_editor",
				Source = imageSource
			};

			editor.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
			editor.SetToolbarItemVisibility("text, shape, path", false);
			editor.ToolbarSettings.SetAppThemeColor(ToolbarSettings.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
			editor.ToolbarSettings.SetAppThemeColor(ToolbarSettings.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
			editor.ToolbarSettings.SetAppThemeColor(ToolbarSettings.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
			editor.ImageSaving += Editor_ImageSaving;

			Content = editor;
		}


		private async void Editor_ImageSaving(object sender, ImageSavingEventArgs args) {
			try {
				// Cancelling stops the editor's built-in save, so this handler does the upload
				// itself.
				args.Cancel = true;

				ProgressDialogConfig dialogConfig = new ProgressDialogConfig().SetTitle(AppResources.NoticeUploadingImage).SetIsDeterministic(false).SetAutoShow(false).SetMaskType(MaskType.None);
				// Because auto-show is off, the dialog appears only on the explicit Show call
				// below.
				Acr.UserDialogs.IProgressDialog profileImageWaitingDialog = Acr.UserDialogs.UserDialogs.Instance.Progress(dialogConfig);
				profileImageWaitingDialog.Show();

				if (args.Stream != null) {
					SKBitmap skBitmap = SKBitmap.Decode(args.Stream);

					// A 4000×3000 image gives min(0.25, 0.333) = 0.25, so 1000×750. A 500×400
					// image gives min(2, 2.5) = 2, so it is enlarged to 1000×800.
					float scale = Math.Min(1000f / skBitmap.Width, 1000f / skBitmap.Height);

					// Each side is the scaled length, so the target size keeps the image's ratio.
					SKPointI destinationSize = new SKPointI(Convert.ToInt32(scale * skBitmap.Width), Convert.ToInt32(scale * skBitmap.Height));

					SKImageInfo info = new SKImageInfo(destinationSize.X, destinationSize.Y);

					SKBitmap resizedImage = skBitmap.Resize(info, SKFilterQuality.High);

					SKImage image = SKImage.FromBitmap(resizedImage);
					// With no arguments SkiaSharp encodes as PNG.
					SKData encodedData = image.Encode();

					Stream stream = encodedData.AsStream();

					byte[] data = null;

					// Only the reader's BaseStream is used, to copy the encoded bytes into an
					// array.
					using(StreamReader reader = new StreamReader(stream)) {
						using(MemoryStream memoryStream = new MemoryStream()) {
							reader.BaseStream.CopyTo(memoryStream);
							data = memoryStream.ToArray();
						}
					}

					bool success = await DataController.DataUiManager.Instance.SendProfileImage(data);
					// Hidden only after the awaited upload, so the spinner covers the whole
					// transfer.
					profileImageWaitingDialog.Hide();

					if(success) {
						await DisplayAlert(AppResources.change_successful, AppResources.ImageSavedContent, AppResources.Ok);
						await DataController.DataUiManager.Instance.LoadProfileImage(true);
					} else {
						await DisplayAlert(AppResources.change_not_possible, AppResources.ImageSavedErrorContent, AppResources.Ok);
					}
				}

				// Also reached when the editor gave no stream, so the page closes with no upload
				// and no alert.
				await Navigation.PopAsync();
			} catch (Exception e) {
				// A failure before the pop leaves the page open, and nothing is shown to the user.
				Crashes.TrackError(e);
			}
		}
	}
}
