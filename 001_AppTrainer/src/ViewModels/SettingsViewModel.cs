/*
 * Exposes stored settings to bindings. The version strings are read-only views over a stored value
 * and a platform service, while the cleanup flag and the day count read and write Helpers.Settings
 * directly. Both setters return early, with no notification, when the stored value is unchanged.
 * Changing the cleanup flag also refreshes the text color bound to it.
 */
namespace AppTrainer.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public string ApiVersionString
        {
            get
            {
                // Only a four-digit value is formatted: 1234 becomes "2012/34". Any other length,
                // such as 123 or 12345, yields "0".
                var stringVersion = Helpers.Settings.CurrentApiVersion.ToString();
                if (stringVersion.Length == 4)
                {
                    return "20" + stringVersion.Substring(0, 2) + "/" + stringVersion.Substring(2, 2);
                }
                return "0";
            }
        }

        public string AppVersionString
        {
            get
            {
                Interfaces.ISystemInformation systemInformation = Xamarin.Forms.DependencyService.Get<Interfaces.ISystemInformation>();
                return systemInformation.VersionName + " (" + systemInformation.VersionCode + ")";
            }
        }

        public bool AutomaticDataCleanup
        {
            get
            {
                return Helpers.Settings.AutomaticDataCleanup;
            }
            set
            {
                if (Helpers.Settings.AutomaticDataCleanup == value)
                {
                    return;
                }
                Helpers.Settings.AutomaticDataCleanup = value;
                // Assigning the color only triggers its setter's notification. The assigned value
                // is discarded, and the getter recomputes the same color from the flag just
                // stored.
                if (AutomaticDataCleanup)
                {
                    AutomaticDataCleanupTextColor = App.OSAppTheme == Xamarin.Forms.OSAppTheme.Dark ? Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary) : Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary);
                }
                else
                {
                    AutomaticDataCleanupTextColor = App.OSAppTheme == Xamarin.Forms.OSAppTheme.Dark ? Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel4) : Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel4);
                }
                OnPropertyChanged();
            }
        }

        public int AutomaticDataCleanupAfterDays
        {
            get
            {
                return Helpers.Settings.AutomaticDataCleanupAfterDays;
            }
            set
            {
                // This unchanged check compares the raw value before clamping, so setting 0 while
                // 1 is stored still stores 1 and notifies.
                if (Helpers.Settings.AutomaticDataCleanupAfterDays == value)
                {
                    return;
                }
                // Values are clamped to 1 to 365: 400 stores 365, and -5 stores 1.
                if (value < 1)
                {
                    Helpers.Settings.AutomaticDataCleanupAfterDays = 1;
                }
                else if (value > 365)
                {
                    Helpers.Settings.AutomaticDataCleanupAfterDays = 365;
                }
                else
                {
                    Helpers.Settings.AutomaticDataCleanupAfterDays = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read from the stored flag and the current theme: when enabled it is the
        /// primary text color, when disabled the grey level 4 color. The setter ignores its value
        /// and only raises a notification.
        /// </summary>
        public Xamarin.Forms.Color AutomaticDataCleanupTextColor
        {
            get
            {
                if (AutomaticDataCleanup)
                {
                    return App.OSAppTheme == Xamarin.Forms.OSAppTheme.Dark ? Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary) : Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary);
                }
                else
                {
                    return App.OSAppTheme == Xamarin.Forms.OSAppTheme.Dark ? Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel4) : Xamarin.Forms.Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel4);
                }
            }
            set
            {
                OnPropertyChanged();
            }
        }
    }
}
