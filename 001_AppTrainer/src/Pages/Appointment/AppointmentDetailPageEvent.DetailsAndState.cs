/*
 * Builds two blocks of the event detail page from the current event: a date and time block whose
 * room line opens a resources popup, and a state block whose segmented control lets the user pick
 * a new state for confirmation. Both methods assign the page's label and control fields as they
 * build, so each call replaces the views that other page code writes to. Colours come in light and
 * dark pairs from the app configuration. The segment texts, stateSegments and the tapped index
 * must stay aligned, since segment i both requests stateSegments[i] and is quoted as texts[i].
 */
using System;
using AppTrainer.Elements.Buttons;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace AppTrainer.Pages.Appointment
{
    public partial class AppointmentDetailPageEvent : ContentPage
    {
        /// <summary>
        /// The state requested by each segment, in segment order. "Confirmed" requests pending, as
        /// the participation pop-up does, so the participant list opens next; questionable is sent
        /// as negotiation, canceled as rejected.
        /// </summary>
        static readonly States[] stateSegments = { States.pending, States.negotation, States.rejected };

        /// <summary>
        /// Date and time block, with the room below a short separator when the event has one.
        /// LoadData fills the labels.
        /// </summary>
        private Grid GetDetails()
        {
            // The top margin of 5 leaves a gap above this block; padding is 20 left, 15 top and
            // bottom, and 10 right.
            Grid detailGrid = new Grid { Margin = new Thickness(0, 5, 0, 0), Padding = new Thickness(20, 15, 10, 15) };
            // SetAppThemeColor gives each colour a light and a dark value, so the block follows
            // theme changes without being rebuilt.
            detailGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            // The inner grid is centred both ways within the padded block, with a transparent
            // background so the block colour shows through.
            Grid innerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Assigned to the page field on each call, so only the views from the latest build are
            // the ones filled later.
            date = new Label
            {
                StyleId = "appointment_event_date",
                AutomationId = "appointment_event_date",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            date.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The -6 top margin pulls the time line up under the date.
            timespan = new Label
            {
                StyleId = "appointment_event_timespan",
                AutomationId = "appointment_event_timespan",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(0, -6, 0, 0)
            };
            timespan.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Margins of 100 on each side keep the 2-unit-high line short, 200 narrower than its
            // column, with 8 below it.
            BoxView separator = new BoxView { HeightRequest = 2, WidthRequest = 2, Margin = new Thickness(100, 0, 100, 8) };
            separator.SetAppThemeColor(BoxView.ColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Separators.Dark),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Separators.Dark));

            room = new Label
            {
                StyleId = "appointment_event_room",
                AutomationId = "appointment_event_room",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, Device.RuntimePlatform == Device.Android ? -12 : -8, 0, 0)
            };
            room.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // The room is one of the event's resources: a tap on it opens their list, a popup built
            // as the lecturer popup is; AppointmentDetailPageEvent_SizeChanged sizes it.
            popupLayoutResources = new SfPopupLayout { PopupView = { HeightRequest = 400 } };
            // Tablets get a fixed width of 400; phones keep the popup's default width.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutResources.PopupView.WidthRequest = 400;
            }
            // The size category comes from the platform's IDeviceSettings service each time the
            // block is built.
            int sizeCategory = DependencyService.Get<Interfaces.IDeviceSettings>().SizeCategory();
            // The header grows by 10 per size step above 3: categories up to 3 give 45, and
            // category 5 gives 45 + 2 × 10 = 65.
            popupLayoutResources.PopupView.HeaderHeight = 45 + (Math.Max(sizeCategory - 3, 0) * 10);
            popupLayoutResources.PopupView.ShowFooter = false;
            popupLayoutResources.PopupView.ShowHeader = true;
            // The built-in close button is off; the header template adds its own.
            popupLayoutResources.PopupView.ShowCloseButton = false;
            popupLayoutResources.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            // An overlay at 70% opacity dims the page behind the popup.
            popupLayoutResources.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutResources.PopupView.AnimationMode = AnimationMode.None;
            // The template lambda runs when the popup builds its header, not here.
            popupLayoutResources.PopupView.HeaderTemplate = new DataTemplate(() =>
            {
                Grid header = new Grid { Padding = new Thickness(15, 0, 5, 0) };
                // The title takes the remaining width and the close button only what it needs.
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                header.SetAppThemeColor(BackgroundColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
                Label resourcesPopup = new Label
                {
                    StyleId = "appointment_event_resources_popup_header",
                    AutomationId = "appointment_event_resources_popup_header",
                    Text = AppResources.resources,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 13, 0, 0) : new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                resourcesPopup.SetAppThemeColor(Label.TextColorProperty,
                    Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));
                header.Children.Add(resourcesPopup, 0, 0);
                // The close button calls Dismiss on this popup and sits in the Auto column.
                header.Children.Add(new eSCloseButton { Command = new Command(() => popupLayoutResources.Dismiss()), Margin = new Thickness(0, 5, 0, 0) }, 1, 0);
                return header;
            });
            popupLayoutResources.PopupView.ContentTemplate = GetResourcesTemplate();
            TapGestureRecognizer roomTap = new TapGestureRecognizer();
            roomTap.Tapped += (sender, args) => popupLayoutResources.Show(false);
            // The tap handler is attached to the room label even when the room row ends up not
            // being added below.
            room.GestureRecognizers.Add(roomTap);

            innerGrid.Children.Add(date, 0, 0);
            innerGrid.Children.Add(timespan, 0, 1);
            // The content is rebuilt on every refresh, so the room row follows the current event.
            if (!String.IsNullOrEmpty(_currentEvent.RoomDescription))
            {
                // Separator and room take rows 2 and 3, beyond the two declared Auto rows; without
                // a room description they are never added.
                innerGrid.Children.Add(separator, 0, 2);
                innerGrid.Children.Add(room, 0, 3);
            }
            detailGrid.Children.Add(innerGrid, 0, 0);

            return detailGrid;
        }

        /// <summary>
        /// State block: the current state and one segment per state it can be changed to. A tapped
        /// segment becomes the control's selection and opens the confirmation pop-up; Save there
        /// sends newState, Cancel and close reset it and the selection.
        /// </summary>
        private Grid GetState()
        {
            // Two Auto rows: the state text above and the segments below.
            Grid stateGrid = new Grid
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(20, 15, 10, 15),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            stateGrid.SetAppThemeColor(BackgroundColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            state = new Label
            {
                StyleId = "appointment_event_state",
                AutomationId = "appointment_event_state",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            state.SetAppThemeColor(Label.TextColorProperty,
                Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Rejected reads "suspended" for past events and "canceled" for coming ones, as the
            // event's own state text does.
            string[] texts =
            {
                AppResources.confirmed,
                AppResources.questionable,
                _currentEvent.From < DateTime.Now ? AppResources.suspended : AppResources.canceled
            };

            // SelectedIndex -1 starts with no segment chosen, so a first tap on any segment, index
            // 0 included, is a change.
            segmentedControl = new SfSegmentedControl
            {
                Margin = new Thickness(0, 10, 0, 0),
                ItemsSource = texts,
                SelectedIndex = -1
            };

            // The popups set SelectedIndex back to -1 when they close, which is no new choice.
            segmentedControl.SelectionChanged += (sender, e) =>
            {
                // This index is used for both stateSegments and texts below, so both must keep
                // three entries in the same order.
                int index = segmentedControl.SelectedIndex;
                if (index < 0)
                {
                    return;
                }

                // For example, tapping the second segment gives stateSegments[1],
                // States.negotation, stored as its int value in newState for the popup.
                newState = (int)stateSegments[index];
                // The message inserts the tapped segment's own text, for example the canceled or
                // suspended wording for index 2.
                OpenConfirmPopupState(AppResources.change_state_2, _currentEvent.DescriptionString,
                    string.Format(AppResources.change_state, texts[index]), true);
            };

            stateGrid.Children.Add(state, 0, 0);
            // Rows 0 and 1 match the two declared Auto rows.
            stateGrid.Children.Add(segmentedControl, 0, 1);

            return stateGrid;
        }
    }
}
