/*
 * Shows the details of one event appointment on a page whose content is built from the current
 * VOs.Event. Either constructor stores that event and its key, creates a QR-code scan toolbar
 * item, starts the asynchronous Setup and subscribes to size changes. Setup and Refresh both go
 * through SetContent to build the view. Refresh reloads the event by the stored key through
 * LoadEvent, which fills newEvent. Each size change adjusts the iOS content padding and resizes
 * any popup already created, by idiom, orientation, platform and page height. The scan item checks
 * camera permission before opening a scan popup, and offers the app settings when access is
 * refused.
 */
using AppTrainer.Configuration;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.Tools;
using AppTrainer.VOs;
using CarouselView.FormsPlugin.Abstractions;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;
using BarcodeFormat = ZXing.BarcodeFormat;
using AppTrainer.Controls;
using QRCoder;
using static QRCoder.PayloadGenerator;
using Syncfusion.XForms.AvatarView;

namespace AppTrainer.Pages.Appointment
{
    public partial class AppointmentDetailPageEvent : ContentPage
    {
        /// <summary>
        /// Root grid for the page; pullableContent is the grid whose padding the size handler
        /// adjusts on iOS.
        /// </summary>
        Grid mainGrid = new Grid();
        Grid pullableContent = new Grid();

        // UI & Controls
        SfPullToRefresh pullToRefresh;
        Label labelAppointmentType;
        Label labelSubject;
        Label labelSubsubject;
        Label lecturerName;
        Label date;
        Label timespan;
        Label room;
        Label state;
        Label hint;
        Label content1;
        Label content2;
        Label studentsCount;
        SfListView studentListView;
        Syncfusion.XForms.Buttons.SfSegmentedControl segmentedControl;
        Syncfusion.SfBarcode.XForms.SfBarcode qrCode;
        Syncfusion.SfBarcode.XForms.SfBarcode qrCodePopup;
        ToolbarItem qrCodeScan;
        RowDefinition studentsRow;
        SfPopupLayout popupLayoutQRCodeScan;
        private ZXingScannerView scanner;
        /// <summary>
        /// Starts true when the page is created.
        /// </summary>
        bool isScanning = true;
        byte[] qrCodeByteArray;
        string qrCodeName;
        bool initialKeepScreenOnSetting;
        /// <summary>
        /// Filled by Setup from the brightness service before any content is built.
        /// </summary>
        float initialBrightness;
        int newState;
        /// <summary>
        /// Implicitly converted from 0, so it starts as an absolute height of zero.
        /// </summary>
        GridLength heightGridHint = 0;


        // Data
        private AppTrainer.VOs.Event _currentEvent;
        /// <summary>
        /// Holds the freshly loaded event between LoadEvent and the swap into _currentEvent in
        /// Refresh; it is cleared right after the swap.
        /// </summary>
        VOs.Event newEvent;
        private IEnumerable<VOs.Content> contentData;
        private readonly string appointmentType;
        private IEnumerable<Lecturer> lecturerData   ;
        private Syncfusion.XForms.AvatarView.SfAvatarView lecturerImage;
        /// <summary>
        /// Each popup field starts null, and the size handler skips a popup until it has been
        /// assigned.
        /// </summary>
        private SfPopupLayout popupLayoutContent = null;
        private SfPopupLayout popupLayoutHint = null;
        private SfPopupLayout popupLayoutResources = null;
        private SfPopupLayout popupLayoutLecturer = null;
        private SfPopupLayout popupLayoutState = null;
        private SfPopupLayout popupLayoutParticipations = null;
        private SfPopupLayout popupLayoutQRCode= null;

        private IEnumerable<Resource> resourceData;
        /// <summary>
        /// Kept apart from _currentEvent so Refresh always reloads the same event by key, even
        /// after _currentEvent has been replaced.
        /// </summary>
        private Guid eventId;
        /// <summary>
        /// Only the constructor that takes an UnconfirmedEventsView sets this; the other one leaves
        /// it null.
        /// </summary>
        UnconfirmedEventsView parent;

        /// <summary>
        /// Callers pass an appointment of type Event whose Data is a VOs.Event, because the key is
        /// read from _currentEvent right after the type check.
        /// </summary>
        public AppointmentDetailPageEvent(VOs.AppointmentBase appointment, bool bForceUpdate = true)
        {
            this.StyleId = "appointment_event_page";
            this.AutomationId= "appointment_event_page";

            this.appointmentType = appointment.CategoryString;
            if (appointment.Type == AppointmentType.Event && appointment.Data.GetType() == typeof(VOs.Event))
                this._currentEvent = (VOs.Event)appointment.Data;
            eventId = _currentEvent.Key;
            
            // An empty text and the Secondary order leave the item identified by its icon, which
            // gets the same white QR-code icon in light and dark theme.
            this.qrCodeScan = new ToolbarItem { Text = string.Empty, Order = ToolbarItemOrder.Secondary, Priority = 0 };
            this.qrCodeScan.SetOnAppTheme <string>(MenuItem.IconImageSourceProperty,
                                                App.AppConfiguration.AppStyle.Icons.QRCode_White.Name,
                                                App.AppConfiguration.AppStyle.Icons.QRCode_White.Name);
            this.qrCodeScan.Clicked += Item_Clicked;
            // Setup is async void, so it runs only up to its first await before the constructor
            // continues. The page content may still be loading when the constructor returns.
            this.Setup(bForceUpdate);
            this.SizeChanged += AppointmentDetailPageEvent_SizeChanged;
        }

        /// <summary>
        /// Used when the page is opened from an UnconfirmedEventsView. The event is taken directly,
        /// with no type check, and the type label comes from a localized resource instead of the
        /// appointment's category.
        /// </summary>
        public AppointmentDetailPageEvent(UnconfirmedEventsView parent,VOs.Event appointment, bool bForceUpdate = true)
        {
            this.StyleId = "appointment_event_page";
            this.AutomationId= "appointment_event_page";
            this.parent = parent;
            this.appointmentType = AppTrainer.Localization.AppResources.AppointmentTypeEventGroup;
            this._currentEvent = appointment;
            eventId = _currentEvent.Key;
            this.qrCodeScan = new ToolbarItem { Text = string.Empty, Order = ToolbarItemOrder.Secondary, Priority = 0};
            this.qrCodeScan.SetOnAppTheme <string>(MenuItem.IconImageSourceProperty,
                                                App.AppConfiguration.AppStyle.Icons.QRCode_White.Name,
                                                App.AppConfiguration.AppStyle.Icons.QRCode_White.Name);
            this.qrCodeScan.Clicked += Item_Clicked;
            this.Setup(bForceUpdate);
            this.SizeChanged += AppointmentDetailPageEvent_SizeChanged;
        }



        /// <summary>
        /// Runs on every size change, including rotation. Each popup that exists gets a new height
        /// and width, and on phones the values depend on whether the display is currently in
        /// landscape.
        /// </summary>
        private void AppointmentDetailPageEvent_SizeChanged(object sender, EventArgs e)
        {


            // The padding change is limited to iOS; other platforms keep their padding.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                if (this.pullableContent != null)
                {
                    // In landscape the padding changes only on frameless phones, where a 30-unit
                    // left inset is added. Tablets and framed phones keep whatever padding they
                    // had before.
                    if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        if (DependencyService.Get<AppTrainer.Interfaces.IDeviceSettings>().Frameless())
                        {
                            if (Device.Idiom != TargetIdiom.Tablet)
                            {
                                this.pullableContent.Padding = new Thickness(30, 0, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        this.pullableContent.Padding = new Thickness(0, 0, 0, 0);
                    }
                }

            }
            
                // The lecturer popup is resized only on phones: 600 by 300 in landscape and 300 by
                // 200 in portrait. On tablets the size it was created with stays.
                if (this.popupLayoutLecturer != null)
                {

                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                        {
                            this.popupLayoutLecturer.PopupView.HeightRequest = 300;
                            this.popupLayoutLecturer.PopupView.WidthRequest = 600;
                        }
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                            {
                                this.popupLayoutLecturer.PopupView.HeightRequest = 200;
                                this.popupLayoutLecturer.PopupView.WidthRequest = 300;
                            }
                        }
                    }
                }
                // The resources, hint and content popups follow the same phone pattern: 600 by 300
                // in landscape and 300 by 400 in portrait.
                if (this.popupLayoutResources != null)
                {

                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                        {
                            this.popupLayoutResources.PopupView.HeightRequest = 300;
                            this.popupLayoutResources.PopupView.WidthRequest = 600;
                        }
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                            {
                                this.popupLayoutResources.PopupView.HeightRequest = 400;
                                this.popupLayoutResources.PopupView.WidthRequest = 300;
                            }
                        }
                    }
                }
                if (this.popupLayoutHint != null)
                {

                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                        {
                            this.popupLayoutHint.PopupView.HeightRequest = 300;
                            this.popupLayoutHint.PopupView.WidthRequest = 600;
                        }
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                            {
                                this.popupLayoutHint.PopupView.HeightRequest = 400;
                                this.popupLayoutHint.PopupView.WidthRequest = 300;
                            }
                        }
                    }
                }
                if (this.popupLayoutContent != null)
                {

                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                        {
                            this.popupLayoutContent.PopupView.HeightRequest = 300;
                            this.popupLayoutContent.PopupView.WidthRequest = 600;
                        }
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                            {
                                this.popupLayoutContent.PopupView.HeightRequest = 400;
                                this.popupLayoutContent.PopupView.WidthRequest = 300;
                            }
                        }
                    }
                }

                // The state popup's height also depends on platform and page height. For example,
                // an Android phone in landscape with a page height of 360 gets 250, and one with a
                // page height of 340 gets 220.
                if (this.popupLayoutState != null)
                {
                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                        {
                            if (Application.Current.MainPage.Height > 350 && Xamarin.Forms.Device.RuntimePlatform == "Android")
                            {
                                this.popupLayoutState.PopupView.HeightRequest = 250;
                            }
                            else
                            {
                                // Reached in landscape by Android pages 350 units high or less
                                // (220) and by every iOS phone (240).
                                this.popupLayoutState.PopupView.HeightRequest = Device.RuntimePlatform == "Android" ? 220 : 240;
                            }
                            this.popupLayoutState.PopupView.WidthRequest = 600;
                        }
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                            {
                                // In portrait an Android page above 800 gets 310 and an iOS page
                                // above 850 gets 305. Smaller pages get 270 on Android and 280
                                // otherwise; for example, an iOS page 844 high gets 280.
                                if (Application.Current.MainPage.Height > 800 && Xamarin.Forms.Device.RuntimePlatform == "Android")
                                {
                                    this.popupLayoutState.PopupView.HeightRequest = 310;
                                }
                                else if (Application.Current.MainPage.Height > 850 && Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                {
                                    this.popupLayoutState.PopupView.HeightRequest = 305;
                                }
                                else
                                {
                                    this.popupLayoutState.PopupView.HeightRequest = Device.RuntimePlatform == "Android" ? 270 : 280;
                                }
                                this.popupLayoutState.PopupView.WidthRequest = 300;
                            }
                        }
                    }
                    else if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        // Only iPad gets an explicit 400 by 290 size here; Android tablets keep
                        // the popup's existing size.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            this.popupLayoutState.PopupView.HeightRequest = 290;
                            this.popupLayoutState.PopupView.WidthRequest = 400;
                        }
                    }
                }
                // The participations popup uses the state popup's thresholds with its own heights:
                // in landscape 250, or 220 on Android pages up to 350; in portrait 330 above the
                // thresholds, else 290 on Android and 305 on iOS.
                if (this.popupLayoutParticipations != null)
                {
                    if (Device.Idiom != TargetIdiom.Tablet)
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                        {
                            if (Application.Current.MainPage.Height > 350 && Xamarin.Forms.Device.RuntimePlatform == "Android")
                            {
                                this.popupLayoutParticipations.PopupView.HeightRequest = 250;
                            }
                            else
                            {
                                this.popupLayoutParticipations.PopupView.HeightRequest = Device.RuntimePlatform == "Android" ? 220 : 250;
                            }
                            this.popupLayoutParticipations.PopupView.WidthRequest = 600;
                        }
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            if (DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape)
                            {
                                if (Application.Current.MainPage.Height > 800 && Xamarin.Forms.Device.RuntimePlatform == "Android")
                                {
                                    this.popupLayoutParticipations.PopupView.HeightRequest = 330;
                                }
                                else if (Application.Current.MainPage.Height > 850 && Xamarin.Forms.Device.RuntimePlatform == "iOS")
                                {
                                    this.popupLayoutParticipations.PopupView.HeightRequest = 330;
                                }
                                else
                                {
                                    this.popupLayoutParticipations.PopupView.HeightRequest = Device.RuntimePlatform == "Android" ? 290 : 305;
                                }
                                this.popupLayoutParticipations.PopupView.WidthRequest = 300;
                            }
                        }
                    }
                    else if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            this.popupLayoutParticipations.PopupView.HeightRequest = 290;
                            this.popupLayoutParticipations.PopupView.WidthRequest = 400;
                        }
                    }
                }
            }
    
        /// <summary>
        /// Errors are caught here because an exception from this async void method cannot reach the
        /// constructor that starts it. They are reported to App Center and the page stays in
        /// whatever state it had reached.
        /// </summary>
        private async void Setup(bool bForceUpdate)
        {
            try
            {
                // The keep-screen-on flag and the brightness are saved before SetContent runs, so
                // they hold the device's values from before this page changed anything.
                this.initialKeepScreenOnSetting = DeviceDisplay.KeepScreenOn;
                this.initialBrightness = DependencyService.Get<IBrightnessService>().GetBrightness();

                // An empty back-button title keeps the previous page's title from showing next to
                // the back arrow on the page pushed after this one.
                NavigationPage.SetBackButtonTitle(this, "");
                this.Title = AppResources.details;
                this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
                // The forced-update flag from the constructor is passed on; Refresh always passes
                // true.
                await this.SetContent(bForceUpdate);


            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }



        /// <summary>
        /// Handler for the pull gesture. All error handling lives in Refresh.
        /// </summary>
        public async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            await Refresh();
        }

        /// <summary>
        /// Can also be called directly, for example by code that holds this page. LoadEvent reports
        /// whether the event is still available and, on success, leaves it in newEvent.
        /// </summary>
        public async Task Refresh()
        {


            try
            {

                // The spinner is also set on a manual Refresh call, not only by the pull gesture.
                // If SetContent or LoadEvent throws, the catch below resets IsRefreshing.
                pullToRefresh.IsRefreshing = true;

                if(await LoadEvent(eventId))
                {
                    // The event is swapped in before SetContent runs, so the rebuilt view reads
                    // the new data.
                    _currentEvent = newEvent;
                    newEvent = null;

                    await this.SetContent(true);

                    this.pullToRefresh.IsRefreshing = false;
                }
                else
                {
                    // The spinner is stopped before the alert so it does not keep running behind
                    // the dialog. The page is then popped, because an event that can no longer be
                    // loaded has nothing to show.
                    this.pullToRefresh.IsRefreshing = false;
                     await DisplayAlert(AppResources.Hint, AppResources.date_not_available, AppResources.Ok);
                     await Navigation.PopAsync(true);
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                pullToRefresh.IsRefreshing = false;
            }

        }



        /// <summary>
        /// Forwards the toolbar click. The called method does not return a Task, so errors are
        /// handled inside it rather than here.
        /// </summary>
        private async void Item_Clicked(object sender, System.EventArgs e)
        {
            ButtonQRCodeScanClicked();
        }

        private async void ButtonQRCodeScanClicked()
        {
            try
            {
                // Permission is requested only when the camera is not yet granted, so users who
                // already allowed it see no prompt.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (status != PermissionStatus.Granted)
                {
                    // Camera and storage are requested together, but only the camera result
                    // decides whether the scanner opens.
                    var permissions = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    status = permissions[Permission.Camera];
                }
                if (status == PermissionStatus.Granted)
                {
                        // The scan popup is set up before Show is called on the same field.
                        CreatePopupLayout();
                        popupLayoutQRCodeScan.Show();
                }
                else
                {

                    // DisplayAlert returns true for the accept button (Ok) and false for the
                    // cancel button (settings). A false result therefore means the user chose
                    // settings, and the app's system settings are opened.
                    var resultNoPermission = await DisplayAlert(AppResources.NoCameraHeader, AppResources.NoCameraContent, AppResources.Ok, AppResources.settings);
                    if (!resultNoPermission)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }
            catch(Exception ex)
            {
                // Permission or popup failures are only reported to App Center. The user sees no
                // message and the page stays as it was.
                Crashes.TrackError(ex);
            }
        }
    }
}
