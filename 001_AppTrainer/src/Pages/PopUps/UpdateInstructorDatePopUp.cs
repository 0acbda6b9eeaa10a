/*
 * Builds and runs a full-screen Syncfusion popup for viewing and editing one instructor date,
 * which is either a single appointment or a weekly, monthly or annual series, and then sends the
 * edits to the data layer. The constructor builds lookup lists and date formats, wires up the
 * header and content templates, and sizes the popup to the device. The content template factory
 * creates every input control, stores it in a field and then calls SetValues to fill the controls
 * from the InstructorDate. Change handlers keep date and time ranges ordered, switch which rows
 * are visible for the chosen repeat mode, and raise a shared valuesChanged flag. Cancel and close
 * use that flag to decide whether to ask before discarding. Save reads the controls back into a
 * fixed set of string properties for the data layer.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Threading;
using AppTrainer.CustomControls;
using AppTrainer.Elements;
using AppTrainer.Elements.Buttons;
using AppTrainer.Elements.Inputs;
using AppTrainer.Localization;
using AppTrainer.Views;
using AppTrainer.VOs;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace AppTrainer.Pages.PopUps
{
    /// <summary>
    /// A ContentPage subclass that never sets its own Content here; the actual UI lives in
    /// popupLayout, whose templates populate most of the control fields below.
    /// </summary>
    public class UpdateInstructorDatePopUp : ContentPage
    {
        /// <summary>
        /// View that opened the popup; it supplies the SizeChanged event used for sizing and is
        /// refreshed after a successful save.
        /// </summary>
        private readonly InstructorDateView parent;
        /// <summary>
        /// Record being edited: SetValues reads it to fill the controls, and its Key identifies the
        /// record on save.
        /// </summary>
        private readonly InstructorDate instructorDate;
        /// <summary>
        /// Created eagerly, unlike the other inputs, so its handlers and styling are attached
        /// inside the content template factory rather than at construction.
        /// </summary>
        private readonly Editor reasonEditor = new Editor();
        /// <summary>
        /// Main popup; it is opened in the constructor and dismissed on save, on close or cancel
        /// without changes, or through the discard confirmation.
        /// </summary>
        private readonly SfPopupLayout popupLayout;
        /// <summary>
        /// Progress dialog shown during save; it is kept in a field so the catch block in
        /// ConfirmChangesAsync can hide it.
        /// </summary>
        private Acr.UserDialogs.IProgressDialog waitingDialog;
        private DatePicker appointmentBeginDatePicker;
        private DatePicker repetitionBeginDatePicker;
        /// <summary>
        /// The appointment-end and repetition-end pickers are built as NotNullable, and the series
        /// begin and end pickers as Nullable, so only the series range can be left empty.
        /// </summary>
        private NullableDatePicker beginDatePicker, endDatePicker, appointmentEndDatePicker, repetitionEndDatePicker;
        private eSTimePicker fromTimePicker, toTimePicker;
        private SfComboBox repeatComboBox, repetitionComboBox;
        private eSTextInputLayout reason;
        private eSSwitch switchButton;
        /// <summary>
        /// Row containers kept as fields so RepeatComboBox_ValueChanged and DisplayMode can toggle
        /// their visibility or enabled state after the template has been built.
        /// </summary>
        private Grid seriesDurationGrid, repetitionComboBoxPickerGrid, repetitionBeginDatePickerGrid, repetitionEndDatePickerGrid, seriesSamplesGrid, appointmentBeginDatePickerGrid, appointmentEndDatePickerGrid, scrollViewGrid;
        private Label header;
        /// <summary>
        /// The order is relied on by index elsewhere: 0 never, 1 weekly, 2 monthly, 3 annually.
        /// SetValues and ConfirmChangesAsync use these indexes, while RepeatComboBox_ValueChanged
        /// compares the selected text with the same resource strings.
        /// </summary>
        private readonly List<string> listRepeat = new List<String> { AppResources.never, AppResources.weekly, AppResources.monthly, AppResources.annually };
        /// <summary>
        /// Localized day names for the current culture, Monday first, so index 0 is Monday and
        /// index 6 is Sunday. The save code turns this index back into a weekday number.
        /// </summary>
        private readonly List<string> listRepeatWeekly = new List<String> { DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Monday), DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Tuesday), DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Wednesday), DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Thursday), DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Friday), DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Saturday), DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Sunday) };
        /// <summary>
        /// Filled in the constructor with 31 entries; index i holds day i+1, so the monthly save
        /// sends SelectedIndex + 1.
        /// </summary>
        private readonly List<string> listRepeatMonthly = new List<String>();
        private eSDefaultButton saveButton, editButton;
        private eSAbortButton abortButton;
        /// <summary>
        /// The value 2 means read-only and any other value means editable; the Edit button changes
        /// it to 1.
        /// </summary>
        private int displayMode;
        /// <summary>
        /// valuesChanged drives the discard confirmation. The firstChange flags let each combo
        /// box's first ValueChanged pass without marking the form dirty, because that first change
        /// comes from the initial selection.
        /// </summary>
        private bool firstChangeRepeatComboBox = true, valuesChanged, firstChangeEditor = true, firstChangeRepetitionComboBox = true;
        /// <summary>
        /// formatLong shows day, month and two-digit year; formatShort has no year and is used by
        /// the repetition pickers, which hold a day and month for annual series.
        /// </summary>
        private string formatLong, formatShort;

        /// <summary>
        /// The order matters here: the lists and formats are built before the templates that use
        /// them, and the popup is created and opened before DisplayMode touches the controls.
        /// valuesChanged is cleared last because filling the controls fires change handlers.
        /// </summary>
        public UpdateInstructorDatePopUp(InstructorDateView parent, InstructorDate instructorDate, int displayMode)
        {
            this.parent = parent;
            this.instructorDate = instructorDate;
            this.displayMode = displayMode;

            // Cultures whose name starts with "de-" get dot-separated formats and all others get
            // slashes, for example 05.03.24 versus 05/03/24.
            if (Thread.CurrentThread.CurrentCulture.Name.StartsWith("de-"))
            {
                formatLong = "dd.MM.yy";
                formatShort = "dd.MM.";
            }
            else
            {
                formatLong = "dd/MM/yy";
                formatShort = "dd/MM";
            }

            // Builds one label per day of the month by appending one of four resource strings
            // chosen by the last digit. 11, 12 and 13 take the plain resource even though they end
            // in 1, 2 or 3. For example 1, 21 and 31 get day_of_the_month_1, 22 gets
            // day_of_the_month_2, and 11 and 15 get day_of_the_month.
            for (int i = 1; i <= 31; ++i)
            {
                if (i == 11 || i == 12 || i == 13)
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

            // Only builds the DataTemplate; its factory, which creates the controls and calls
            // SetValues, runs later when the popup materializes its content.
            var updateInstructorDateTemplate = GetUpdateInstructorDateTemplate();
            // The device size category from the platform service scales the header height below.
            int size = DependencyService.Get<Interfaces.IDeviceSettings>().SizeCategory();

            // Header height is 45 plus 10 per size step above 3, so category 5 gives 65 and any
            // category of 3 or less stays at 45. IsOpen true opens the popup right away, and
            // StaysOpen keeps a tap on the overlay from closing it, so the close and cancel paths
            // handle dismissal.
            popupLayout = new SfPopupLayout
            {
                StyleId = "popupLayout",
                AutomationId = "popupLayout",
                PopupView = { ShowFooter = false, ShowHeader = true, ShowCloseButton = false, IsFullScreen = true, PopupStyle = { OverlayOpacity = 0.7 }, AnimationMode = AnimationMode.None, ContentTemplate = updateInstructorDateTemplate, HeaderTemplate = GetHeaderTemplate(), HeaderHeight = 45 + (Math.Max(size - 3, 0) * 10) },
                Padding = new Thickness(15, 45, 15, 15),
                IsOpen = true,
                StaysOpen = true
            };

            // Overlay and background colors switch automatically between the configured light and
            // dark theme values.
            popupLayout.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayout.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The popup is resized whenever the parent view changes size, for example on rotation.
            // The handler is also called once now to apply the starting size.
            parent.SizeChanged += Parent_SizeChanged;
            Parent_SizeChanged(null, null);
            // DisplayMode reads scrollViewGrid, saveButton and editButton, which are assigned only
            // inside the content template factory, so it relies on that factory having run by this
            // point.
            DisplayMode();
            // Filling the controls fires their change handlers, which set the flag; clearing it
            // here makes the form count as unchanged until the user edits something.
            valuesChanged = false;
        }

        /// <summary>
        /// Chooses a fixed size or full-screen mode for the popup from the platform, idiom and
        /// orientation. The sender and event arguments are not used, which is why the constructor
        /// can pass nulls.
        /// </summary>
        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            // On iOS the popup is never full screen. Phones in landscape get 500x300, phones in
            // portrait get 350x610 or 330x540 depending on screen height, and tablets get 330x660,
            // always centered.
            if (Device.RuntimePlatform == Device.iOS)
            {
                popupLayout.PopupView.IsFullScreen = false;
                popupLayout.PopupView.VerticalOptions = LayoutOptions.Center;
                popupLayout.PopupView.HorizontalOptions = LayoutOptions.Center;
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
                    {
                        popupLayout.PopupView.HeightRequest = 300;
                        popupLayout.PopupView.WidthRequest = 500;
                    }
                    else
                    {
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            // MainDisplayInfo.Height is the display height in pixels for the
                            // current orientation, so taller phones get the larger 350x610 box and
                            // others 330x540.
                            if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height > 1350)
                            {
                                popupLayout.PopupView.WidthRequest = 350;
                                popupLayout.PopupView.HeightRequest = 610;
                            }
                            else
                            {
                                popupLayout.PopupView.WidthRequest = 330;
                                popupLayout.PopupView.HeightRequest = 540;
                            }
                        }
                        else
                        {
                            popupLayout.PopupView.WidthRequest = 330;
                            popupLayout.PopupView.HeightRequest = 660;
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
                // On other platforms phones in landscape get a 400x300 non-full-screen popup,
                // phones in portrait go full screen, and tablets get a centered 330x660 box.
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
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
                        popupLayout.PopupView.IsFullScreen = true;
                        if (Device.Idiom != TargetIdiom.Tablet)
                        {
                            // A HeightRequest of -1 removes any fixed height left from an earlier
                            // landscape pass, so the full-screen popup takes the available height.
                            popupLayout.PopupView.HeightRequest = -1;
                            popupLayout.PopupView.WidthRequest = 400;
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
        /// Applies displayMode to the form: in read-only mode the whole scrollable input area is
        /// disabled and Edit replaces Save. Save and Edit share one cell of the button grid, so
        /// exactly one of them is visible.
        /// </summary>
        private void DisplayMode()
        {
            var isEnabled = true;

            // Only 2 means read-only; 0, 1 or any other value leaves the form editable.
            if (displayMode == 2)
            {
                isEnabled = false;
            }

            scrollViewGrid.IsEnabled = isEnabled;
            saveButton.IsVisible = isEnabled;
            editButton.IsVisible = !isEnabled;

            // The series hint appears each time the form becomes editable for a series entry, both
            // on opening in edit mode and after pressing Edit.
            if (isEnabled && instructorDate.InSeries)
            {
                ShowHint(AppResources.instructordate_edit);
            }
        }

        /// <summary>
        /// Header with a title label and a close button. The label is stored in the header field so
        /// SetValues can replace its text, which means this factory must have run before SetValues.
        /// </summary>
        private DataTemplate GetHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(20, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto }, }
                };

                grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));



                // The default title is the generic resource; SetValues overwrites it with the
                // record's description when one exists.
                header = new Label
                {
                    StyleId = "popupLayout_header",
                    AutomationId = "popupLayout_header",

                    Text = AppResources.instructordate,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));


                // The close button goes through the same dirty check as Cancel instead of
                // dismissing directly.
                var closeButton = new eSCloseButton()
                {
                    Command = new Command(() => CloseButtonClicked()),
                    Margin = new Thickness(0, 5, 0, 0)
                };

                grid.Children.Add(header, 0, 0);
                grid.Children.Add(closeButton, 1, 0);

                return grid;
            });
        }

        /// <summary>
        /// Dismisses right away when nothing was edited; otherwise it shows a confirmation whose OK
        /// button closes both the confirmation and this popup.
        /// </summary>
        private void CloseButtonClicked()
        {
            if (valuesChanged)
            {
                ShowDismissHint(AppResources.dismiss_changes);
            }
            else
            {
                popupLayout.Dismiss();
            }
        }

        /// <summary>
        /// Factory for the whole editable body. It builds every input, stores it in the fields the
        /// handlers use, arranges the sections in a scroll view above a button row, and finally
        /// calls SetValues, so all control fields must be assigned before that last call.
        /// </summary>
        private DataTemplate GetUpdateInstructorDateTemplate()
        {
            return new DataTemplate(() =>
            {
                var template = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(20, 20, 20, 20),
                    RowDefinitions = { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } }
                };
                template.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // Four stacked sections by row: reason (0), repeat settings (1), date and time (2)
                // and series duration (3). The rows, not the order of the Add calls further down,
                // decide the order on screen.
                scrollViewGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto}
                    }
                };

                var scrollView = new ScrollView
                {
                    StyleId = "popupLayout_scrollView",
                    AutomationId = "popupLayout_scrollView",

                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    Content = scrollViewGrid
                };

                scrollView.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                // HeightRequest -1 together with TextChanges auto-size lets the editor grow with
                // its text. The ReasonEditor handlers later switch between this and a fixed
                // 60-unit minimum.
                reasonEditor.HeightRequest = -1;
                reasonEditor.AutoSize = EditorAutoSizeOption.TextChanges;
                reasonEditor.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                // Reason text is capped at 255 characters. SetValues loads the record's
                // description here, and save sends it back under "reason".
                reasonEditor.MaxLength = 255;
                reasonEditor.Placeholder = AppResources.reason;
                reasonEditor.TextChanged += ReasonEditor_TextChanged;
                reasonEditor.Focused += ReasonEditor_Focused;
                reasonEditor.SizeChanged += ReasonEditor_SizeChanged;
                reasonEditor.Completed += ReasonEditor_Completed;
                reasonEditor.SetAppThemeColor(Editor.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.Color), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.Color));
                reasonEditor.SetAppThemeColor(Editor.PlaceholderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Controls.Entry.PlaceholderColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Controls.Entry.PlaceholderColor));

                reason = new eSTextInputLayout()
                {
                    StyleIdSuffix = "popupLayout_reason",
                    InputView = reasonEditor
                };

                // Six rows: header, begin date, end date, all-day switch, from time and to time.
                // The begin and end date rows are hidden for weekly, monthly and annual repeats.
                var appointmentGrid = new Grid
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto}
                    }
                };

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
                appointmentHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));



                // Both pickers start from the current time and one hour later; SetValues replaces
                // these values only when the record has times and is not all-day.
                fromTimePicker = new eSTimePicker()
                {
                    StyleIdSuffix = "from",

                    Caption = AppResources.from_daily,
                    Time = DateTime.Now.TimeOfDay
                };

                toTimePicker = new eSTimePicker()
                {
                    StyleIdSuffix = "to",

                    Caption = AppResources.to,
                    Time = DateTime.Now.AddHours(1).TimeOfDay
                };

                // Keeps from ≤ to by moving the other picker: with from 10:00 and to 11:00,
                // choosing 12:00 for from also sets to 12:00. Any time change marks the form
                // dirty.
                fromTimePicker.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                    {
                        valuesChanged = true;
                        if (fromTimePicker.Time > toTimePicker.Time)
                        {
                            toTimePicker.Time = fromTimePicker.Time;
                        }
                    }
                };

                // The counterpart: choosing a to time earlier than from pulls from down to it, so
                // the saved startTime never exceeds endTime.
                toTimePicker.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                    {
                        valuesChanged = true;
                        if (toTimePicker.Time < fromTimePicker.Time)
                        {
                            fromTimePicker.Time = toTimePicker.Time;
                        }
                    }
                };

                // Plain DatePicker, so the single begin date always has a value and the save code
                // can read Date without a null check.
                appointmentBeginDatePicker = new DatePicker
                {
                    StyleId = "popupLayout_appointmentBeginDatePicker",
                    AutomationId = "popupLayout_appointmentBeginDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Format = formatLong
                };

                appointmentBeginDatePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                appointmentBeginDatePicker.DateSelected += AppointmentBeginDatePicker_DateSelected;

                appointmentBeginDatePickerGrid = GetDatePickerGrid(AppResources.begin, appointmentBeginDatePicker);


                // The end date is nullable in type but built in NotNullable mode. On save an empty
                // value falls back to the begin date.
                appointmentEndDatePicker = new NullableDatePicker(PickerMode.NotNullable, "dd.MM.yy")
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "popupLayout_appointmentEndDatePicker",
                    AutomationId = "popupLayout_appointmentEndDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Format = formatLong
                };

                appointmentEndDatePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                appointmentEndDatePicker.DateSelected += AppointmentEndDatePicker_DateSelected;
                appointmentEndDatePicker.PropertyChanged += AppointmentEndDatePicker_PropertyChanged;


                appointmentEndDatePickerGrid = GetDatePickerGrid(AppResources.End, appointmentEndDatePicker);


                // Row 3 holds the all-day switch; GetSwitchButtonGrid also assigns the
                // switchButton field that SetValues and the save code read.
                appointmentGrid.Children.Add(appointmentHeader, 0, 0);
                appointmentGrid.Children.Add(appointmentBeginDatePickerGrid, 0, 1);
                appointmentGrid.Children.Add(appointmentEndDatePickerGrid, 0, 2);
                appointmentGrid.Children.Add(GetSwitchButtonGrid(), 0, 3);
                appointmentGrid.Children.Add(fromTimePicker, 0, 4);
                appointmentGrid.Children.Add(toTimePicker, 0, 5);

                // Repeat section: header (row 0), the repeat mode (row 1), and the mode-specific
                // inputs in rows 2 and 3.
                seriesSamplesGrid = new Grid
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto}
                    }
                };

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
                seriesSamplesHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                seriesSamplesGrid.Children.Add(seriesSamplesHeader, 0, 0);

                // Bound to listRepeat and not editable, so the selected value is always one of the
                // four resource strings the handlers and the save code compare against.
                repeatComboBox = new SfComboBox
                {
                    StyleId = "popupLayout_repeatComboBox",
                    AutomationId = "popupLayout_repeatComboBox",

                    DataSource = listRepeat,

                    DropDownTextSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    MaximumDropDownHeight = 200,
                    DropDownWidth = 140,
                    TextSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HeightRequest = 30,
                    IsEditableMode = false,
                    ShowClearButton = false
                };

                repeatComboBox.SetAppThemeColor(SfComboBox.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                repeatComboBox.SetAppThemeColor(SfComboBox.DropDownBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                repeatComboBox.SetAppThemeColor(SfComboBox.DropDownTextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // No DataSource yet; RepeatComboBox_ValueChanged assigns the weekday or
                // day-of-month list when weekly or monthly is chosen.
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

                repetitionComboBox.SetAppThemeColor(SfComboBox.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                repetitionComboBox.SetAppThemeColor(SfComboBox.DropDownBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                repetitionComboBox.SetAppThemeColor(SfComboBox.DropDownTextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // Starts hidden. The starting visibility of all rows here matches the "never"
                // layout, so a single appointment displays correctly even if no repeat change
                // handler runs.
                repetitionComboBoxPickerGrid = GetComboBoxPickerGrid(AppResources.every, repetitionComboBox);
                repetitionComboBoxPickerGrid.IsVisible = false;

                repetitionBeginDatePicker = new DatePicker
                {
                    StyleId = "popupLayout_repetitionBeginDatePicker",
                    AutomationId = "popupLayout_repetitionBeginDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Format = formatShort
                };

                repetitionBeginDatePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                repetitionBeginDatePicker.DateSelected += RepetitionBeginDatePicker_DateSelected;

                // The annual "from" and "until" pickers use formatShort because only day and month
                // matter for a yearly repeat.
                repetitionBeginDatePickerGrid = GetDatePickerGrid(AppResources.from, repetitionBeginDatePicker);
                repetitionBeginDatePickerGrid.Margin = new Thickness(0, 5, 0, 0);
                repetitionBeginDatePickerGrid.IsVisible = false;

                // Built in NotNullable mode; if it is still empty on save, endDayMonth falls back
                // to the annual begin date.
                repetitionEndDatePicker = new NullableDatePicker(PickerMode.NotNullable, formatShort)
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "popupLayout_repetitionEndDatePicker",
                    AutomationId = "popupLayout_repetitionEndDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Format = formatShort
                };

                repetitionEndDatePicker.DateSelected += RepetitionEndDatePicker_DateSelected;
                repetitionEndDatePicker.PropertyChanged += RepetitionEndDatePicker_PropertyChanged;

                repetitionEndDatePickerGrid = GetDatePickerGrid(AppResources.until, repetitionEndDatePicker);
                repetitionEndDatePickerGrid.IsVisible = false;

                // The handlers are attached only after all controls they touch exist, because they
                // change the visibility of the date rows and the repetition box.
                repeatComboBox.ValueChanged += RepeatComboBox_ValueChanged;
                repetitionComboBox.ValueChanged += RepetitionComboBox_ValueChanged;

                // The repetition box and the annual end picker both sit in row 3.
                // RepeatComboBox_ValueChanged never shows both at once, since weekly and monthly
                // use the box and annually uses the pickers.
                seriesSamplesGrid.Children.Add(GetComboBoxPickerGrid(AppResources.repeat, repeatComboBox), 0, 1);
                seriesSamplesGrid.Children.Add(repetitionComboBoxPickerGrid, 0, 3);
                seriesSamplesGrid.Children.Add(repetitionBeginDatePickerGrid, 0, 2);
                seriesSamplesGrid.Children.Add(repetitionEndDatePickerGrid, 0, 3);

                // Series begin and end, hidden until a repeating mode is chosen. The two nullable
                // pickers here may stay empty, in which case the series start or end property is
                // sent as null.
                seriesDurationGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto},
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    IsVisible = false
                };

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
                seriesDurationHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // Nullable mode lets the series begin be cleared; an empty value also leaves the
                // save's reference date unset unless the annual branch supplies one.
                beginDatePicker = new NullableDatePicker(PickerMode.Nullable, "dd.MM.yy")
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "popupLayout_beginDatePicker",
                    AutomationId = "popupLayout_beginDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Format = formatLong
                };

                beginDatePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                beginDatePicker.DateSelected += BeginDatePicker_DateSelected;
                beginDatePicker.PropertyChanged += BeginDatePicker_PropertyChanged;

                endDatePicker = new NullableDatePicker(PickerMode.Nullable, "dd.MM.yy")
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    StyleId = "popupLayout_endDatePicker",
                    AutomationId = "popupLayout_endDatePicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Format = formatLong
                };

                endDatePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                endDatePicker.DateSelected += EndDatePicker_DateSelected;
                endDatePicker.PropertyChanged += EndDatePicker_PropertyChanged;

                seriesDurationGrid.Children.Add(seriesDurationHeader, 0, 0);
                seriesDurationGrid.Children.Add(GetDatePickerGrid(AppResources.begin, beginDatePicker), 0, 1);
                seriesDurationGrid.Children.Add(GetDatePickerGrid(AppResources.End, endDatePicker), 0, 2);

                // Two equal columns: Cancel on the left, and Edit or Save stacked in the right
                // cell, where DisplayMode shows exactly one of them.
                var buttonGrid = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() }
                };

                buttonGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                abortButton = new eSAbortButton
                {
                    Text = AppResources.Cancel,
                    Command = new Command(() => AbortChanges())
                };

                // Switches to editable mode in place; DisplayMode then enables the inputs, swaps
                // the buttons and, for series entries, shows the hint.
                editButton = new eSDefaultButton
                {
                    Text = AppResources.edit,
                    Margin = new Thickness(5, 0, 0, 0),
                    Command = new Command(() =>
                    {
                        displayMode = 1;
                        DisplayMode();
                    })
                };

                // The command starts the async save without awaiting it; ConfirmChangesAsync
                // catches its own exceptions.
                saveButton = new eSDefaultButton
                {
                    Text = AppResources.save,
                    Margin = new Thickness(5, 0, 0, 0),
                    Command = new Command(() => ConfirmChangesAsync())
                };

                buttonGrid.Children.Add(abortButton, 0, 0);
                buttonGrid.Children.Add(editButton, 1, 0);
                buttonGrid.Children.Add(saveButton, 1, 0);

                // Each section goes into its own row of scrollViewGrid; see the row layout
                // described where the grid is created.
                scrollViewGrid.Children.Add(reason, 0, 0);
                scrollViewGrid.Children.Add(appointmentGrid, 0, 2);
                scrollViewGrid.Children.Add(seriesSamplesGrid, 0, 1);
                scrollViewGrid.Children.Add(seriesDurationGrid, 0, 3);

                template.Children.Add(scrollView, 0, 0);
                template.Children.Add(buttonGrid, 0, 1);

                // Called last so every control field, including switchButton, already exists. It
                // also needs the header label from the header template to have been created
                // already.
                SetValues();

                return template;
            });
        }

        /// <summary>
        /// Copies the record into the controls. A record with startSingleDate is a single
        /// appointment; otherwise startWeekDay selects weekly, startMonthDay selects monthly, and
        /// any other record is treated as annual. It ends by clearing valuesChanged because setting
        /// the controls fires their change handlers.
        /// </summary>
        private void SetValues()
        {
            //Title
            if (!String.IsNullOrEmpty(instructorDate.Description))
            {
                // Without a description the header keeps the generic title; the reason editor
                // below gets the same description either way.
                header.Text = instructorDate.Description;
            }

            //Reason
            reasonEditor.Text = instructorDate.Description;

            //IsAllDay
            if (!instructorDate.AllDay && (instructorDate.startTime != null || instructorDate.endTime != null))
            {
                // Times are loaded only when the entry is not all-day and at least one time
                // exists. A missing start defaults to 00:00 and a missing end to 23:59, so a
                // record with only an end time of 14:00 shows 00:00–14:00. In every other case the
                // all-day switch is turned on.
                fromTimePicker.Time = instructorDate.startTime != null ? instructorDate.startTime.Value.TimeOfDay : new TimeSpan(0, 0, 0);
                toTimePicker.Time = instructorDate.endTime != null ? instructorDate.endTime.Value.TimeOfDay : new TimeSpan(23, 59, 0);
            }
            else
            {
                // Switching to all-day disables both time pickers through
                // SwitchButton_PropertyChanged; the save then sends no times.
                switchButton.IsOn = true;
            }

            //Single/Series
            if (instructorDate.startSingleDate != null)
            {
                // For a single appointment every date picker gets the single start and end dates,
                // so switching to a repeat mode afterwards starts from the same dates.
                repeatComboBox.SelectedItem = listRepeat[0];
                fromTimePicker.Caption = AppResources.from_daily;
                appointmentBeginDatePicker.Date = instructorDate.startSingleDate.Value.Date;
                appointmentEndDatePicker.NullableDate = instructorDate.endSingleDate?.Date;
                beginDatePicker.NullableDate = instructorDate.startSingleDate?.Date;
                endDatePicker.NullableDate = instructorDate.endSingleDate?.Date;
                repetitionBeginDatePicker.Date = instructorDate.startSingleDate.Value.Date;
                repetitionEndDatePicker.NullableDate = instructorDate.endSingleDate?.Date;
            }
            else
            {
                // For series records the appointment pickers show the From and To dates, which the
                // weekly and monthly handler branches use to preselect the weekday or day of
                // month.
                beginDatePicker.NullableDate = instructorDate.startSeriesDate?.Date;
                endDatePicker.NullableDate = instructorDate.endSeriesDate?.Date;
                appointmentBeginDatePicker.Date = instructorDate.From.Date;
                appointmentEndDatePicker.NullableDate = instructorDate.To.Date;

                if (instructorDate.startWeekDay != null)
                {
                    // On iOS the handler is called directly with null arguments and the handler
                    // then reads SelectedItem, whereas on other platforms only the combo box's own
                    // ValueChanged event reaches it.
                    repeatComboBox.SelectedItem = listRepeat[1];

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        RepeatComboBox_ValueChanged(null, null);
                    }

                    fromTimePicker.Caption = AppResources.from;
                }
                else if (instructorDate.startMonthDay != null)
                {
                    repeatComboBox.SelectedItem = listRepeat[2];

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        RepeatComboBox_ValueChanged(null, null);
                    }

                    fromTimePicker.Caption = AppResources.from;
                }
                else
                {
                    // Any series with neither a weekday nor a month day falls through to annually
                    // and reads startDayMonth.Value, so such records are expected to carry
                    // startDayMonth.
                    repeatComboBox.SelectedItem = listRepeat[3];

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        RepeatComboBox_ValueChanged(null, null);
                    }

                    fromTimePicker.Caption = AppResources.from_daily;
                    // The annual pickers get the stored day and month range; the series begin and
                    // end pickers were already set above.
                    repetitionBeginDatePicker.Date = instructorDate.startDayMonth.Value.Date;
                    repetitionEndDatePicker.NullableDate = instructorDate.endDayMonth?.Date;
                }
            }

            // Clears the flag set by the handlers that fired while the controls were filled.
            valuesChanged = false;
        }

        /// <summary>
        /// Saves the form. The buttons are disabled and a progress dialog shown, the controls are
        /// turned into a dictionary of string properties, and the data layer is awaited. Success
        /// refreshes the parent and closes the popup; failure shows an error hint and keeps the
        /// popup open. Buttons and dialog are restored on every path, including exceptions.
        /// </summary>
        private async void ConfirmChangesAsync()
        {
            try
            {
                saveButton.IsEnabled = false;
                abortButton.IsEnabled = false;

                // Non-deterministic progress with a gradient mask, created with auto-show off and
                // shown explicitly on the next line.
                waitingDialog = Acr.UserDialogs.UserDialogs.Instance.Progress(new Acr.UserDialogs.ProgressDialogConfig().SetTitle(AppResources.NoticeSaveProgress).SetIsDeterministic(false).SetAutoShow(false).SetMaskType(Acr.UserDialogs.MaskType.Gradient));
                waitingDialog.Show();


                // referenceDate is the date passed to the parent after saving. It is the single
                // begin date, the series begin date, or for annual series with no series begin the
                // annual begin date; otherwise it stays null.
                var changedProperties = new Dictionary<string, string>();
                DateTime? referenceDate = null;

                // All eleven keys are always present and start as null, so the data layer gets
                // every property and those not used by the chosen mode are sent as null.
                changedProperties.Add("reason", null);
                changedProperties.Add("startTime", null);
                changedProperties.Add("endTime", null);
                changedProperties.Add("startSingleDate", null);
                changedProperties.Add("endSingleDate", null);
                changedProperties.Add("startSeriesDate", null);
                changedProperties.Add("endSeriesDate", null);
                changedProperties.Add("startWeekDay", null);
                changedProperties.Add("startMonthDay", null);
                changedProperties.Add("startDayMonth", null);
                changedProperties.Add("endDayMonth", null);


                // The description is saved under "reason", matching the way SetValues loads it
                // into the editor.
                changedProperties["reason"] = reasonEditor.Text;

                // All-day entries leave both times null; otherwise only hours and minutes of each
                // picker are sent.
                if (!switchButton.IsOn)
                {
                    var startTime = fromTimePicker.Time;
                    var endTime = toTimePicker.Time;
                    // The time goes into a DateTime with the fixed date part 1899-12-30 and zero
                    // seconds, then into ISO 8601 through DateFormater, so 09:30 is encoded as
                    // that date at 09:30:00.
                    changedProperties["startTime"] = VOs.DateFormater.ToIso8601String(new DateTime(1899, 12, 30, startTime.Hours, startTime.Minutes, 0));
                    changedProperties["endTime"] = VOs.DateFormater.ToIso8601String(new DateTime(1899, 12, 30, endTime.Hours, endTime.Minutes, 0));
                }

                // Index 0 of listRepeat means no repetition, so the single date fields are filled
                // and every series field stays null.
                if (repeatComboBox.SelectedValue.Equals(listRepeat[0]))
                {
                    changedProperties["startSingleDate"] = appointmentBeginDatePicker.Date.ToString("yyyy-MM-dd");

                    referenceDate = appointmentBeginDatePicker.Date;

                    // An empty end date makes the appointment end on its begin day; for example
                    // begin 2024-05-03 with no end sends 2024-05-03 for both.
                    if (appointmentEndDatePicker.NullableDate != null)
                    {
                        changedProperties["endSingleDate"] = ((DateTime)appointmentEndDatePicker.NullableDate).ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        changedProperties["endSingleDate"] = appointmentBeginDatePicker.Date.ToString("yyyy-MM-dd");
                    }
                }
                else
                {
                    // The series begin and end are optional and stay null when their pickers are
                    // empty.
                    if (beginDatePicker.NullableDate != null)
                    {
                        changedProperties["startSeriesDate"] = ((DateTime)beginDatePicker.NullableDate).ToString("yyyy-MM-dd");
                        referenceDate = (DateTime)beginDatePicker.NullableDate;
                    }

                    if (endDatePicker.NullableDate != null)
                    {
                        changedProperties["endSeriesDate"] = ((DateTime)endDatePicker.NullableDate).ToString("yyyy-MM-dd");
                    }

                    // Converts the Monday-first list index into a weekday number with Sunday = 1
                    // through Saturday = 7. Monday has index 0, so (0+2)%7 = 2; Sunday has index
                    // 6, so 8%7 = 1; Saturday has index 5, so 7%7 = 0, which becomes 7.
                    if (repeatComboBox.SelectedValue.Equals(listRepeat[1]))
                    {
                        int weekDay = (repetitionComboBox.SelectedIndex + 2) % 7;
                        if (weekDay == 0)
                        {
                            weekDay = 7;
                        }
                        changedProperties["startWeekDay"] = weekDay.ToString();
                    }
                    else if (repeatComboBox.SelectedValue.Equals(listRepeat[2]))
                    {
                        // listRepeatMonthly index 0 is day 1, so index 14 sends "15".
                        changedProperties["startMonthDay"] = (repetitionComboBox.SelectedIndex + 1).ToString();
                    }
                    else
                    {
                        // Annual series send day-and-month dates as full yyyy-MM-dd values taken
                        // from the repetition pickers.
                        changedProperties["startDayMonth"] = repetitionBeginDatePicker.Date.ToString("yyyy-MM-dd");

                        // The annual begin only serves as reference date when no series begin was
                        // chosen.
                        if (referenceDate == null)
                        {
                            referenceDate = repetitionBeginDatePicker.Date;
                        }
                        // An empty annual end falls back to the annual begin, so the yearly range
                        // covers a single day.
                        if (repetitionEndDatePicker.NullableDate != null)
                        {
                            changedProperties["endDayMonth"] = ((DateTime)repetitionEndDatePicker.NullableDate).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            changedProperties["endDayMonth"] = repetitionBeginDatePicker.Date.ToString("yyyy-MM-dd");
                        }
                    }
                }

                // The data layer receives the record key and the property dictionary and reports
                // success as a boolean; the popup closes only on success.
                if (await DataController.DataUiManager.Instance.UpdateInstructorDate(instructorDate.Key, changedProperties))
                {
                    saveButton.IsEnabled = true;
                    abortButton.IsEnabled = true;

                    waitingDialog.Hide();
                    // Refreshes the parent's list with null event arguments and then gives it the
                    // reference date, which can be null for weekly or monthly series without a
                    // begin date.
                    parent.PullToRefresh_Refreshing(null, null);
                    parent.DateNotVisible(referenceDate);
                    popupLayout.Dismiss();
                }
                else
                {
                    saveButton.IsEnabled = true;
                    abortButton.IsEnabled = true;

                    waitingDialog.Hide();
                    // On a failed update the popup stays open with its edits so the user can retry
                    // or cancel.
                    ShowHint(AppResources.instructordate_error);
                }
            }
            catch (Exception ex)
            {
                saveButton.IsEnabled = true;
                abortButton.IsEnabled = true;

                // The null-conditional call covers an exception thrown before the first dialog is
                // created. Exceptions are reported to App Center Crashes and no message is shown
                // to the user.
                waitingDialog?.Hide();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows a separate small popup with the given text and a single OK button that closes only
        /// this hint. It is used for the series-editing notice and for the save error.
        /// </summary>
        private void ShowHint(string text)
        {
            var popupLayoutHint = new SfPopupLayout
            {
                PopupView = { HeightRequest = 200 }
            };

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutHint.PopupView.WidthRequest = 400;
            }

            // No header and a single footer button; the tablet width of 400 is set above and
            // phones keep the default width.
            popupLayoutHint.PopupView.ShowFooter = true;
            popupLayoutHint.PopupView.ShowHeader = false;
            popupLayoutHint.PopupView.ShowCloseButton = false;
            popupLayoutHint.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutHint.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutHint.PopupView.AnimationMode = AnimationMode.None;
            popupLayoutHint.PopupView.AppearanceMode = AppearanceMode.OneButton;

            // The footer OK button dismisses only the hint; the edit popup underneath stays open.
            var popupFooter = new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var bottomButtonBarOkButton = new eSDefaultButton
                {
                    Text = AppResources.Ok,
                    TransparentBackground = true,
                    HasBorder = false,
                    Command = new Command(() => popupLayoutHint.Dismiss())
                };

                // On iOS the button's custom margin is reset to zero.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    bottomButtonBarOkButton.CustomMargin = new Thickness(0);
                }

                grid.Children.Add(bottomButtonBarOkButton);

                return grid;
            });

            popupLayoutHint.PopupView.FooterTemplate = popupFooter;

            // The message label sits in a scroll view so long text stays reachable within the
            // fixed 200-unit height.
            var popupTemplate = new DataTemplate(() =>
            {
                var scrollViewGrid = new Grid { Padding = new Thickness(20, 0, 20, 0) };
                scrollViewGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var scrollViewLabel = new Label
                {
                    StyleId = "instructorDates_failed_popup_content",
                    AutomationId = "instructorDates_failed_popup_content",
                    BackgroundColor = Color.Transparent,

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Text = text,
                    VerticalOptions = LayoutOptions.Center,
                };
                scrollViewLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                scrollViewGrid.Children.Add(scrollViewLabel, 0, 0);

                return new ScrollView
                {
                    Content = scrollViewGrid
                };
            });

            popupLayoutHint.PopupView.ContentTemplate = popupTemplate;
            // Shows the hint immediately; the argument false is passed to Syncfusion's Show.
            popupLayoutHint.Show(false);
        }

        /// <summary>
        /// Discard confirmation. Its OK button closes both this hint and the edit popup, dropping
        /// unsaved edits, while its header close button closes only the hint so editing can go on.
        /// </summary>
        private void ShowDismissHint(string text)
        {
            var popupLayoutHint = new SfPopupLayout
            {
                PopupView = { HeightRequest = 200 }
            };

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutHint.PopupView.WidthRequest = 400;
            }

            popupLayoutHint.PopupView.ShowFooter = true;
            // Unlike ShowHint this shows a header, so the close button is available as a way back
            // to the form.
            popupLayoutHint.PopupView.ShowHeader = true;
            popupLayoutHint.PopupView.ShowCloseButton = false;
            popupLayoutHint.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutHint.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutHint.PopupView.AnimationMode = AnimationMode.None;
            popupLayoutHint.PopupView.AppearanceMode = AppearanceMode.OneButton;

            // Header with an empty title and a close button that only dismisses the confirmation.
            var popupHeader = new DataTemplate(() =>
            {
                var headerGrid = new Grid
                {
                    Padding = new Thickness(20, 0, 5, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto }, }
                };
                headerGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var headerLabel = new Label
                {
                    StyleId = "popupLayout_header",
                    AutomationId = "popupLayout_header",

                    Text = "",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HeightRequest = 25,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                var closeButton = new eSCloseButton()
                {
                    Command = new Command(() => popupLayoutHint.Dismiss()),
                    Margin = new Thickness(0, 5, 0, 0)
                };

                headerGrid.Children.Add(headerLabel, 0, 0);
                headerGrid.Children.Add(closeButton, 1, 0);

                return headerGrid;
            });

            popupLayoutHint.PopupView.HeaderTemplate = popupHeader;

            // The footer OK button confirms discarding the edits.
            var popupFooter = new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var bottomButtonBarOkButton = new eSDefaultButton
                {
                    Text = AppResources.Ok,
                    TransparentBackground = true,
                    HasBorder = false,
                    Command = new Command(() =>
                    {
                        // The hint is closed before the main popup, so both overlays go away and
                        // nothing is saved.
                        popupLayoutHint.Dismiss();
                        popupLayout.Dismiss();
                    })
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    bottomButtonBarOkButton.CustomMargin = new Thickness(0);
                }

                grid.Children.Add(bottomButtonBarOkButton);

                return grid;
            });

            popupLayoutHint.PopupView.FooterTemplate = popupFooter;

            var popupTemplate = new DataTemplate(() =>
            {
                var scrollViewGrid = new Grid { Padding = new Thickness(20, 0, 20, 0) };
                scrollViewGrid.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

                var scrollViewLabel = new Label
                {
                    StyleId = "instructorDates_failed_popup_content",
                    AutomationId = "instructorDates_failed_popup_content",
                    BackgroundColor = Color.Transparent,

                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Text = text,
                    VerticalOptions = LayoutOptions.Center,
                };
                scrollViewLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                scrollViewGrid.Children.Add(scrollViewLabel, 0, 0);

                return new ScrollView
                {
                    Content = scrollViewGrid
                };
            });

            popupLayoutHint.PopupView.ContentTemplate = popupTemplate;

            popupLayoutHint.Show(false);
        }

        /// <summary>
        /// Cancel uses the same rule as the header close button: it asks first only when
        /// valuesChanged is set.
        /// </summary>
        private void AbortChanges()
        {
            if (valuesChanged)
            {
                ShowDismissHint(AppResources.dismiss_changes);
            }
            else
            {
                popupLayout.Dismiss();
            }
        }

        /// <summary>
        /// While focused, the editor is released from any fixed 60-unit height so it can grow with
        /// each keystroke.
        /// </summary>
        private void ReasonEditor_Focused(object sender, FocusEventArgs e)
        {
            reasonEditor.HeightRequest = -1;
            reasonEditor.AutoSize = EditorAutoSizeOption.TextChanges;
        }

        /// <summary>
        /// When editing ends, an editor up to 60 units tall is fixed at 60 so it keeps a minimum
        /// size; a taller one keeps auto-sizing to its text.
        /// </summary>
        private void ReasonEditor_Completed(object sender, EventArgs e)
        {
            if (reasonEditor.Height <= 60)
            {
                reasonEditor.HeightRequest = 60;
            }
            else
            {
                reasonEditor.HeightRequest = -1;
                reasonEditor.AutoSize = EditorAutoSizeOption.TextChanges;
            }
        }

        /// <summary>
        /// Resizes that happen while unfocused, for example when text is loaded, run the same
        /// minimum-height rule as Completed. While focused the editor is left to auto-size.
        /// </summary>
        private void ReasonEditor_SizeChanged(object sender, EventArgs e)
        {
            if (!reasonEditor.IsFocused)
            {
                ReasonEditor_Completed(null, null);
            }
        }

        /// <summary>
        /// Any text change marks the form dirty, including the one caused by SetValues, which is
        /// why SetValues and the constructor clear the flag afterwards.
        /// </summary>
        private void ReasonEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            valuesChanged = true;
        }

        /// <summary>
        /// Keeps the single appointment range ordered and mirrors it into the annual pickers, so
        /// switching modes starts from the same dates.
        /// </summary>
        private void AppointmentEndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;

            // An end before the begin pulls the begin back: with begin on the 10th, choosing the
            // 8th as end moves the begin, and the annual begin, to the 8th.
            if (e.NewDate < appointmentBeginDatePicker.Date)
            {
                appointmentBeginDatePicker.Date = e.NewDate;
                repetitionBeginDatePicker.Date = appointmentBeginDatePicker.Date;
            }

            // The annual end always follows the appointment end, whether or not the begin was
            // moved.
            repetitionEndDatePicker.NullableDate = e.NewDate;
        }

        /// <summary>
        /// Also catches NullableDate changes made in code or by clearing, which DateSelected does
        /// not report.
        /// </summary>
        private void AppointmentEndDatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, NullableDatePicker.NullableDateProperty.PropertyName))
            {
                valuesChanged = true;
            }
        }

        /// <summary>
        /// The counterpart for the begin date: a begin after a set end pushes the end forward to
        /// it. The annual begin always follows the new begin date.
        /// </summary>
        private void AppointmentBeginDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;

            // When no end is set there is nothing to keep in order; the end only moves when it has
            // a value earlier than the new begin.
            if (appointmentEndDatePicker.NullableDate != null)
            {
                if (e.NewDate > appointmentEndDatePicker.NullableDate)
                {
                    // NullableDate and the underlying Date are both set so the picker's stored
                    // value and its displayed date agree.
                    appointmentEndDatePicker.NullableDate = e.NewDate;
                    appointmentEndDatePicker.Date = e.NewDate;
                    repetitionEndDatePicker.NullableDate = appointmentEndDatePicker.NullableDate;
                }
            }

            repetitionBeginDatePicker.Date = e.NewDate;
        }

        /// <summary>
        /// Keeps the annual range ordered by pushing a set end forward when the new begin is later;
        /// an empty end is left empty.
        /// </summary>
        private void RepetitionBeginDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;

            if (repetitionEndDatePicker.NullableDate != null)
            {
                if (e.NewDate > repetitionEndDatePicker.NullableDate)
                {
                    repetitionEndDatePicker.NullableDate = e.NewDate;
                    repetitionEndDatePicker.Date = e.NewDate;
                }
            }
        }

        /// <summary>
        /// Pulls the annual begin back when the chosen end is earlier; for example an end of 01.03
        /// with a begin of 15.03 moves the begin to 01.03.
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
        /// Marks the form dirty when the annual end value changes in any way, including being
        /// cleared.
        /// </summary>
        private void RepetitionEndDatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, NullableDatePicker.NullableDateProperty.PropertyName))
            {
                valuesChanged = true;
            }
        }

        /// <summary>
        /// The first ValueChanged only clears the flag, so the selection made by SetValues or by
        /// the repeat handler does not count as a user edit; every later change does.
        /// </summary>
        private void RepetitionComboBox_ValueChanged(object sender, Syncfusion.XForms.ComboBox.ValueChangedEventArgs e)
        {
            if (!firstChangeRepetitionComboBox)
            {
                valuesChanged = true;
            }
            else
            {
                firstChangeRepetitionComboBox = false;
            }
        }

        /// <summary>
        /// Marks the form dirty except on the first call, then shows the rows for the chosen repeat
        /// mode and updates the from-time caption. Called with a null e only from SetValues on iOS;
        /// in that case the current SelectedItem decides the mode instead of the event value.
        /// </summary>
        private void RepeatComboBox_ValueChanged(object sender, Syncfusion.XForms.ComboBox.ValueChangedEventArgs e)
        {
            if (!firstChangeRepeatComboBox)
            {
                valuesChanged = true;
            }
            else
            {
                firstChangeRepeatComboBox = false;
            }

            // && binds tighter than ||, so each branch reads as (null e on iOS and SelectedItem
            // equals the list entry) or (non-null e whose Value equals the resource string). The
            // "never" branch shows only the single begin and end date rows.
            if (e == null && Device.RuntimePlatform == Device.iOS && repeatComboBox.SelectedItem.ToString() == listRepeat[0] || e != null && e.Value.Equals(AppResources.never))
            {
                seriesDurationGrid.IsVisible = false;
                repetitionComboBoxPickerGrid.IsVisible = false;
                repetitionBeginDatePickerGrid.IsVisible = false;
                repetitionEndDatePickerGrid.IsVisible = false;
                appointmentBeginDatePickerGrid.IsVisible = true;
                appointmentEndDatePickerGrid.IsVisible = true;
                fromTimePicker.Caption = AppResources.from_daily;
            }
            else if (e == null && Device.RuntimePlatform == Device.iOS && repeatComboBox.SelectedItem.ToString() == listRepeat[1] || e != null && e.Value.Equals(AppResources.weekly))
            {
                seriesDurationGrid.IsVisible = true;
                repetitionComboBoxPickerGrid.IsVisible = true;
                repetitionBeginDatePickerGrid.IsVisible = false;
                repetitionEndDatePickerGrid.IsVisible = false;
                appointmentBeginDatePickerGrid.IsVisible = false;
                appointmentEndDatePickerGrid.IsVisible = false;
                fromTimePicker.Caption = AppResources.from;
                // Weekly shows the series range and the repetition box filled with day names; the
                // single date rows are hidden.
                repetitionComboBox.DataSource = listRepeatWeekly;
                // Preselects the weekday of the appointment begin date, turning DayOfWeek (Sunday
                // = 0) into the Monday-first index: Wednesday gives (3-1+7)%7 = 2 and Sunday gives
                // (0-1+7)%7 = 6.
                repetitionComboBox.SelectedItem = listRepeatWeekly[((int)appointmentBeginDatePicker.Date.DayOfWeek - 1 + 7) % 7];
            }
            else if (e == null && Device.RuntimePlatform == Device.iOS && repeatComboBox.SelectedItem.ToString() == listRepeat[2] || e != null && e.Value.Equals(AppResources.monthly))
            {
                seriesDurationGrid.IsVisible = true;
                repetitionComboBoxPickerGrid.IsVisible = true;
                repetitionBeginDatePickerGrid.IsVisible = false;
                repetitionEndDatePickerGrid.IsVisible = false;
                appointmentBeginDatePickerGrid.IsVisible = false;
                appointmentEndDatePickerGrid.IsVisible = false;
                fromTimePicker.Caption = AppResources.from;
                // Monthly uses the same repetition box with the day-of-month list in place of day
                // names.
                repetitionComboBox.DataSource = listRepeatMonthly;
                // Preselects the begin date's day of month; a date on the 15th selects index 14,
                // the entry for day 15.
                repetitionComboBox.SelectedItem = listRepeatMonthly[appointmentBeginDatePicker.Date.Day - 1];
            }
            else if (e == null && Device.RuntimePlatform == Device.iOS && repeatComboBox.SelectedItem.ToString() == listRepeat[3] || e != null && e.Value.Equals(AppResources.annually))
            {
                // Annually shows the series range and the day-and-month pickers instead of the
                // repetition box.
                seriesDurationGrid.IsVisible = true;
                repetitionComboBoxPickerGrid.IsVisible = false;
                repetitionBeginDatePickerGrid.IsVisible = true;
                repetitionEndDatePickerGrid.IsVisible = true;
                appointmentBeginDatePickerGrid.IsVisible = false;
                appointmentEndDatePickerGrid.IsVisible = false;
                fromTimePicker.Caption = AppResources.from_daily;
            }
        }

        /// <summary>
        /// Keeps the series range ordered: an end before a set begin moves the begin to the end. An
        /// empty begin stays empty.
        /// </summary>
        private void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;

            if (beginDatePicker.NullableDate != null)
            {
                if (e.NewDate < beginDatePicker.Date)
                {
                    beginDatePicker.NullableDate = e.NewDate;
                    beginDatePicker.Date = e.NewDate;
                }
            }
        }

        /// <summary>
        /// Marks the form dirty when the series end changes in code or is cleared, which
        /// DateSelected does not report.
        /// </summary>
        private void EndDatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, NullableDatePicker.NullableDateProperty.PropertyName))
            {
                valuesChanged = true;
            }
        }

        /// <summary>
        /// The counterpart for the series begin: a begin after a set end pushes the end forward; an
        /// empty end is left as it is.
        /// </summary>
        private void BeginDatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            valuesChanged = true;

            if (endDatePicker.NullableDate != null)
            {
                if (e.NewDate > endDatePicker.NullableDate)
                {
                    endDatePicker.NullableDate = e.NewDate;
                    endDatePicker.Date = e.NewDate;
                }
            }
        }

        /// <summary>
        /// Marks the form dirty when the series begin changes in code or is cleared.
        /// </summary>
        private void BeginDatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, NullableDatePicker.NullableDateProperty.PropertyName))
            {
                valuesChanged = true;
            }
        }

        /// <summary>
        /// Builds one labelled row with a fixed 135-unit label column and a 140-unit column holding
        /// the combo box inside a text input layout. A new grid is returned on each call, so
        /// callers keep the reference when they need to toggle it.
        /// </summary>
        private Grid GetComboBoxPickerGrid(string labelText, SfComboBox comboBox)
        {
            var grid = new Grid
            {
                HeightRequest = 35,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 135 },
                    new ColumnDefinition { Width = 140 }
                }
            };

            var label = new Label
            {
                StyleId = "popupLayout_comboBoxLabel",
                AutomationId = "popupLayout_comboBoxLabel",

                Text = labelText,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 5, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var textInputLayout = new SfTextInputLayout
            {
                StyleId = "popupLayout_comboBoxPicker",
                AutomationId = "popupLayout_comboBoxPicker",
                ShowHint = false,
                ShowHelperText = false,
                InputView = comboBox,
                InputViewPadding = new Thickness(10, 0, 0, 0)
            };
            textInputLayout.SetAppThemeColor(SfTextInputLayout.ContainerBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(textInputLayout, 1, 0);

            return grid;
        }

        /// <summary>
        /// Builds one labelled date row: a 135-unit label and a 155-unit input that holds the
        /// picker with a calendar icon inside at its trailing edge. Each call returns a new grid,
        /// which callers store when they need to show or hide it.
        /// </summary>
        private Grid GetDatePickerGrid(string labelText, DatePicker datePicker)
        {
            var grid = new Grid
            {
                HeightRequest = 40,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 135 },
                    new ColumnDefinition { Width = 155 }
                }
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
                LineBreakMode = LineBreakMode.TailTruncation
            };
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Tapping the icon focuses the picker, which opens its date selection. The same icon
            // name is used for light and dark mode.
            var calendarIcon = new eSDefaultIconButton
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

            var textInputLayout = new SfTextInputLayout
            {
                StyleId = "popupLayout_datePicker",
                AutomationId = "popupLayout_datePicker",
                ShowHint = false,
                ShowHelperText = false,
                TrailingViewPosition = ViewPosition.Inside,
                TrailingView = calendarIcon,
                InputView = datePicker,
                InputViewPadding = new Thickness(10, 0, 0, 0)
            };
            textInputLayout.SetAppThemeColor(SfTextInputLayout.ContainerBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(textInputLayout, 1, 0);

            return grid;
        }

        /// <summary>
        /// Builds the all-day row and assigns the switchButton field. It must run before SetValues
        /// and before any save, because both read switchButton.IsOn.
        /// </summary>
        private Grid GetSwitchButtonGrid()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 135 },
                    new ColumnDefinition { Width = 140 }
                }
            };

            // The label text is the all_day resource with its first character upper-cased and the
            // rest unchanged.
            var label = new Label
            {
                StyleId = "popupLayout_switchButtonLabel",
                AutomationId = "popupLayout_switchButtonLabel",

                HeightRequest = 25,
                Text = AppResources.all_day[0].ToString().ToUpper() + AppResources.all_day.Substring(1),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            switchButton = new eSSwitch
            {
                StyleIdSuffix = "allday",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            // On iOS the switch gets a negative left margin of 8 units.
            if (Device.RuntimePlatform == Device.iOS)
            {
                switchButton.Margin = new Thickness(-8, 0, 0, 0);
            }

            // The switch starts off, so the time pickers start enabled; SetValues turns it on for
            // all-day entries or entries without times.
            switchButton.IsOn = false;
            // The handler listens to the inner SwitchButton of the custom control and reacts only
            // to its IsOn property.
            switchButton.SwitchButton.PropertyChanged += SwitchButton_PropertyChanged;

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(switchButton, 1, 0);

            return grid;
        }

        /// <summary>
        /// Marks the form dirty and disables both time pickers while all-day is on, enabling them
        /// again when it is off. Save reads switchButton.IsOn to decide whether to send any times.
        /// </summary>
        private void SwitchButton_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SfSwitch.IsOnProperty.PropertyName)
            {
                valuesChanged = true;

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
