/*
 * Boots the cross-platform app. The constructor registers the Syncfusion license, loads the JSON
 * configuration into the static AppConfiguration, and records the system theme. It then adds a
 * button style, starts App Center analytics and crash reporting, and shows the login page. Each
 * SwitchTo method replaces MainPage with a fresh NavigationPage whose bar colors come from
 * AppConfiguration and OSAppTheme, so both statics must be set before any of them runs. OnStart
 * applies the device culture on iOS and Android, and OnResume refreshes the theme.
 */
using System.Globalization;

using Acr.UserDialogs;

using AppTrainer.Configuration;
using AppTrainer.Controls;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Pages;

using CarouselView.FormsPlugin.Abstractions;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using Syncfusion.Licensing;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System;

namespace AppTrainer
{
	/// <summary>
	/// The class holds a typeof reference to the Akavache SQLite blob cache type, and it carries
	/// the Preserve marker defined below.
	/// </summary>
	[Preserve]
	public static class LinkerPreserve
	{
		static LinkerPreserve() => throw new Exception(typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName);
	}

	/// <summary>
	/// Empty marker attribute with no members or arguments.
	/// </summary>
	public class PreserveAttribute : Attribute
	{
		public PreserveAttribute()
		{
		}
	}

	public class App : Application
	{
		/// <summary>
		/// Filled once in the constructor from the JSON config. App Center startup and every
		/// SwitchTo method read it, so it must be set before they run.
		/// </summary>
		public static AppConfiguration AppConfiguration;

		/// <summary>
		/// Snapshot of the system theme, taken at construction and again on resume; only pages
		/// built after a change pick up the new colors.
		/// </summary>
		public static OSAppTheme OSAppTheme;

		public App()
		{
			SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

			// Must run before App Center starts and before SwitchToLoginPage, because both read
			// this configuration.
			AppConfiguration = JsonConvert.DeserializeObject<AppConfiguration>(DependencyService.Get<IFileStorage>().ReadAsString("de.valdalor.app.trainer.config.json"));

			OSAppTheme = Application.Current.RequestedTheme;
			Style mainBodyStyle = new Style(typeof(Button))
			{
				Setters =
				{
					new Setter { Property = Button.TextColorProperty, Value = Color.Teal }
				}
			};

			Resources = new ResourceDictionary();
			// Keyed rather than implicit, so only views that refer to "buttonStyle" get teal text.
			Resources.Add("buttonStyle", mainBodyStyle);

			// Joins the two configured keys into a single secret of the form "android=A;ios=I".
			AppCenter.Start($"android={AppConfiguration.AppCenterKeys.Android};" +
				$"ios={AppConfiguration.AppCenterKeys.Ios}",
				typeof(Analytics), typeof(Crashes));

			SwitchToLoginPage();
		}

		/// <summary>
		/// Replaces the whole MainPage, so any earlier navigation stack is dropped. Bar colors use
		/// the dark palette only when OSAppTheme is Dark; Light and Unspecified both take the light
		/// palette.
		/// </summary>
		public void SwitchToAboutPage()
		{
			// MainPage must be converted to NavigationPage because ShellContent will not work with CarouselView
			var aboutPage = new AboutPage();
			MainPage = new NavigationPage(aboutPage)
			{
				Title = aboutPage.Title,
				IconImageSource = aboutPage.IconImageSource,
				BarTextColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary) : Color.FromHex(AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
				BarBackgroundColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor) : Color.FromHex(AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor)
			};
		}

		public void SwitchToLoginPage()
		{
			// MainPage must be converted to NavigationPage because ShellContent will not work with CarouselView
			var loginPage = new LoginPage();
			MainPage = new NavigationPage(loginPage)
			{
				Title = loginPage.Title,
				IconImageSource = loginPage.IconImageSource,
				BarTextColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary) : Color.FromHex(AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
				BarBackgroundColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor) : Color.FromHex(AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor)
			};
		}

		public void SwitchToMainPage()
		{
			// MainPage must be converted to NavigationPage because ShellContent will not work with CarouselView
			var mainPage = new MainPage();
			MainPage = new NavigationPage(mainPage)
			{
				Title = mainPage.Title,
				IconImageSource = mainPage.IconImageSource,
				BarTextColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary) : Color.FromHex(AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
				BarBackgroundColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor) : Color.FromHex(AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor)
			};
		}

		public void SwitchToChangePasswordPage()
		{
			// MainPage must be converted to NavigationPage because ShellContent will not work with CarouselView
			var changePasswordPage = new ChangePasswordPage(null);
			MainPage = new NavigationPage(changePasswordPage)
			{
				Title = changePasswordPage.Title,
				IconImageSource = changePasswordPage.IconImageSource,
				BarTextColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary) : Color.FromHex(AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
				BarBackgroundColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor) : Color.FromHex(AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor)
			};
		}

		public void SwitchToChangeMailPage()
		{
			// MainPage must be converted to NavigationPage because ShellContent will not work with CarouselView
			var changePasswordPage = new ChangeMailPage(null);
			MainPage = new NavigationPage(changePasswordPage)
			{
				Title = changePasswordPage.Title,
				IconImageSource = changePasswordPage.IconImageSource,
				BarTextColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary) : Color.FromHex(AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
				BarBackgroundColor = App.OSAppTheme == OSAppTheme.Dark ? Color.FromHex(AppConfiguration.AppStyle.DarkMode.Toolbar.StatusbarBackgroundColor) : Color.FromHex(AppConfiguration.AppStyle.LightMode.Toolbar.StatusbarBackgroundColor)
			};
		}

		protected override void OnStart()
		{
			// Returns early on any other platform, so the ILocale service is resolved only on iOS
			// and Android.
			if (Device.RuntimePlatform != Device.iOS && Device.RuntimePlatform != Device.Android)
			{
				return;
			}

			CultureInfo currentCultureInfo = DependencyService.Get<ILocale>().GetCurrentCultureInfo();
			// Localized string lookups through AppResources use the device culture from here on,
			// and the platform locale is then set to match.
			AppResources.Culture = currentCultureInfo;
			DependencyService.Get<ILocale>().SetLocale(currentCultureInfo);
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
			// Re-reads the system theme, which may have changed while the app was in the
			// background.
			OSAppTheme = Application.Current.RequestedTheme;
		}

		// Method to call OnResume if called from outside (it's protected if called OnResume is needed)
		public void SecondOnResume()
		{
			// Only OSAppTheme is refreshed; pages already on screen keep their bar colors until a
			// SwitchTo method builds a new one.
			this.OnResume();
		}
	}
}
