/*
 * Builds and runs a full-screen popup for entering a new instructor date, either a single
 * appointment or a weekly, monthly or annual series, and sends the input to DataUiManager. The
 * constructor fills the choice lists and creates the popup. The popup's header and content
 * templates then create the controls and store them in the fields that the event handlers read and
 * write. Handlers keep each begin/end pair in order and set valuesChanged, which decides whether
 * closing asks for confirmation first. On save, ConfirmChangesAsync reads the controls that belong
 * to the chosen repeat mode into a string dictionary, then either refreshes the parent view or
 * shows an error popup.
 */
using Akavache;
using AppTrainer.Views;
using AppTrainer.Elements.Inputs;
using AppTrainer.Elements.Buttons;
using AppTrainer.Localization;
using AppTrainer.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using System.Net.Http;
using AppTrainer.CustomControls;
using AppTrainer.DataController;
using Acr.UserDialogs;
using AppTrainer.Elements;
using AppTrainer.VOs;
using System.ComponentModel;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using AppTrainer.Interfaces;

namespace AppTrainer.Pages.PopUps
{
    /// <summary>
    /// This class is not a view itself. It owns an SfPopupLayout that is opened in the constructor.
    /// It holds the parent view to follow its size changes and to call back into it after a
    /// successful save.
    /// </summary>
    public class CreateInstructorDatePopUp
    {
        /// <summary>
        /// Raises the size-change events that re-run the popup sizing, and is the view told to
        /// refresh after a successful save.
        /// </summary>
        private readonly InstructorDateView parent;
        /// <summary>
        /// The main popup. It is created already open and is dismissed after a successful save, on
        /// close or cancel without changes, or through the OK button of the dismiss hint.
        /// </summary>
        private readonly SfPopupLayout popupLayout;
        /// <summary>
        /// Progress dialog created for each save. It is kept in a field so the catch block can hide
        /// it, with a null check for a failure that happens before any dialog exists.
        /// </summary>
        private IProgressDialog waitingDialog;
        /// <summary>
        /// Assigned inside the content template. It is disabled while a save runs so that a second
        /// tap can't start another request.
        /// </summary>
        private eSDefaultButton saveButton;
        private eSAbortButton abortButton;
        /// <summary>
        /// All-day switch assigned by GetSwitchButtonGrid. While it is on, the time pickers are
        /// disabled and ConfirmChangesAsync sends no start or end time.
        /// </summary>
        private eSSwitch switchButton;
        /// <summary>
        /// Used only in annual mode, where it and repetitionEndDatePicker give the range sent as
        /// startDayMonth and endDayMonth.
        /// </summary>
        private eSDatePicker repetitionBeginDatePicker;
        private eSDatePicker repetitionEndDatePicker;
        /// <summary>
        /// Single-appointment dates, shown only when repeat is never. The begin date also seeds the
        /// weekday, the month day and the annual range when the repeat mode changes.
        /// </summary>
        private eSDatePicker appointmentBeginDatePicker;
        private eSDatePicker appointmentEndDatePicker;
        //nullable
        private NullableDatePicker beginDatePicker;
        /// <summary>
        /// Optional series end. If it is left empty, endSeriesDate is not sent; beginDatePicker
        /// works the same way for startSeriesDate.
        /// </summary>
        private NullableDatePicker endDatePicker;
        //Timepicker
        private eSTimePicker fromTimePicker;
        /// <summary>
        /// Kept at or after fromTimePicker by the handlers in the content template. Both times are
        /// sent with their seconds dropped.
        /// </summary>
        private eSTimePicker toTimePicker;
        //Comboboxen
        private SfComboBox repeatComboBox;
        /// <summary>
        /// One selector whose DataSource RepeatComboBox_ValueChanged swaps between weekday names
        /// and month-day labels. The value sent comes from its SelectedIndex, not from its text.
        /// </summary>
        private SfComboBox repetitionComboBox;
        /// <summary>
        /// Input layout that frames reasonEditor. The text sent as reason comes from the editor,
        /// not from this wrapper.
        /// </summary>
        private eSTextInputLayout reason;
        /// <summary>
        /// Created with the object rather than in the template, so every run of the content
        /// template configures this same instance. Its text is sent as the reason, and the
        /// ReasonEditor_* handlers manage its height.
        /// </summary>
        private readonly Editor reasonEditor = new Editor();
        // Grids
        private Grid seriesDurationGrid;
        /// <summary>
        /// Label plus repetitionComboBox. It shares row 3 of seriesSamplesGrid with
        /// repetitionEndDatePicker, and the repeat modes show at most one of the two.
        /// </summary>
        private Grid repetitionComboBoxPickerGrid;
        private Grid repetitionBeginDatePickerGrid;
        private Grid repetitionEndDatePickerGrid;
        /// <summary>
        /// Holds the header, the repeat selector and the repetition controls that depend on the
        /// mode. It sits in row 1 of the content, above the date and time section.
        /// </summary>
        private Grid seriesSamplesGrid;
        private Grid appointmentBeginDatePickerGrid;
        private Grid appointmentEndDatePickerGrid;
        /// <summary>
        /// Dirty flag. When it is true, Cancel and the header close button show the dismiss hint
        /// instead of closing at once. Most input handlers set it, and the constructor clears it
        /// after the first sizing call.
        /// </summary>
        private bool valuesChanged = false;
        /// <summary>
        /// Order matters. ConfirmChangesAsync treats index 0 as never, 1 as weekly, 2 as monthly,
        /// and anything else as annual. RepeatComboBox_ValueChanged compares e.Value with these
        /// same localized strings.
        /// </summary>
        private List<string> listRepeat = new List<string> { AppResources.never, AppResources.weekly, AppResources.monthly, AppResources.annually };
        /// <summary>
        /// Day names in the current culture, Monday first, so index 0 is Monday and index 6 is
        /// Sunday. Both ConfirmChangesAsync and RepeatComboBox_ValueChanged depend on this order.
        /// </summary>
        private List<string> listRepeatWeekly = new List<string> { System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Monday),
            System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Tuesday),System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Wednesday),
            System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Thursday),System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Friday),
            System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Saturday),System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Sunday)};
        /// <summary>
        /// The constructor fills this with 31 labels, and index n holds day n+1, so SelectedIndex +
        /// 1 is the day of the month.
        /// </summary>
        private List<string> listRepeatMonthly = new List<string>();
        /// <summary>
        /// Format with a two-digit year, applied to the nullable series pickers.
        /// </summary>
        private string formatLong;
        private string formatShort;
        /// <summary>
        /// Lets RepeatComboBox_ValueChanged skip marking its first value change as a user edit.
        /// </summary>
        private bool firstChange = true;
        /// <summary>
        /// Lets ReasonEditor_SizeChanged ignore its first unfocused size change, so the initial
        /// layout does not run the height reset.
        /// </summary>
        private bool firstChangeEditor = true;

        /// <summary>
        /// Steps run in this order: the lists are filled before the templates are built, the popup
        /// is created already open, the sizing is applied once by calling the size handler
        /// directly, and valuesChanged is cleared last.
        /// </summary>
        public CreateInstructorDatePopUp(InstructorDateView parent)
        {
            this.parent = parent;
            // Day before month, as in UpdateInstructorDatePopUp: dots for German cultures, slashes for all others.
            formatLong = System.Threading.Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-") ? "dd.MM.yy" : "dd/MM/yy";
            formatShort = System.Threading.Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-") ? "dd.MM." : "dd/MM";
            // Builds the ordinal labels for days 1 to 31. Days 11, 12 and 13 take the plain
            // suffix. For other days the last digit chooses suffix _1, _2 or _3, and every other
            // digit gives the plain suffix. For example, 1, 21 and 31 get _1, 22 gets _2, and 12
            // gets the plain suffix.
            for (int i = 1; i <= 31; i++)
            {
                // This check comes first because 11, 12 and 13 end in 1, 2 and 3 but still take
                // the plain suffix. Without it, 11 would take the _1 suffix.
                if ((i == 11) || (i == 12) || (i == 13))
                {
                    listRepeatMonthly.Add(i.ToString() + AppResources.day_of_the_month);
                }
                else if (i % 10 == 1)
                {
                    listRepeatMonthly.Add(i.ToString() + AppResources.day_of_the_month_1);
                }
                else if (i % 10 == 2)
                {
                    listRepeatMonthly.Add(i.ToString() + AppResources.day_of_the_month_2);
                }
                else if (i % 10 == 3)
                {
                    listRepeatMonthly.Add(i.ToString() + AppResources.day_of_the_month_3);
                }
                else
                {
                    listRepeatMonthly.Add(i.ToString() + AppResources.day_of_the_month);
                }
            }
            // Only the template is created here. The controls, and the fields they are stored in,
            // come into being when the popup builds its content.
            DataTemplate listDataTemplate = GetNewInstructorDateTemplate();
            // The header grows by 10 for each size category above 3. Category 5 gives 45 + 2 * 10
            // = 65, and any category up to 3 keeps 45.
            int sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            // IsOpen = true shows the popup as soon as it is created. StaysOpen keeps a tap
            // outside from closing it, so only the code's Dismiss calls close it.
            popupLayout = new SfPopupLayout
            {
                StyleId = "popupLayout",
                AutomationId = "popupLayout",
                PopupView =
                {
                    ShowFooter = false,
                    ShowHeader = true,
                    ShowCloseButton = false,
                    IsFullScreen = true,
                    PopupStyle = { OverlayOpacity = 0.7},
                    AnimationMode = Syncfusion.XForms.PopupLayout.AnimationMode.None,
                    ContentTemplate = listDataTemplate,
                    HeaderTemplate = GetHeaderTemplate(),
                    HeaderHeight = 45 + Math.Max((sizeCategory - 3),0) * 10,
                },
                Padding = new Thickness(15, 45, 15, 15),//better placement for some iPhones and iPad
                IsOpen = true,
                StaysOpen = true
            };
            // The overlay and the background follow the app theme and switch between the
            // configured light and dark colors.
            popupLayout.PopupView.PopupStyle.SetAppThemeColor(Syncfusion.XForms.PopupLayout.PopupStyle.OverlayColorProperty,
               Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
               Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty,
               Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
               Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            // The popup is resized whenever the parent view changes size, for example on rotation.
            // The direct call applies the first sizing and passes null arguments, which the
            // handler does not read.
            parent.SizeChanged += Parent_SizeChanged;
            Parent_SizeChanged(null, null);
            // Cleared again after setup, so nothing flagged while the object was being built
            // counts as a user change.
            valuesChanged = false;
        }
        /// <summary>
        /// Chooses a fixed popup size from the platform, idiom and orientation, given here as width
        /// by height. On iOS the popup is always a centered window: phone landscape is 500 by 300,
        /// phone portrait is 330 by 540 up to a display height of 1350 and 350 by 610 above it, and
        /// tablet is 330 by 660. On other platforms, phone landscape is a 400 by 300 window, phone
        /// portrait goes full screen with automatic height, and tablet is a centered 330 by 660
        /// window.
        /// </summary>
        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                popupLayout.PopupView.IsFullScreen = false;
                popupLayout.PopupView.VerticalOptions = LayoutOptions.Center;
                popupLayout.PopupView.HorizontalOptions = LayoutOptions.Center;
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 300;
                        popupLayout.PopupView.WidthRequest = 500;
                    }
                    else
                    {
                        // MainDisplayInfo.Height is measured in pixels, so this splits portrait
                        // phones by physical resolution, not by layout units.
                        if (DeviceDisplay.MainDisplayInfo.Height <= 1350)
                        {
                            popupLayout.PopupView.WidthRequest = 330;
                            popupLayout.PopupView.HeightRequest = 540;
                        }
                        else
                        {

                            popupLayout.PopupView.WidthRequest = 350;
                            popupLayout.PopupView.HeightRequest = 610;
                        }
                    }
                }
                else
                {
                    popupLayout.PopupView.WidthRequest = 330;
                    popupLayout.PopupView.HeightRequest = 660;
                }
            }
            else
            {
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.IsFullScreen = false;
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            popupLayout.PopupView.HeightRequest = 300;
                            popupLayout.PopupView.WidthRequest = 400;
                        }
                    }
                    else
                    {
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            popupLayout.PopupView.IsFullScreen = true;
                            // A value of -1 clears the height request, so the full-screen popup
                            // takes its height from the layout.
                            popupLayout.PopupView.HeightRequest = -1;
                            popupLayout.PopupView.WidthRequest = 400;
                        }
                    }
                }
                else
                {
                    popupLayout.PopupView.IsFullScreen = false;
                    popupLayout.PopupView.VerticalOptions = LayoutOptions.Center;
                    popupLayout.PopupView.HorizontalOptions = LayoutOptions.Center;
                    popupLayout.PopupView.WidthRequest = 330;
                    popupLayout.PopupView.HeightRequest = 660;
                }
            }
        }
        /// <summary>
        /// Header row with the localized title and a close button. The star column gives the title
        /// the remaining width and truncates it to one line, while the auto column keeps the button
        /// at its own size.
        /// </summary>
        private DataTemplate GetHeaderTemplate()
        {
            return new DataTemplate(() =>///Header for popup
            {
                var grid = new Grid
                {
                    Padding = new Thickness(20, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star},
                        new ColumnDefinition { Width = GridLength.Auto}
                    }
                };
                grid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                var textPopup = new Label
                {
                    Margin = new Thickness(0, 15, 10, 0),
                    StyleId = "popupLayout_header",
                    AutomationId = "popupLayout_header",
                    Text = AppResources.instructordate_new,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Center
                };
                textPopup.SetAppThemeColor(Label.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // The close button goes through the same dirty check as Cancel, so unsaved input
                // triggers a prompt before the popup closes.
                var closeButton = new eSCloseButton
                {
                    Command = new Command(() => CloseButtonClicked()),
                    Margin = new Thickness(0, 5, 0, 0)
                };
                grid.Children.Add(textPopup, 0, 0);
                grid.Children.Add(closeButton, 1, 0);

                return grid;
            });
        }
        /// <summary>
        /// If there are changes, it shows the hint and leaves the closing to the hint's OK button.
        /// If there are none, it closes the popup directly.
        /// </summary>
        private void CloseButtonClicked()
        {
            if (valuesChanged)
            {
                ShowDismissHint(AppResources.dismiss_create);
            }
            else
            {
                popupLayout.Dismiss();
            }
        }
        /// <summary>
        /// Builds the whole form: a scrolling column with the reason, the repetition section, the
        /// date and time section and the series period, and the Cancel and Save buttons fixed below
        /// it. Each run of the template creates new controls and reassigns their fields
        /// (reasonEditor excepted), so the handlers work on the controls of the latest content.
        /// </summary>
        private DataTemplate GetNewInstructorDateTemplate()
        {
            return new DataTemplate(() =>
            {
                // Row 0 takes the remaining height for the scroll view and row 1 sizes to the
                // buttons, so the buttons stay in view while the form scrolls.
                var mainGrid = new Grid { BackgroundColor = Color.Transparent, Padding = new Thickness(20, 20, 20, 20), RowDefinitions = { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } } };
                mainGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                   Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                   Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                // Four auto rows. The children below are placed by row index, not by the order in
                // which they are added.
                var contentLoadSuccessGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = GridLength.Auto},
                    }
                };
                var scroll = new ScrollView
                {
                    StyleId = "popupLayout_scrollView",
                    AutomationId = "popupLayout_scrollView",
                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    Content = contentLoadSuccessGrid
                };
                scroll.SetAppThemeColor(Grid.BackgroundColorProperty,
                   Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                   Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                // Starts at a fixed height of 60. ReasonEditor_Focused switches the editor to
                // auto-size, and ReasonEditor_Completed decides whether it goes back to 60.
                reasonEditor.HeightRequest = 60;
                reasonEditor.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                // Limits the reason to 255 characters.
                reasonEditor.MaxLength = 255;
                reasonEditor.Placeholder = AppResources.reason;
                reasonEditor.TextChanged += ReasonEditor_TextChanged;
                reasonEditor.Focused += ReasonEditor_Focused;
                reasonEditor.SizeChanged += ReasonEditor_SizeChanged;
                reasonEditor.Completed += ReasonEditor_Completed;
                reasonEditor.SetAppThemeColor(Editor.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.Color),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.Color));
                reasonEditor.SetAppThemeColor(Editor.PlaceholderColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.PlaceholderColor),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.PlaceholderColor));
                reason = new eSTextInputLayout
                {
                    StyleIdSuffix = "popupLayout_reason",
                    InputView = reasonEditor,
                    InputViewPadding = new Thickness(10, 10, 0, 10),
                };
                // Six rows, from top to bottom: header, begin date, end date, all-day switch, from
                // time and to time.
                var popupGrid = new Grid { Margin = new Thickness(0, 20, 0, 0), RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } } };
                var appointmentHeader = new Label
                {
                    StyleId = "popupLayout_appointmentHeader",
                    AutomationId = "popupLayout_appointmentHeader",
                    Text = AppResources.date,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                appointmentHeader.SetAppThemeColor(Label.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // By default the time span covers the hour starting now. The two handlers below
                // keep the from time no later than the to time.
                fromTimePicker = new eSTimePicker { StyleIdSuffix = "from", Caption = AppResources.from_daily, Time = DateTime.Now.TimeOfDay };
                toTimePicker = new eSTimePicker { StyleIdSuffix = "to", Caption = AppResources.to, Time = DateTime.Now.AddHours(1).TimeOfDay };
                // Moves the end time forward when the start passes it. For example, with from
                // 10:00 and to 11:00, moving from to 12:00 sets to to 12:00. Only changes to Time
                // are checked.
                fromTimePicker.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == eSTimePicker.TimeProperty.PropertyName && fromTimePicker.Time > toTimePicker.Time)
                    {
                        toTimePicker.Time = fromTimePicker.Time;
                    }
                };
                // Mirror rule: an end moved before the start pulls the start back to it. Once one
                // picker has adjusted the other, the other handler finds the two times equal and
                // does nothing, so the pair can't loop.
                toTimePicker.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == eSTimePicker.TimeProperty.PropertyName && toTimePicker.Time < fromTimePicker.Time)
                    {
                        fromTimePicker.Time = toTimePicker.Time;
                    }
                };
                appointmentBeginDatePicker = new eSDatePicker
                {
                    StyleIdSuffix = "popupLayout_appointmentBeginDatePicker",
                    Date = DateTime.Today,
                    IsLong = true,
                    LabelText = AppResources.begin
                };
                appointmentEndDatePicker = new eSDatePicker
                {
                    StyleIdSuffix = "popupLayout_appointmentEndDatePicker",
                    Date = DateTime.Today,
                    IsLong = true,
                    LabelText = AppResources.End

                };
                // Marks the form as changed on every property change, not only on Date. It also
                // pushes the end date up when the begin date passes it; setting the end date runs
                // the end handler, which finds the two dates equal and stops there.
                appointmentBeginDatePicker.PropertyChanged += (sender, e) =>
                {
                    valuesChanged = true;
                    if (appointmentBeginDatePicker.Date > appointmentEndDatePicker.Date)
                    {
                        appointmentEndDatePicker.Date = appointmentBeginDatePicker.Date;
                    }
                };
                // Counterpart: an end date before the begin date pulls the begin date back to the
                // same day.
                appointmentEndDatePicker.PropertyChanged += (sender, e) =>
                {
                    valuesChanged = true;
                    if (appointmentEndDatePicker.Date < appointmentBeginDatePicker.Date)
                    {
                        appointmentBeginDatePicker.Date = appointmentEndDatePicker.Date;
                    }
                };

                // The row numbers here give the on-screen order of the date section.
                popupGrid.Children.Add(appointmentHeader, 0, 0);
                popupGrid.Children.Add(appointmentBeginDatePicker, 0, 1);
                popupGrid.Children.Add(appointmentEndDatePicker, 0, 2);
                popupGrid.Children.Add(GetSwitchButtonGrid(), 0, 3);
                popupGrid.Children.Add(fromTimePicker, 0, 4);
                popupGrid.Children.Add(toTimePicker, 0, 5);

                //Serienintervall
                seriesSamplesGrid = new Grid { Margin = new Thickness(0, 20, 0, 0), RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } } };
                var seriesSamplesHeader = new Label
                {
                    StyleId = "popupLayout_seriesSamplesHeader",
                    AutomationId = "popupLayout_seriesSamplesHeader",
                    Text = AppResources.serial_samples,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                seriesSamplesHeader.SetAppThemeColor(Label.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                seriesSamplesGrid.Children.Add(seriesSamplesHeader, 0, 0);

                // Starts on never (listRepeat[0]). It is not editable and has no clear button, so
                // the user can only pick one of the four listed modes.
                repeatComboBox = new SfComboBox
                {
                    StyleId = "popupLayout_repeatComboBox",
                    AutomationId = "popupLayout_repeatComboBox",
                    DataSource = listRepeat,
                    DropDownTextSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaximumDropDownHeight = 200,
                    DropDownWidth = 140,
                    TextSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    SelectedItem = listRepeat[0],
                    HeightRequest = 30,
                    IsEditableMode = false,
                    ShowClearButton = false
                };
                repeatComboBox.SetAppThemeColor(SfComboBox.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                repeatComboBox.SetAppThemeColor(SfComboBox.DropDownBackgroundColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                repeatComboBox.SetAppThemeColor(SfComboBox.DropDownTextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // Has no DataSource yet. RepeatComboBox_ValueChanged sets it to the weekday labels
                // or the month-day labels when a weekly or monthly mode is chosen.
                repetitionComboBox = new SfComboBox
                {
                    StyleId = "popupLayout_repetitionComboBox",
                    AutomationId = "popupLayout_repetitionComboBox",
                    DropDownTextSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaximumDropDownHeight = 200,
                    DropDownWidth = 140,
                    TextSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),

                    HeightRequest = 30,
                    IsEditableMode = false,
                    ShowClearButton = false
                };
                repetitionComboBox.SetAppThemeColor(SfComboBox.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                repetitionComboBox.SetAppThemeColor(SfComboBox.DropDownBackgroundColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                repetitionComboBox.SetAppThemeColor(SfComboBox.DropDownTextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // Hidden until a weekly or monthly mode is chosen.
                repetitionComboBoxPickerGrid = GetComboBoxPickerGrid(AppResources.every, repetitionComboBox);
                repetitionComboBoxPickerGrid.IsVisible = false;
                // Short-format picker for annual series. It stays hidden until that mode is chosen
                // and sits under the repeat selector in row 2.
                repetitionBeginDatePicker = new eSDatePicker
                {
                    StyleIdSuffix = "popupLayout_repetitionBeginDatePicker",
                    Date = DateTime.Today,
                    IsLong = false,
                    LabelText = AppResources.from,
                    Margin = new Thickness(0, 5, 0, 0),
                    IsVisible = false
                };
                repetitionEndDatePicker = new eSDatePicker
                {
                    StyleIdSuffix = "popupLayout_repetitionEndDatePicker",
                    Date = DateTime.Today,
                    IsLong = false,
                    LabelText = AppResources.until
                };
                // This handler only marks changes to a property named NullableDate. The two
                // lambdas below keep the dates in order.
                repetitionEndDatePicker.PropertyChanged += RepetitionEndDatePicker_PropertyChanged;
                // Keeps the repetition begin ≤ end in both directions, like the appointment pickers.
                repetitionBeginDatePicker.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == eSDatePicker.DateProperty.PropertyName && repetitionBeginDatePicker.Date > repetitionEndDatePicker.Date)
                    {
                        repetitionEndDatePicker.Date = repetitionBeginDatePicker.Date;
                    }
                };
                repetitionEndDatePicker.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == eSDatePicker.DateProperty.PropertyName && repetitionEndDatePicker.Date < repetitionBeginDatePicker.Date)
                    {
                        repetitionBeginDatePicker.Date = repetitionEndDatePicker.Date;
                    }
                };
                // A mode change rebuilds which controls are visible, while a repetition selection
                // only marks the form as changed.
                repeatComboBox.ValueChanged += RepeatComboBox_ValueChanged;
                repetitionComboBox.ValueChanged += RepetitionComboBox_ValueChanged;

                // repetitionComboBoxPickerGrid and repetitionEndDatePicker both go into row 3.
                // RepeatComboBox_ValueChanged shows at most one of them in each mode, so they
                // don't overlap on screen.
                seriesSamplesGrid.Children.Add(GetComboBoxPickerGrid(AppResources.repeat, repeatComboBox), 0, 1);
                seriesSamplesGrid.Children.Add(repetitionComboBoxPickerGrid, 0, 3);
                seriesSamplesGrid.Children.Add(repetitionBeginDatePicker, 0, 2);
                seriesSamplesGrid.Children.Add(repetitionEndDatePicker, 0, 3);
                //Serienzeitraum
                seriesDurationGrid = new Grid { Margin = new Thickness(0, 20, 0, 0), RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, IsVisible = false };
                var seriesDurationHeader = new Label
                {
                    StyleId = "popupLayout_seriesDurationHeader",
                    AutomationId = "popupLayout_seriesDurationHeader",
                    Text = AppResources.series_duration,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                seriesDurationHeader.SetAppThemeColor(Label.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                // Starts without a value (NullableDate is null), so a series begin is sent only
                // after the user has picked a date.
                beginDatePicker = new NullableDatePicker(PickerMode.Nullable, "dd.MM.yy")
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "popupLayout_beginDatePicker",
                    AutomationId = "popupLayout_beginDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    NullableDate = null,
                    Format = formatLong
                };
                beginDatePicker.SetAppThemeColor(DatePicker.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                beginDatePicker.CleanDate();
                // DateSelected keeps begin no later than end when both have a value, and
                // PropertyChanged only marks changes to NullableDate.
                beginDatePicker.DateSelected += BeginDatePicker_DateSelected;
                beginDatePicker.PropertyChanged += BeginDatePicker_PropertyChanged;
                // Set up like the begin picker and also starting without a date, so by default no
                // series end is sent.
                endDatePicker = new NullableDatePicker(PickerMode.Nullable, "dd.MM.yy")
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "popupLayout_endDatePicker",
                    AutomationId = "popupLayout_endDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Date = DateTime.Today,
                    NullableDate = null,
                    Format = formatLong
                };
                endDatePicker.SetAppThemeColor(DatePicker.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                endDatePicker.CleanDate();
                endDatePicker.DateSelected += EndDatePicker_DateSelected;
                endDatePicker.PropertyChanged += EndDatePicker_PropertyChanged;
                seriesDurationGrid.Children.Add(seriesDurationHeader, 0, 0);
                seriesDurationGrid.Children.Add(GetNullableDatePickerGrid(AppResources.begin, beginDatePicker), 0, 1);
                seriesDurationGrid.Children.Add(GetNullableDatePickerGrid(AppResources.End, endDatePicker), 0, 2);

                // Two columns of equal width, Cancel on the left and Save on the right.
                Grid buttonsGrid = new Grid { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() } };
                buttonsGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
                   Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                   Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                abortButton = new eSAbortButton
                {
                    Text = AppResources.Cancel,
                    Command = new Command(() => AbortChanges())
                };
                // The command starts ConfirmChangesAsync without awaiting it. The method disables
                // both buttons itself while it runs.
                saveButton = new eSDefaultButton
                {
                    Text = AppResources.save,
                    Margin = new Thickness(5, 0, 0, 0),
                    Command = new Command(() => ConfirmChangesAsync())
                };

                buttonsGrid.Children.Add(abortButton, 0, 0);
                buttonsGrid.Children.Add(saveButton, 1, 0);

                // Final order of the content, by row: reason, repetition section, date and time,
                // series period.
                contentLoadSuccessGrid.Children.Add(reason, 0, 0);
                contentLoadSuccessGrid.Children.Add(popupGrid, 0, 2);
                contentLoadSuccessGrid.Children.Add(seriesSamplesGrid, 0, 1);
                contentLoadSuccessGrid.Children.Add(seriesDurationGrid, 0, 3);

                mainGrid.Children.Add(scroll, 0, 0);
                mainGrid.Children.Add(buttonsGrid, 0, 1);
                return mainGrid;
            });
        }
        /// <summary>
        /// Marks the form as changed when the end-date picker loses focus.
        /// </summary>
        private void AppointmentEndDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            valuesChanged = true;
        }
        /// <summary>
        /// Collects the form into a string dictionary keyed by field name, passes it to
        /// DataUiManager.Instance.CreateInstructorDate and acts on the boolean result. Which keys
        /// are sent depends on the all-day switch and the repeat mode. On every path through the
        /// method, both buttons are re-enabled and the progress dialog is hidden before it
        /// finishes.
        /// </summary>
        private async void ConfirmChangesAsync()
        {
            try
            {
                // Disabled first, before any await, so that a second tap can't start a save in
                // parallel.
                saveButton.IsEnabled = false;
                abortButton.IsEnabled = false;
                //Waitingpopup
                var progressConfig = new ProgressDialogConfig()
                    .SetTitle(AppResources.NoticeSaveProgress)
                    .SetIsDeterministic(false)
                    .SetAutoShow(false)
                    .SetMaskType(MaskType.None);
                // With SetAutoShow(false), the dialog appears only when Show is called explicitly.
                waitingDialog = UserDialogs.Instance.Progress(progressConfig);
                waitingDialog.Show();
                var entries = new Dictionary<string, string>();
                // Stays null unless a single appointment or a series begin date supplies it. It is
                // passed to the parent after a successful save.
                DateTime? referenceDate = null;
                // The reason is sent in every case, even when the editor is empty.
                entries.Add("reason", reasonEditor.Text);
                // Times are sent only when the date is not all day. Each one is built on the fixed
                // date in the code with its seconds set to zero, so only the hour and minute carry
                // information; for example, 09:45:30 keeps 9 and 45 and drops the 30 seconds.
                if (!switchButton.IsOn)
                {
                    var fromTimePick = fromTimePicker.Time;
                    var toTimePick = toTimePicker.Time;
                    entries.Add("startTime", DateFormater.ToIso8601String(new DateTime(1899, 12, 30, fromTimePick.Hours, fromTimePick.Minutes, 0)));
                    entries.Add("endTime", DateFormater.ToIso8601String(new DateTime(1899, 12, 30, toTimePick.Hours, toTimePick.Minutes, 0)));
                }
                // Index 0 means never. A single appointment sends its begin and end days as
                // yyyy-MM-dd, and the begin day becomes the reference date. SelectedValue is
                // compared with Equals, so a missing selection throws an exception and ends up in
                // the catch block.
                if (repeatComboBox.SelectedValue.Equals(listRepeat[0]))//"nie"
                {
                    entries.Add("startSingleDate", appointmentBeginDatePicker.Date.ToString("yyyy-MM-dd"));
                    entries.Add("endSingleDate", appointmentEndDatePicker.Date.ToString("yyyy-MM-dd"));
                    referenceDate = appointmentBeginDatePicker.Date;
                }
                else
                {
                    // The series period keys are optional. Each is written only when its nullable
                    // picker holds a date. The reference date follows the series begin and stays
                    // null if there is no begin date.
                    if (beginDatePicker.NullableDate != null)
                    {
                        entries["startSeriesDate"] = ((DateTime)beginDatePicker.NullableDate).ToString("yyyy-MM-dd");
                        referenceDate = (DateTime)beginDatePicker.NullableDate;
                    }
                    if (endDatePicker.NullableDate != null)
                    {
                        entries["endSeriesDate"] = ((DateTime)endDatePicker.NullableDate).ToString("yyyy-MM-dd");
                    }
                    // Weekly: maps the Monday-first index to a Sunday-first number from 1 to 7.
                    // Index 0 (Monday) gives (0+2)%7 = 2. Index 5 (Saturday) gives 7%7 = 0, which
                    // is changed to 7. Index 6 (Sunday) gives 8%7 = 1.
                    if (repeatComboBox.SelectedValue.Equals(listRepeat[1]))//"weekly"
                    {
                        var day = (repetitionComboBox.SelectedIndex + 2) % 7;
                        if (day == 0)
                        {
                            day = 7;
                        }
                        entries.Add("startWeekDay", day.ToString());
                    }
                    else if (repeatComboBox.SelectedValue.Equals(listRepeat[2]))//"monthly")
                    {
                        entries.Add("startMonthDay", (repetitionComboBox.SelectedIndex + 1).ToString());
                    }
                    else //"annually"
                    {
                        // Annually: the range comes from the repetition pickers and is sent as
                        // full yyyy-MM-dd dates.
                        entries.Add("startDayMonth", repetitionBeginDatePicker.Date.ToString("yyyy-MM-dd"));
                        entries.Add("endDayMonth", repetitionEndDatePicker.Date.ToString("yyyy-MM-dd"));
                    }
                }

                // Only a true result counts as success. Both a false result and an exception end
                // in ChangeFailed.
                var createResult = await DataUiManager.Instance.CreateInstructorDate(entries);
                if (createResult)
                {
                    saveButton.IsEnabled = true;
                    abortButton.IsEnabled = true;
                    waitingDialog.Hide();
                    // The parent list is refreshed before this popup closes. DateNotVisible then
                    // receives the reference date, which can be null for a series with no begin
                    // date.
                    parent.PullToRefresh_Refreshing(null, null);
                    popupLayout.Dismiss();
                    parent.DateNotVisible(referenceDate);
                }
                else
                {
                    saveButton.IsEnabled = true;
                    abortButton.IsEnabled = true;
                    waitingDialog.Hide();
                    ChangeFailed();
                }
            }
            catch (Exception ex)
            {
                // The exception is reported to App Center and not rethrown. The null-conditional
                // Hide covers a failure that happens before any progress dialog was created.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                saveButton.IsEnabled = true;
                abortButton.IsEnabled = true;
                waitingDialog?.Hide();
                ChangeFailed();
            }
        }
        /// <summary>
        /// Shows a separate one-button popup with the localized error text. Its OK button closes
        /// only this popup, so the form stays open with its input for another try.
        /// </summary>
        private void ChangeFailed()
        {
            SfPopupLayout popupLayoutFailed = new SfPopupLayout() { };
            popupLayoutFailed.PopupView.HeightRequest = 200;
            if (Device.Idiom == TargetIdiom.Tablet)
                popupLayoutFailed.PopupView.WidthRequest = 400;
            popupLayoutFailed.PopupView.ShowFooter = true;
            popupLayoutFailed.PopupView.ShowHeader = false;
            popupLayoutFailed.PopupView.ShowCloseButton = false;
            popupLayoutFailed.PopupView.PopupStyle.SetAppThemeColor(Syncfusion.XForms.PopupLayout.PopupStyle.OverlayColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutFailed.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutFailed.PopupView.AnimationMode = Syncfusion.XForms.PopupLayout.AnimationMode.None;
            popupLayoutFailed.PopupView.AppearanceMode = Syncfusion.XForms.PopupLayout.AppearanceMode.OneButton;

            DataTemplate footerDataTemplate = new DataTemplate(() =>
            {
                return new eSDefaultButton
                {
                    Text = AppResources.Ok,
                    TransparentBackground = true,
                    HasBorder = false,
                    Command = new Command(() =>
                    {
                        popupLayoutFailed.Dismiss();
                    })
                };
            });

            popupLayoutFailed.PopupView.FooterTemplate = footerDataTemplate;

            DataTemplate contentTemplate = new DataTemplate(() =>///Content for PopupWindow
            {
                Grid ContentGrid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(20, 0, 20, 0)
                };
                var label = new Label
                {
                    StyleId = "instructorDates_failed_popup_content",
                    AutomationId = "instructorDates_failed_popup_content",
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Text = AppResources.instructordate_error,
                    VerticalOptions = LayoutOptions.Center,
                };
                label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                ContentGrid.Children.Add(label, 0, 0);

                var scroll = new ScrollView { Content = ContentGrid };

                return scroll;
            });
            popupLayoutFailed.PopupView.ContentTemplate = contentTemplate;
            popupLayoutFailed.Show(false);
        }
        /// <summary>
        /// Confirmation popup shown over the form. The header's close button closes only the hint
        /// and returns to the form. The footer's OK button closes the hint and then the form as
        /// well, which discards the input. The header title is left empty, so the message text
        /// appears only in the content.
        /// </summary>
        private void ShowDismissHint(string text)
        {
            SfPopupLayout popupLayoutHint = new SfPopupLayout()
            {
            };
            popupLayoutHint.PopupView.HeightRequest = 200;
            if (Device.Idiom == TargetIdiom.Tablet)
                popupLayoutHint.PopupView.WidthRequest = 400;
            popupLayoutHint.PopupView.ShowFooter = true;
            popupLayoutHint.PopupView.ShowHeader = true;
            popupLayoutHint.PopupView.ShowCloseButton = false;
            popupLayoutHint.PopupView.PopupStyle.SetAppThemeColor(Syncfusion.XForms.PopupLayout.PopupStyle.OverlayColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutHint.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutHint.PopupView.AnimationMode = Syncfusion.XForms.PopupLayout.AnimationMode.None;
            popupLayoutHint.PopupView.AppearanceMode = Syncfusion.XForms.PopupLayout.AppearanceMode.OneButton;
            DataTemplate headerDataTemplate = new DataTemplate(() =>///Header for popupWindow
            {
                var grid = new Grid
                {
                    Padding = new Thickness(20, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star},
                        new ColumnDefinition { Width = GridLength.Auto}
                    }
                };
                grid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                var textPopup = new Label
                {
                    StyleId = "popupLayout_header",
                    AutomationId = "popupLayout_header",
                    Text = String.Empty,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HeightRequest = 25,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                textPopup.SetAppThemeColor(Label.TextColorProperty,
                           Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                var closeButton = new eSCloseButton
                {
                    Command = new Command(() =>
                    {
                        popupLayoutHint.Dismiss();
                    }),
                    Margin = new Thickness(0, 5, 0, 0)
                };
                grid.Children.Add(textPopup, 0, 0);
                grid.Children.Add(closeButton, 1, 0);

                return grid;
            });
            popupLayoutHint.PopupView.HeaderTemplate = headerDataTemplate;

            DataTemplate footerDataTemplate = new DataTemplate(() =>
            {
                var stack = new Grid { };
                stack.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                var okButton = new eSDefaultButton
                {
                    Text = AppResources.Ok,
                    TransparentBackground = true,
                    HasBorder = false,
                    Command = new Command(() =>
                    {
                        // Order: the hint closes first, then the form. Both close here, whereas
                        // the header's button closes only the hint.
                        popupLayoutHint.Dismiss();
                        popupLayout.Dismiss();
                    })
                };
                if (Device.RuntimePlatform == Device.iOS)
                {
                    okButton.CustomMargin = new Thickness(0);
                }
                stack.Children.Add(okButton);

                return stack;
            });
            popupLayoutHint.PopupView.FooterTemplate = footerDataTemplate;

            DataTemplate contentTemplate = new DataTemplate(() =>
            {
                Grid ContentGrid = new Grid
                {
                    Padding = new Thickness(20, 0, 20, 0)
                };
                ContentGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));


                var label = new Label
                {
                    StyleId = "instructorDates_failed_popup_content",
                    AutomationId = "instructorDates_failed_popup_content",
                    BackgroundColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Text = text,
                    VerticalOptions = LayoutOptions.Center,
                };
                label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                ContentGrid.Children.Add(label, 0, 0);

                var scroll = new ScrollView { Content = ContentGrid };

                return scroll;
            });
            popupLayoutHint.PopupView.ContentTemplate = contentTemplate;
            popupLayoutHint.Show(false);
        }
        /// <summary>
        /// Cancel follows the same rule as the header's close button.
        /// </summary>
        private void AbortChanges()
        {
            if (valuesChanged)
            {
                ShowDismissHint(AppResources.dismiss_create);
            }
            else
            {
                popupLayout.Dismiss();
            }
        }

        /// <summary>
        /// Any text edit, including clearing the text, marks the form as changed.
        /// </summary>
        private void ReasonEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            valuesChanged = true;
        }

        /// <summary>
        /// While focused, the editor gives up its fixed height of 60 and grows with its text.
        /// </summary>
        private void ReasonEditor_Focused(object sender, FocusEventArgs e)
        {
            reasonEditor.HeightRequest = -1;
            reasonEditor.AutoSize = EditorAutoSizeOption.TextChanges;
        }
        /// <summary>
        /// When editing ends, the editor keeps auto-sizing if its text made it taller than 60;
        /// otherwise it goes back to the fixed height of 60, as a short reason that fits in 60
        /// does.
        /// </summary>
        private void ReasonEditor_Completed(object sender, EventArgs e)
        {
            if (reasonEditor.Height > 60)
            {
                reasonEditor.HeightRequest = -1;
                reasonEditor.AutoSize = EditorAutoSizeOption.TextChanges;
            }
            else
            {
                reasonEditor.HeightRequest = 60;
            }
        }
        /// <summary>
        /// Reapplies the completion rule when the size changes while the editor is not focused. The
        /// first such change is skipped, so the initial layout doesn't trigger it.
        /// </summary>
        private void ReasonEditor_SizeChanged(object sender, EventArgs e)
        {
            if (!reasonEditor.IsFocused)
            {
                if (firstChangeEditor)
                {
                    firstChangeEditor = false;
                }
                else
                {
                    ReasonEditor_Completed(null, null);
                }
            }
        }
        /// <summary>
        /// Marks the form as changed and pulls the appointment begin back when the newly selected
        /// end date is earlier.
        /// </summary>
        private void AppointmentEndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;
            if (e.NewDate < appointmentBeginDatePicker.Date)
            {
                appointmentBeginDatePicker.Date = e.NewDate;
            }
        }
        /// <summary>
        /// Despite its name, it takes property changes. When a Date change puts the begin after the
        /// end, it sets the begin back to the end rather than moving the end.
        /// </summary>
        private void AppointmentBeginDatePicker_DateSelected(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == eSDatePicker.DateProperty.PropertyName)
            {
                if (appointmentBeginDatePicker.Date > appointmentEndDatePicker.Date)
                {
                    appointmentBeginDatePicker.Date = appointmentEndDatePicker.Date;
                }
            }
        }

        /// <summary>
        /// Any change to the weekday or month-day selection marks the form as changed.
        /// </summary>
        private void RepetitionComboBox_ValueChanged(object sender, Syncfusion.XForms.ComboBox.ValueChangedEventArgs e)
        {
            valuesChanged = true;
        }

        /// <summary>
        /// Marks the form as changed and pushes the repetition end forward when the new begin date
        /// is later.
        /// </summary>
        private void RepetitionBeginDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;
            if (e.NewDate > repetitionEndDatePicker.Date)
            {
                repetitionEndDatePicker.Date = e.NewDate;
            }
        }

        /// <summary>
        /// Marks the form as changed and pulls the repetition begin back when the new end date is
        /// earlier.
        /// </summary>
        private void RepetitionEndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;
            if (e.NewDate < repetitionBeginDatePicker.Date)
            {
                repetitionBeginDatePicker.Date = e.NewDate;
            }
        }

        /// <summary>
        /// Reacts only to a property named NullableDate. Other property changes of the repetition
        /// end picker are ignored here.
        /// </summary>
        private void RepetitionEndDatePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "NullableDate"))
            {
                valuesChanged = true;
            }
        }
        /// <summary>
        /// Switches the form between the four repeat modes. It changes which controls are visible,
        /// updates the from-time caption and seeds the repetition controls from the appointment
        /// begin date. The first call is not counted as a change, but later calls are. Each mode is
        /// recognized by comparing e.Value with the localized strings that also fill listRepeat.
        /// </summary>
        private void RepeatComboBox_ValueChanged(object sender, Syncfusion.XForms.ComboBox.ValueChangedEventArgs e)
        {
            if (firstChange)
            {
                firstChange = false;
            }
            else
            {
                valuesChanged = true;
            }
            // Single appointment: only the appointment dates are shown, and all series controls
            // are hidden.
            if (e.Value.Equals(AppResources.never))
            {
                seriesDurationGrid.IsVisible = false;
                repetitionComboBoxPickerGrid.IsVisible = false;
                repetitionBeginDatePicker.IsVisible = false;
                repetitionEndDatePicker.IsVisible = false;
                appointmentBeginDatePicker.IsVisible = true;
                appointmentEndDatePicker.IsVisible = true;
                fromTimePicker.Caption = AppResources.from_daily;
            }
            else if (e.Value.Equals(AppResources.weekly))
            {
                // Weekly: shows the weekday selector and the series period. The appointment date
                // pickers are hidden, but their begin date still preselects the weekday.
                seriesDurationGrid.IsVisible = true;
                repetitionComboBoxPickerGrid.IsVisible = true;
                repetitionBeginDatePicker.IsVisible = false;
                repetitionEndDatePicker.IsVisible = false;
                appointmentBeginDatePicker.IsVisible = false;
                appointmentEndDatePicker.IsVisible = false;
                fromTimePicker.Caption = AppResources.from;
                repetitionComboBox.DataSource = listRepeatWeekly;
                // Converts the Sunday-first DayOfWeek to the Monday-first list index. Monday (1)
                // gives (1-1+7)%7 = 0, and Sunday (0) gives (0-1+7)%7 = 6. Adding 7 keeps the
                // result from going negative for Sunday.
                repetitionComboBox.SelectedItem = listRepeatWeekly[((int)appointmentBeginDatePicker.Date.DayOfWeek - 1 + 7) % 7];
            }
            else if (e.Value.Equals(AppResources.monthly))
            {
                seriesDurationGrid.IsVisible = true;
                repetitionComboBoxPickerGrid.IsVisible = true;
                repetitionBeginDatePicker.IsVisible = false;
                repetitionEndDatePicker.IsVisible = false;
                appointmentBeginDatePicker.IsVisible = false;
                appointmentEndDatePicker.IsVisible = false;
                fromTimePicker.Caption = AppResources.from;
                repetitionComboBox.DataSource = listRepeatMonthly;
                // Day d of the month selects index d-1, which holds the label for d. For example,
                // the 31st selects index 30.
                repetitionComboBox.SelectedItem = listRepeatMonthly[appointmentBeginDatePicker.Date.Day - 1];
            }
            else if (e.Value.Equals(AppResources.annually))
            {
                seriesDurationGrid.IsVisible = true;
                repetitionComboBoxPickerGrid.IsVisible = false;
                repetitionBeginDatePicker.IsVisible = true;
                repetitionEndDatePicker.IsVisible = true;
                appointmentBeginDatePicker.IsVisible = false;
                appointmentEndDatePicker.IsVisible = false;
                fromTimePicker.Caption = AppResources.from_daily;
                // The annual range starts as a copy of the appointment dates. The repetition
                // handlers then keep begin no later than end.
                repetitionBeginDatePicker.Date = appointmentBeginDatePicker.Date;
                repetitionEndDatePicker.Date = appointmentEndDatePicker.Date;
            }
        }
        /// <summary>
        /// If a series begin is set and the newly selected end is earlier, both the nullable date
        /// and the plain Date of the begin picker are moved to the new end. If there is no begin
        /// date, any end is accepted.
        /// </summary>
        private void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;
            if (beginDatePicker.NullableDate != null && e.NewDate < beginDatePicker.Date)
            {
                beginDatePicker.NullableDate = e.NewDate;
                beginDatePicker.Date = e.NewDate;
            }
        }
        private void EndDatePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "NullableDate"))
            {
                valuesChanged = true;
            }
        }
        /// <summary>
        /// Counterpart, comparing against the end picker's NullableDate. This handler leaves an
        /// empty end alone and moves a set end to the same day when the new begin date is later.
        /// </summary>
        private void BeginDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;
            if (endDatePicker.NullableDate != null && e.NewDate > endDatePicker.NullableDate)
            {
                endDatePicker.NullableDate = e.NewDate;
                endDatePicker.Date = e.NewDate;
            }
        }
        /// <summary>
        /// Marks the form as changed only when the series begin's NullableDate changes.
        /// </summary>
        private void BeginDatePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "NullableDate"))
            {
                valuesChanged = true;
            }
        }
        /// <summary>
        /// Row with a label and an input, using fixed widths of 135 for the label and 140 for the
        /// combo box. The combo box is framed by an SfTextInputLayout with no hint or helper text.
        /// </summary>
        private Grid GetComboBoxPickerGrid(string labelText, SfComboBox comboBox)
        {
            Grid myGrid = new Grid
            {
                HeightRequest = 35,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 135},
                    new ColumnDefinition{Width = 140},
                },
            };
            var label = new Label
            {
                StyleId = "popupLayout_comboBoxLabel",
                AutomationId = "popupLayout_comboBoxLabel",
                Text = labelText,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 5, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var comboBoxPicker = new SfTextInputLayout
            {
                StyleId = "popupLayout_comboBoxPicker",
                AutomationId = "popupLayout_comboBoxPicker",
                ShowHint = false,
                ShowHelperText = false,
                InputView = comboBox,
                InputViewPadding = new Thickness(10, 0, 0, 0)
            };
            comboBoxPicker.SetAppThemeColor(SfTextInputLayout.ContainerBackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            myGrid.Children.Add(label, 0, 0);
            myGrid.Children.Add(comboBoxPicker, 1, 0);

            return myGrid;
        }
        /// <summary>
        /// Same row layout with a 155-wide input. It frames the date picker in an SfTextInputLayout
        /// with a calendar icon inside on the trailing side, and tapping the icon calls Focus on
        /// the picker.
        /// </summary>
        private Grid GetNullableDatePickerGrid(string labelText, Xamarin.Forms.DatePicker datePicker)
        {
            Grid myGrid = new Grid
            {
                HeightRequest = 40,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 135},
                    new ColumnDefinition{Width = 155},
                },
            };
            var label = new Label
            {
                StyleId = "popupLayout_datePickerLabel",
                AutomationId = "popupLayout_datePickerLabel",
                Text = labelText,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 6, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            eSDefaultIconButton calendarButton = new eSDefaultIconButton
            {
                StyleIdSuffix = "date_picker",
                HasBorder = false,
                ImageSourceLightMode = App.AppConfiguration.AppStyle.Icons.DatePicker_Black.Name,
                ImageSourceDarkMode = App.AppConfiguration.AppStyle.Icons.DatePicker_Black.Name,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                CustomPadding = new Thickness(0, 0, 0, 0),
                CustomIconMargin = new Thickness(0, 0, 0, 0),
                Command = new Command(() => datePicker.Focus())
            };

            var datePickerWithIcon = new SfTextInputLayout
            {
                StyleId = "popupLayout_datePicker",
                AutomationId = "popupLayout_datePicker",
                ShowHint = false,
                ShowHelperText = false,
                TrailingViewPosition = Syncfusion.XForms.TextInputLayout.ViewPosition.Inside,
                TrailingView = calendarButton,
                InputView = datePicker,
                InputViewPadding = new Thickness(10, 0, 0, 0)
            };
            datePickerWithIcon.SetAppThemeColor(SfTextInputLayout.ContainerBackgroundColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            myGrid.Children.Add(label, 0, 0);
            myGrid.Children.Add(datePickerWithIcon, 1, 0);
            return myGrid;
        }
        /// <summary>
        /// Builds the all-day row and assigns switchButton, which ConfirmChangesAsync reads. The
        /// switch starts off, so times are sent unless the user turns it on.
        /// </summary>
        private Grid GetSwitchButtonGrid()
        {
            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = 135},
                    new ColumnDefinition {Width = 140},

                }
            };
            // The label text is all_day with its first character in upper case, so "all day"
            // becomes "All day".
            var label = new Label
            {
                StyleId = "popupLayout_switchButtonLabel",
                AutomationId = "popupLayout_switchButtonLabel",
                HeightRequest = 25,
                Margin = new Thickness(0, 6, 0, 0),
                Text = AppResources.all_day.First().ToString().ToUpper() + AppResources.all_day.Substring(1),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            label.SetAppThemeColor(Label.TextColorProperty,
                       Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                       Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            switchButton = new eSSwitch()
            {
                Margin = new Thickness(0, 6, 0, 0),
                StyleIdSuffix = "allday",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            // On iOS the top margin is dropped and the switch is shifted 8 units to the left.
            if (Device.RuntimePlatform == Device.iOS)
            {
                switchButton.Margin = new Thickness(-8, 0, 0, 0);
            }
            switchButton.IsOn = false;
            // Listens on the inner SwitchButton rather than on the wrapper, and the handler
            // filters for SfSwitch.IsOnProperty.
            switchButton.SwitchButton.PropertyChanged += SwitchButton_PropertyChanged;
            mainGrid.Children.Add(label, 0, 0);
            mainGrid.Children.Add(switchButton, 1, 0);
            return mainGrid;
        }
        /// <summary>
        /// Disables both time pickers while all-day is on and re-enables them when it is off. The
        /// picked times are kept, and flipping the switch does not mark the form as changed.
        /// </summary>
        private void SwitchButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SfSwitch.IsOnProperty.PropertyName)
            {
                if (switchButton.IsOn)
                {
                    fromTimePicker.IsEnabled = false;
                    toTimePicker.IsEnabled = false;
                }
                else
                {
                    fromTimePicker.IsEnabled = true;
                    toTimePicker.IsEnabled = true;
                }
            }
        }
    }
}
