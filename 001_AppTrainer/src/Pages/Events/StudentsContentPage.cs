/*
 * Builds an editing page for the students of one event: a header with the event's time and
 * description, an accordion with one collapsible entry per student, and a Cancel/Save row. A
 * StudentRepository serves as both data source and binding context, and each accordion entry binds
 * to one Student so that its checkbox, absence spinner and remark editor write into that student.
 * On save, the current students are compared by index with a fresh StudentRepository, and each
 * changed student is sent to DataUiManager.ChangeStudentState. After a save, the page either pops
 * itself or shows an error alert. The accordion field must be set before UpdateAccordionItems
 * runs, and items are rebuilt whenever a participation checkbox changes.
 */
using System;
using AppTrainer.Elements.Buttons;
using AppTrainer.Elements.Inputs;
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Syncfusion.XForms.Accordion;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.SfNumericUpDown.XForms;
using Acr.UserDialogs;
using AppTrainer.DataController;
using System.Threading.Tasks;
using AppTrainer.Pages.Appointment;
using Microsoft.AppCenter.Crashes;

namespace AppTrainer.Pages.Events
{
    /// <summary>
    /// Page for editing participation, absence and remark of each student of an event, opened from
    /// an AppointmentDetailPageEvent.
    /// </summary>
    public class StudentsContentPage : ContentPage

    {
        /// <summary>
        /// Three-row layout (header, accordion, buttons) whose margin is adjusted by the
        /// SizeChanged handler.
        /// </summary>
        private readonly Grid mainGrid;
        /// <summary>
        /// Holds the details grid of the most recently built accordion entry; each GetContentGrid
        /// call replaces it.
        /// </summary>
        private Grid detailsGrid;
        /// <summary>
        /// Upper bound for the absence spinner, so a student can be marked absent for at most the
        /// event's length.
        /// </summary>
        private readonly double durationInMinutes;
        /// <summary>
        /// Current, editable student list; its entries are the binding contexts of the accordion
        /// items and are compared against a fresh repository on save.
        /// </summary>
        private StudentRepository viewModel;
        private SfAccordion accordion;
        /// <summary>
        /// Supplies the header texts and the Key passed with every student change.
        /// </summary>
        private readonly Event appointment;
        /// <summary>
        /// Page that is refreshed on construction and after a successful save.
        /// </summary>
        private readonly AppointmentDetailPageEvent parent;

        public StudentsContentPage(AppointmentDetailPageEvent parent, double durationInMinutes, Event appointment)
        {
            this.parent = parent;
            this.appointment = appointment;
            StyleId = "students_content_page";
            AutomationId = "students_content_page";
            Title = AppResources.participations;
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Main),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Main));
            this.durationInMinutes = durationInMinutes;
            // The handler only changes the main grid's margin on iOS, depending on orientation.
            SizeChanged += StudentsContentPage_SizeChanged;

            // The repository becomes the page's binding context; per-item bindings are then
            // overridden with individual Student objects.
            viewModel = new StudentRepository();
            BindingContext = viewModel;

            // The middle row is Star so the accordion takes the remaining height between the
            // auto-sized header and button rows.
            mainGrid = new Grid()
            {
                StyleId = "student_content_page_maingrid",
                AutomationId = "student_content_page_maingrid",
                Padding = new Thickness(Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding * 2),
                Margin = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Star},
                    new RowDefinition{Height = GridLength.Auto},
                }
            };

            mainGrid.Children.Add(GetMainHeaderGrid(), 0, 0);
            mainGrid.Children.Add(GetAccordion(), 0, 1);
            mainGrid.Children.Add(GetConfirmGrid(), 0, 2);

            Content = mainGrid;
            // Called without awaiting, so page construction does not wait for the parent refresh
            // to finish.
            parent.Refresh();
        }

        /// <summary>
        /// Builds the two-line coloured header: event day and time range on top, description and
        /// subsubject below; both lines truncate to a single line.
        /// </summary>
        private Grid GetMainHeaderGrid()
        {
            var grid = new Grid()
            {
                StyleId = "student_content_page_header_grid",
                AutomationId = "student_content_page_header_grid",
                BackgroundColor = Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor),
                Padding = new Thickness(15, 15, 10, 15),
                RowDefinitions = {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                }
            };
            grid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor));

            var dateValue = new Label
            {
                StyleId = "student_content_page_header_date_label",
                AutomationId = "student_content_page_header_date_label",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                Text = $"{appointment.From:dddd, dd. MMMM yyyy} / {string.Format(AppResources.date_time_from_until_2, DateFormater.GetTime(appointment.From), DateFormater.GetTime(appointment.To))}",
            };
            dateValue.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            var roomValue = new Label
            {
                StyleId = "student_content_page_header_description_label",
                AutomationId = "student_content_page_header_description_label",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                Text = $"{appointment.DescriptionString} / {appointment.SubsubjectString}"
            };
            roomValue.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            grid.Children.Add(dateValue, 0, 0);
            grid.Children.Add(roomValue, 0, 1);
            return grid;
        }

        /// <summary>
        /// Wraps the accordion in a grid, assigns the accordion field and fills it;
        /// UpdateAccordionItems needs that field, so the assignment must come first.
        /// </summary>
        private Grid GetAccordion()
        {
            var grid = new Grid();
            accordion = new SfAccordion()
            {
                StyleId = "student_content_page_accordion",
                AutomationId = "student_content_page_accordion",
                Margin = new Thickness(0, 5, 0, 0),
                BackgroundColor = Color.Transparent,

                ExpandMode = ExpandMode.SingleOrNone,
                ItemSpacing = 5
            };

            UpdateAccordionItems();

            accordion.Collapsing += Accordion_Collapsing;
            accordion.Expanding += Accordion_Expanding;

            grid.Children.Add(accordion);
            return grid;
        }

        /// <summary>
        /// Rebuilds every accordion entry from viewModel.Students, in list order, discarding the
        /// previous items and their controls.
        /// </summary>
        private void UpdateAccordionItems()
        {
            // Clearing first keeps exactly one entry per student even when called repeatedly, as
            // the checkbox handler does.
            accordion.Items.Clear();

            for (var i = 0; i < viewModel.Students.Count; i++)
            {
                accordion.Items.Add(GetItemTemplate(viewModel.Students[i]));
            }
        }

        private void Accordion_Expanding(object sender, ExpandingAndCollapsingEventArgs e)
        {
        }

        private void Accordion_Collapsing(object sender, ExpandingAndCollapsingEventArgs e)
        {
        }

        /// <summary>
        /// Saves every changed student in sequence behind a modal progress dialog, then refreshes
        /// the parent and pops the page, or shows an error alert if any save did not succeed. It is
        /// async void, so the Save command starts it without awaiting and exceptions are handled
        /// inside.
        /// </summary>
        private async void ConfirmChangesAsync()
        {
            IProgressDialog waitingDialog = null;
            try
            {
                ProgressDialogConfig config = new ProgressDialogConfig()
                           .SetTitle(AppResources.NoticeSaveProgress)
                           .SetIsDeterministic(false)
                           .SetAutoShow(false)
                           .SetMaskType(MaskType.Black);

                // Declared outside the try so the catch block can hide it; it stays null if the
                // dialog could not be created.
                waitingDialog =
                    UserDialogs.Instance.Progress(config);
                waitingDialog.Show();

                // A fresh repository serves as the unedited baseline; it must list the same
                // students in the same order and be at least as long as viewModel.Students, since
                // entries are matched by index.
                var originalStudents = new StudentRepository().Students;
                // changes becomes true once any save succeeds and failed once any save does not;
                // both only ever switch from false to true, so a mix of outcomes sets both.
                var changes = false;
                var failed = false;
                for (var i = 0; i < viewModel.Students.Count; i++)
                {
                    // A student is sent only when the IDs at the same index match and absence,
                    // participation or remark differ; unchanged students cause no call at all.
                    if (originalStudents[i].StudentId == viewModel.Students[i].StudentId &&
                        (originalStudents[i].StudentAbsenceInMinutes != viewModel.Students[i].StudentAbsenceInMinutes ||
                         originalStudents[i].StudentParticipationConfirmed != viewModel.Students[i].StudentParticipationConfirmed ||
                         !string.Equals(originalStudents[i].StudentRemark, viewModel.Students[i].StudentRemark)))
                    {
                        // An absence of 0 is sent as null, so 0 minutes means no absence; for
                        // example 15 is sent as 15, while 0 becomes null.
                        var absenceInMinutes = viewModel.Students[i].StudentAbsenceInMinutes == 0 ? null : viewModel.Students[i].StudentAbsenceInMinutes;
                        // Both the new values and the original absence and participation are
                        // passed, along with the event key and the student key.
                        var result = await DataUiManager.Instance.ChangeStudentState(appointment.Key, viewModel.Students[i].Key, absenceInMinutes, viewModel.Students[i].StudentRemark, viewModel.Students[i].StudentParticipationConfirmed, originalStudents[i].StudentAbsenceInMinutes, originalStudents[i].StudentParticipationConfirmed);
                        if (!changes)
                        {
                            changes = result.Result == CheckResultEnum.Success;
                        }
                        if (!failed)
                        {
                            failed = result.Result != CheckResultEnum.Success;
                        }
                    }
                }
                // With no differing students neither flag is set, so the dialog is hidden and the
                // page pops without any save call.
                if (changes)
                {
                    // The parent is refreshed when at least one save succeeded, even if another
                    // one failed.
                    await parent.Refresh();
                    waitingDialog.Hide();
                }
                // Any unsuccessful save keeps the page open with its edits and shows the alert;
                // the alert is started without awaiting here.
                if (failed)
                {
                    waitingDialog.Hide();
                    ChangeFailedAsync();
                }
                else
                {
                    waitingDialog.Hide();
                    Navigation.PopAsync();
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are reported to App Center and the user sees the save error alert.
                Crashes.TrackError(ex);
                waitingDialog?.Hide();
                // The alert is awaited here, unlike the one in the failure branch above.
                await ChangeFailedAsync();
            }
        }



        /// <summary>
        /// Leaves the page without saving; edits only lived in viewModel and are dropped with the
        /// page.
        /// </summary>
        private void Abort()
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Creates one collapsed accordion entry for a student; setting BindingContext to the
        /// student makes the header and content bindings resolve against that Student.
        /// </summary>
        private AccordionItem GetItemTemplate(Student s)
        {
            var rootGrid = new AccordionItem
            {
                StyleId = "student_content_page_accordion_item",
                AutomationId = "student_content_page_accordion_item",
                BackgroundColor = Color.Transparent,
                Header = GetHeaderGrid(),
                IsExpanded = false,
                Content = GetContentGrid(),
                BindingContext = s,
            };
            rootGrid.SetAppThemeColor(AccordionItem.HeaderBackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            rootGrid.SetAppThemeColor(AccordionItem.IconColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            return rootGrid;
        }

        /// <summary>
        /// Builds the expandable part of an entry: separator, absence spinner row and remark row,
        /// stacked in three auto-height rows.
        /// </summary>
        private Grid GetContentGrid()
        {
            var rootGrid = new Grid()
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 5)
            };

            detailsGrid = new Grid
            {
                Padding = new Thickness(38, 0, 0, 0),
                RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto },
                        new RowDefinition {Height = GridLength.Auto },
                        new RowDefinition {Height = GridLength.Auto }
                    }
            };

            detailsGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The whole details area is enabled only while the student's participation is
            // confirmed, so absence and remark cannot be edited otherwise.
            detailsGrid.SetBinding(VisualElement.IsEnabledProperty, "StudentParticipationConfirmed");

            var separator = new BoxView
            {
                StyleId = "student_content_page_accordion_item_separator",
                AutomationId = "student_content_page_accordion_item_separator",
                HeightRequest = 1,
                WidthRequest = 100,
                Margin = new Thickness(10, 0, 10, 0)
            };
            separator.SetAppThemeColor(BoxView.ColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Light),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Light));

            var firstRow = new Grid
            {
                Padding = new Thickness(10, 10, 10, 10),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
            };

            firstRow.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var speakerDurationLabel = new Label
            {
                Text = AppResources.absence_in_minutes,
                StyleId = "student_content_page_accordion_item_numericUpDown_label",
                AutomationId = "student_content_page_accordion_item_numericUpDown_label",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
            };
            speakerDurationLabel.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Absence input from 0 to durationInMinutes in steps of 5, whole numbers only and
            // never empty.
            var numerics = new SfNumericUpDown()
            {
                StyleId = "student_content_page_accordion_item_numericUpDown",
                AutomationId = "student_content_page_accordion_item_numericUpDown",
                FormatString = "n",
                MaximumDecimalDigits = 0,
                AllowNull = false,
                Minimum = 0,
                Maximum = durationInMinutes,
                SpinButtonAlignment = SpinButtonAlignment.Right,
                StepValue = 5,
                WidthRequest = 130,
                HorizontalOptions = LayoutOptions.Center,
                TextAlignment = TextAlignment.Center,
                BorderColor = Color.Transparent
            };
            numerics.SetAppThemeColor(SfNumericUpDown.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            numerics.SetAppThemeColor(SfNumericUpDown.UpDownButtonColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // Writes into the bound student's StudentAbsenceInMinutes, which the save compares
            // against the baseline.
            numerics.SetBinding(SfNumericUpDown.ValueProperty, "StudentAbsenceInMinutes");

            firstRow.Children.Add(speakerDurationLabel, 0, 0);
            firstRow.Children.Add(numerics, 1, 0);

            var secondRow = new Grid
            {
                Padding = new Thickness(10, 10, 10, 10),
                RowDefinitions =
                        {
                            new RowDefinition {Height = GridLength.Auto},
                            new RowDefinition {Height = GridLength.Auto},
                        }
            };
            secondRow.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var remarkLabel = new Label()
            {
                Text = AppResources.remark,
                StyleId = "student_content_page_accordion_item_remark_label",
                AutomationId = "student_content_page_accordion_item_remark_label",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent
            };
            remarkLabel.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            var remark = new Editor
            {
                StyleId = "student_content_page_accordion_item_remark_editor",
                AutomationId = "student_content_page_accordion_item_remark_editor",
                HeightRequest = 90,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Placeholder = string.Empty
            };
            remark.SetAppThemeColor(Editor.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            remark.SetAppThemeColor(Editor.PlaceholderColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            // MaxLength limits unter Backend < 2127 auf die ersten 255 Zeichen
            if (Settings.CurrentApiVersion < 2127)
            {
                remark.MaxLength = 255;
            }
            // The remark text binds to StudentRemark, compared with string.Equals on save, so an
            // empty string and null count as different.
            remark.SetBinding(Editor.TextProperty, "StudentRemark");


            // Wraps the editor in the app's input layout for consistent styling.
            var remark_input = new eSTextInputLayout
            {
                StyleIdSuffix = "student_content_page_accordion_item_remark_editor_input",
                InputView = remark
            };

            secondRow.Children.Add(remarkLabel, 0, 0);
            secondRow.Children.Add(remark_input, 0, 1);


            detailsGrid.Children.Add(separator, 0, 0);
            detailsGrid.Children.Add(firstRow, 0, 1);
            detailsGrid.Children.Add(secondRow, 0, 2);

            rootGrid.Children.Add(detailsGrid, 0, 0);
            return rootGrid;
        }

        /// <summary>
        /// Builds an entry header: a two-state checkbox bound to StudentParticipationConfirmed and
        /// the student's name, truncated to one line.
        /// </summary>
        private View GetHeaderGrid()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 10, 0, 10),
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star }
                }
            };
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            var participationConfirmed = new SfCheckBox
            {
                StyleId = "student_content_page_accordion_item_checkbox",
                AutomationId = "student_content_page_accordion_item_checkbox",
                BorderWidth = 1,
                IsThreeState = false,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = string.Empty,
                VerticalOptions = LayoutOptions.Center
            };
            participationConfirmed.SetAppThemeColor(ToggleButton.CheckedColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel2),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel2));
            participationConfirmed.SetAppThemeColor(SfCheckBox.TickColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            participationConfirmed.SetBinding(ToggleButton.IsCheckedProperty, "StudentParticipationConfirmed");
            // Every header checkbox shares one handler that resets absences and rebuilds the list.
            participationConfirmed.StateChanged += CheckBox_StateChanged;

            var label = new Label
            {
                StyleId = "student_content_page_accordion_item_header_label",
                AutomationId = "student_content_page_accordion_item_header_label",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };
            label.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
            label.SetBinding(Label.TextProperty, "StudentName");

            grid.Children.Add(participationConfirmed, 0, 0);
            grid.Children.Add(label, 1, 0);

            return grid;
        }

        /// <summary>
        /// Reacts to a participation checkbox change by zeroing the absence of every student whose
        /// participation is not confirmed, then rebuilding all entries. The rebuild recreates every
        /// item collapsed, because GetItemTemplate sets IsExpanded to false.
        /// </summary>
        private void CheckBox_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Goes two levels up from the checkbox and casts that element to SfAccordion; the
            // reset and rebuild only run when that element is not null.
            var parent = (SfAccordion)((SfCheckBox)sender).Parent.Parent;
            if (parent != null)
            {
                for (var i = 0; i < viewModel.Students.Count; i++)
                {
                    // Compared with != true, so a null participation is treated like unconfirmed
                    // and also gets its absence reset to 0.
                    if (viewModel.Students[i].StudentParticipationConfirmed != true)
                    {
                        viewModel.Students[i].StudentAbsenceInMinutes = 0;
                    }
                }
                UpdateAccordionItems();
            }
        }

        /// <summary>
        /// Builds the bottom row with Cancel and Save in two equal-width columns.
        /// </summary>
        private Grid GetConfirmGrid()
        {
            var grid = new Grid
            {
                RowDefinitions = {

                    new RowDefinition{Height = GridLength.Auto},
                },
               ColumnDefinitions = {
                   new ColumnDefinition{Width = GridLength.Star},
                   new ColumnDefinition{Width = GridLength.Star}
                }
            };

            // Adds 10 units of bottom padding on iOS only.
            if (Device.RuntimePlatform == "iOS")
            {
                grid.Padding = new Thickness(0, 0, 0, 10);
            }

            var back = new eSAbortButton
            {
                Text = AppResources.Cancel,
                TransparentBackground = true,
                Command = new Command(() =>
                {
                    Abort();
                })
            };

            var next = new eSDefaultButton
            {
                Text = AppResources.save,
                TransparentBackground = true,
                Margin = new Thickness(5, 0, 0, 0),
                Command = new Command(() =>
                {
                    // Starts the save without awaiting; ConfirmChangesAsync handles its own errors
                    // and navigation.
                    ConfirmChangesAsync();
                })

            };

            grid.Children.Add(back, 0, 0);
            grid.Children.Add(next, 1, 0);

            return grid;

        }

        /// <summary>
        /// On iOS, shifts the main grid 30 units right in landscape on frameless phones, and resets
        /// the margin in portrait. Landscape on other iOS devices leaves the margin unchanged, and
        /// other platforms are never touched.
        /// </summary>
        private void StudentsContentPage_SizeChanged(object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (DependencyService.Get<IDeviceSettings>().Frameless() && Device.Idiom != TargetIdiom.Tablet)
                    {
                        mainGrid.Margin = new Thickness(30, 0, 0, 0);
                    }
                }
                else
                {
                    mainGrid.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Shows the generic save-error alert; ConfigureAwait(true) resumes on the captured context
        /// after the user closes it.
        /// </summary>
        private async Task ChangeFailedAsync()
        {
            await this.DisplayAlert(AppResources.Hint, AppResources.error_saving_changes, AppResources.Ok)
                .ConfigureAwait(true);
        }
    }
}
