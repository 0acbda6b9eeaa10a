/*
 * Builds the main navigation menu from one of three label, icon and colour tables, chosen by the
 * push message type stored in settings. The three tables hold the same rows in the same order.
 * They differ only in which row gets the selected icon and the primary colour: Dashboard, Messages
 * or Updates. Rows at fixed positions are then dropped according to feature options, so up to six
 * entries are added. For example, "message" with the instructor option off and API version 2100
 * yields Dashboard, Messages (highlighted), Calendar and Updates.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;
using AppTrainer.VOs;
using AppTrainer.DataController;
using System.Collections.Generic;
using AppTrainer.Controls;
using System.Runtime.CompilerServices;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using AppTrainer.Helpers;
using AppTrainer.Localization;
using Syncfusion.ListView.XForms.Control;
using Newtonsoft.Json;
using Acr.UserDialogs;

namespace AppTrainer.Pages
{
    public class MenuList : ObservableCollection<menuEntries>, INotifyPropertyChanged
    {

        /// <summary>
        /// These static fields are computed once, at first use of the type, from the theme active
        /// at that moment.
        /// </summary>
        private static string unselectedEntryColor = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary : App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary;
        /// <summary>
        /// The highlighted entry uses the theme's primary colour instead of the standard text
        /// colour.
        /// </summary>
        private static string selectedEntryColor = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.DarkMode.Global.PrimaryColor : App.AppConfiguration.AppStyle.LightMode.Global.PrimaryColor;
        private static string unselectedDashboardIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Dashboard_Black.Name : App.AppConfiguration.AppStyle.Icons.Dashboard_Black.Name;
        private static string selectedDashboardIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Dashboard_Orange.Name : App.AppConfiguration.AppStyle.Icons.Dashboard_Orange.Name;
        private static string unselectedMessagesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Messages_Black.Name : App.AppConfiguration.AppStyle.Icons.Messages_Black.Name;
        private static string selectedMessagesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Messages_Orange.Name : App.AppConfiguration.AppStyle.Icons.Messages_Orange.Name;
        private static string calendarIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Calendar_Black.Name : App.AppConfiguration.AppStyle.Icons.Calendar_Black.Name;
        private static string instructordatesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.InstructorDates_Black.Name : App.AppConfiguration.AppStyle.Icons.InstructorDates_Black.Name;
        private static string recenteventsIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.UnconfirmedEvents_Black.Name : App.AppConfiguration.AppStyle.Icons.UnconfirmedEvents_Black.Name;
        private static string unselectedUpdatesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Updates_Black.Name : App.AppConfiguration.AppStyle.Icons.Updates_Black.Name;
        private static string selectedUpdatesIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Updates_Orange.Name : App.AppConfiguration.AppStyle.Icons.Updates_Orange.Name;

        /// <summary>
        /// This is the default table, with Dashboard highlighted; it is used when no recognised
        /// push type is stored.
        /// </summary>
        private readonly string[,] menuEntriesDashboard = {
            { AppResources.Dashboard, selectedDashboardIcon, selectedEntryColor },
            { AppResources.Messages, unselectedMessagesIcon, unselectedEntryColor },
            { AppResources.Calendar, calendarIcon, unselectedEntryColor },
            { AppResources.instructordates, instructordatesIcon, unselectedEntryColor },
            { AppResources.recent_events, recenteventsIcon, unselectedEntryColor },
            { AppResources.Updates, unselectedUpdatesIcon, unselectedEntryColor } };

        /// <summary>
        /// Only the Updates row is highlighted here; it is chosen for the "appointment" push type.
        /// </summary>
        private readonly string[,] menuEntriesUpdates = {
            { AppResources.Dashboard, unselectedDashboardIcon, unselectedEntryColor },
            { AppResources.Messages, unselectedMessagesIcon, unselectedEntryColor },
            { AppResources.Calendar, calendarIcon, unselectedEntryColor },
            { AppResources.instructordates, instructordatesIcon, unselectedEntryColor },
            { AppResources.recent_events, recenteventsIcon, unselectedEntryColor },
            { AppResources.Updates, selectedUpdatesIcon, selectedEntryColor } };

        /// <summary>
        /// Only the Messages row is highlighted here; it is chosen for the "message" push type.
        /// </summary>
        private readonly string[,] menuEntriesMessages = {
            { AppResources.Dashboard, unselectedDashboardIcon, unselectedEntryColor },
            { AppResources.Messages, selectedMessagesIcon, selectedEntryColor },
            { AppResources.Calendar, calendarIcon, unselectedEntryColor },
            { AppResources.instructordates, instructordatesIcon, unselectedEntryColor },
            { AppResources.recent_events, recenteventsIcon, unselectedEntryColor },
            { AppResources.Updates, unselectedUpdatesIcon, unselectedEntryColor } };

        public MenuList()
        {
            // "-1" is returned when nothing is stored, and it falls through to the Dashboard
            // table.
            string pushtype = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Register.PUSH_MESSAGE_TYPE, "-1");

            // Both parts must hold. With API version 2102 the recent events entry is hidden even
            // if the option is on.
            bool changeEventOption = Settings.CurrentApiVersion >= 2103 && DataUiManager.Instance.ChangeEventsOption;
            bool instructorHiddenOption = DataUiManager.Instance.InstructorCategoryOption;
            string[,] menuEntries;

            // The match is an exact, case-sensitive string compare, so any other value, including
            // null, selects the Dashboard table.
            switch (pushtype)
            {
                case "message":
                    menuEntries = menuEntriesMessages;
                    break;

                case "appointment":
                    menuEntries = menuEntriesUpdates;
                    break;

                default:
                    menuEntries = menuEntriesDashboard;
                    break;
            }

            for (int i = 0; i < menuEntries.GetLength(0); i++)
            {
                // Index 3 is the instructor dates row in all three tables. The skip depends on
                // that row order staying the same in each table.
                if (i == 3 && !instructorHiddenOption)
                {
                    continue;
                }

                // Index 4 is the recent events row. It is skipped independently of the index 3
                // check, so both can be hidden at once, leaving four entries.
                if (i == 4 && !changeEventOption)
                {
                    continue;
                }

                // The row's columns map to the constructor as label, icon and colour.
                menuEntries menuList = new menuEntries(menuEntries[i, 0], menuEntries[i, 1], menuEntries[i, 2]);
                this.Add(menuList);
            }
        }
    }
}
