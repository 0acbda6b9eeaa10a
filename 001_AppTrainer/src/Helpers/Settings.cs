/*
 * Exposes a fixed set of user preferences as static properties persisted through the
 * Plugin.Settings store. Each getter reads its key and falls back to the matching default when
 * nothing is stored under it. Each setter writes the value under the same key, so later reads
 * return it, including after the app restarts. Callers only touch the properties; the keys and the
 * store stay private.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace AppTrainer.Helpers
{
    public static class Settings
    {
        const string AutomaticDataCleanupKey = "automaticdatacleanup";
        const string AutomaticDataCleanupAfterDaysKey = "automaticdatacleanupafterdays";
        /// <summary>
        /// These key strings are the stored identifiers; renaming one makes previously saved values
        /// unreachable, and the getter then returns its default again.
        /// </summary>
        const string CurrentApiVersionKey = "currentapiversionKey";
        const string PushBehaviorKey = "pushbehavior";
        const string RememberMeKey = "rememberMe";

        static readonly bool AutomaticDataCleanupDefault = true;
        /// <summary>
        /// Defaults apply only while a key is absent: cleanup on after 29 days, API version 0, push
        /// behavior on, remember-me off.
        /// </summary>
        static readonly int AutomaticDataCleanupAfterDaysDefault = 29;
        static readonly long CurrentApiVersionDefault = 0L;
        static readonly bool PushBehaviorDefault = true;
        static readonly bool RememberMeDefault = false;

        static ISettings AppSettings
        {
            get
            {
                // Resolved on every access rather than cached, so each property goes straight to
                // the current platform implementation.
                return CrossSettings.Current;
            }
        }

        public static long CurrentApiVersion
        {
            get
            {
                return AppSettings.GetValueOrDefault(CurrentApiVersionKey, CurrentApiVersionDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(CurrentApiVersionKey, value);
            }
        }

        public static bool AutomaticDataCleanup
        {
            get
            {
                return AppSettings.GetValueOrDefault(AutomaticDataCleanupKey, AutomaticDataCleanupDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(AutomaticDataCleanupKey, value);
            }
        }

        public static int AutomaticDataCleanupAfterDays
        {
            get
            {
                return AppSettings.GetValueOrDefault(AutomaticDataCleanupAfterDaysKey, AutomaticDataCleanupAfterDaysDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(AutomaticDataCleanupAfterDaysKey, value);
            }
        }

        public static bool PushBehavior  
        {
            get
            {
                return AppSettings.GetValueOrDefault(PushBehaviorKey, PushBehaviorDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(PushBehaviorKey, value);
            }
        }
        
        public static bool RememberMe
        {
            get
            {
                return AppSettings.GetValueOrDefault(RememberMeKey, RememberMeDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(RememberMeKey, value);
            }
        }
    }
}
