/*
 * Builds a bindable list of three fixed secondary menu entries (More, Info, Logout), each created
 * from one row of a label, icon name and text colour table. The colour depends on whether the app
 * theme is dark or light. All three entries use the unselected text colour, so none of them starts
 * out highlighted.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;
using AppTrainer.VOs;
using AppTrainer.DataController;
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
    public class AdditionalmenuList : ObservableCollection<AdditionalmenuEntries>, INotifyPropertyChanged
    {
        /// <summary>
        /// Static initializers run once, when the type is first used, so the theme is read then and
        /// a later theme switch does not change these values.
        /// </summary>
        private static string unselectedEntryColor = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary : App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary;
        private static string settingsIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Settings_Black.Name : App.AppConfiguration.AppStyle.Icons.Settings_Black.Name;
        private static string infoIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Info_Black.Name : App.AppConfiguration.AppStyle.Icons.Info_Black.Name;
        private static string logoutIcon = App.OSAppTheme == OSAppTheme.Dark ? App.AppConfiguration.AppStyle.Icons.Logout_Black.Name : App.AppConfiguration.AppStyle.Icons.Logout_Black.Name;

        /// <summary>
        /// Each row holds a label, an icon name and a colour, in that order, and the row order is
        /// the display order.
        /// </summary>
        private readonly string[,] AdditionalmenuEntries = {
            { AppResources.More, settingsIcon, unselectedEntryColor },
            { AppResources.Info, infoIcon, unselectedEntryColor },
            { AppResources.Logout, logoutIcon, unselectedEntryColor } };

        public AdditionalmenuList()
        {
            // GetLength(0) is the row count, here 3, so each row becomes exactly one entry.
            for (int i = 0; i < this.AdditionalmenuEntries.GetLength(0); i++)
            {
                AdditionalmenuEntries Additionalmenu = new AdditionalmenuEntries(this.AdditionalmenuEntries[i, 0], this.AdditionalmenuEntries[i, 1], this.AdditionalmenuEntries[i, 2]);
                this.Add(Additionalmenu);
            }
        }
    }
}
