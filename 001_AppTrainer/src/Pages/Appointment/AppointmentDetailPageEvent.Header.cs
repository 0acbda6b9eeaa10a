/*
 * Builds the coloured header strip for an event's detail page. The strip is a two-column grid: the
 * appointment type, subject and sub-subject labels sit on the left, and a lecturer avatar with a
 * name sits on the right. Tapping the right column opens a lecturer popup, whose header and
 * content both come from data templates. The labels, the avatar and the popup are stored in page
 * fields rather than locals, so other members of the partial class can reach the same controls.
 * The lecturer name is read from _currentEvent while the header is built, so that field must be
 * set before GetHeader runs.
 */
namespace AppTrainer.Pages.Appointment
{
    using Syncfusion.XForms.AvatarView;
    using Syncfusion.XForms.Border;
    using Syncfusion.XForms.PopupLayout;
    using Xamarin.Forms;
    using AppTrainer.Elements.Buttons;

    /// <summary>
    /// AppointmentDetailPage for Events
    /// </summary>
    public partial class AppointmentDetailPageEvent : ContentPage
    {
        /// <summary>
        /// Gets the header element
        /// </summary>
        /// <returns>The header element</returns>
        private Grid GetHeader()
        {
            Grid content = new Grid();
            content.Padding = new Thickness(20, 20, 10, 20);

            // Star widths are relative, so 0.75 and 0.25 split the space left after padding
            // roughly 3:1 between the text column and the lecturer column.
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // SetAppThemeColor takes a light value and a dark value, so the header background
            // follows the system theme without any code rebuilding the view.
            content.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.Appointments.Event.PrimaryColor), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.Appointments.Event.PrimaryColor));


            // Auto, Star, Auto rows let the subject row take whatever height the type and
            // sub-subject labels leave over.
            Grid contentLeft = new Grid
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto},
            }
            };

            // No text is assigned to the three left-hand labels here, so they start empty until
            // other code fills them through the fields.
            labelAppointmentType = new Label
            {
                StyleId = "appointment_event_appointmentType",
                AutomationId = "appointment_event_appointmentType",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(1, 0, 0, 0),
            };
            labelAppointmentType.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // The subject may wrap to two lines before it is cut off with an ellipsis; the type
            // and sub-subject labels stop at one line.
            labelSubject = new Label
            {
                StyleId = "appointment_event_subject",
                AutomationId = "appointment_event_subject",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelSubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // The 20-unit top margin puts a visible gap between the subject and this last line.
            labelSubsubject = new Label
            {
                StyleId = "appointment_event_subsubject",
                AutomationId = "appointment_event_subsubject",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(1, 20, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            labelSubsubject.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            contentLeft.Children.Add(labelAppointmentType, 0, 0);
            contentLeft.Children.Add(labelSubject, 0, 1);
            contentLeft.Children.Add(labelSubsubject, 0, 2);
            
            Grid contentRight = new Grid
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                Margin = new Thickness(10, 0, 0, 0)
    };

            // CornerRadius 25 is half of the 50-unit width and height, which turns the avatar into
            // a circle.
            lecturerImage = new SfAvatarView
            {
                StyleId = "appointment_event_lecturerImage",
                AutomationId = "appointment_event_lecturerImage",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                BorderWidth = 1,
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25,
                FontFamily = null,
            };
            // The colour is set through SfBorder.BorderColorProperty, so the theme-dependent value
            // applies to the avatar's 1-unit border.
            lecturerImage.SetAppThemeColor(SfBorder.BorderColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));
            // The name text is copied from _currentEvent once, when the header is built, so it
            // will not change later if the event changes. A null _currentEvent throws here.
            lecturerName = new Label
            {
                StyleId = "appointment_event_lecturerName",
                AutomationId = "appointment_event_lecturerName",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = this._currentEvent.LecturerDisplayname,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            lecturerName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Secondary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Secondary));

            // The popup stays hidden until the tap handler further down calls Show.
            this.popupLayoutLecturer = new SfPopupLayout
            {
                HeightRequest = 200,
            };
            // Only tablets get a fixed 400-unit popup width; on phones the library's default width
            // is kept.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                popupLayoutLecturer.PopupView.WidthRequest = 400;
            }

            // The header height grows by 10 units for each size category above 3, so larger system
            // text fits. Categories 0 to 3 give 45, because Math.Max clamps the negative offset to
            // zero; category 5 gives 45 + 2 * 10 = 65.
            int sizeCategory = DependencyService.Get<Interfaces.IDeviceSettings>().SizeCategory();
            popupLayoutLecturer.PopupView.HeaderHeight = 45 + ((System.Math.Max(sizeCategory - 3, 0)) * 10);
            popupLayoutLecturer.PopupView.ShowFooter = false;
            popupLayoutLecturer.PopupView.ShowHeader = true;

            // The library's close button is turned off because the header template below adds its
            // own close button.
            popupLayoutLecturer.PopupView.ShowCloseButton = false;
            popupLayoutLecturer.PopupView.PopupStyle.SetAppThemeColor(PopupStyle.OverlayColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Overlay), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Overlay));
            popupLayoutLecturer.PopupView.PopupStyle.OverlayOpacity = 0.7;
            popupLayoutLecturer.PopupView.AnimationMode = Syncfusion.XForms.PopupLayout.AnimationMode.None;
            // The DataTemplate stores a factory delegate, so this header grid is created when the
            // popup builds its header, not at this line.
            DataTemplate lecturerHeader = new DataTemplate(() =>
            {
                Grid header = new Grid();

                header.Padding = new Thickness(15, 0, 5, 0);
                header.Margin = new Thickness(0, 0, 0, 0);
                // The star column holds the title and the auto column holds the close button,
                // which keeps the button pinned to the right edge.
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                header.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));



                Label lecturerPopup = new Label
                {
                    StyleId = "appointment_event_lecturer_popup_header",
                    AutomationId = "appointment_event_lecturer_popup_header",
                    Text = AppTrainer.Localization.AppResources.docents,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 15, 10, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                };

                lecturerPopup.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

                // On iOS this replaces the whole margin, so the title moves 2 units higher and
                // loses its 10-unit right margin.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    lecturerPopup.Margin = new Thickness(0, 13, 0, 0);
                }

                // The command captures this.popupLayoutLecturer, so the button dismisses the same
                // popup instance created above.
                eSCloseButton closeButton = new eSCloseButton
                {

                    Command = new Command(() => { this.popupLayoutLecturer.Dismiss(); }),
                    Margin = new Thickness(0, 5, 0, 0),
                };



                header.Children.Add(lecturerPopup, 0, 0);
                header.Children.Add(closeButton, 1, 0);

                return header;
            });
            popupLayoutLecturer.PopupView.HeaderTemplate = lecturerHeader;
            // The popup's body comes from GetLecturersTemplate, which is not built in this method.
            DataTemplate lecturerTemplate = this.GetLecturersTemplate();
            popupLayoutLecturer.PopupView.ContentTemplate = lecturerTemplate;
            TapGestureRecognizer contentRightTap = new TapGestureRecognizer();
            // The handler only shows the popup. Repeated taps call Show again on the same
            // instance, so no new popup is created.
            contentRightTap.Tapped += (object sender, System.EventArgs args) =>
            {
                this.popupLayoutLecturer.Show(false);
            };
            // Because the recognizer sits on the container, a tap on the avatar, on the name or on
            // the space between them all open the popup.
            contentRight.GestureRecognizers.Add(contentRightTap);
            contentRight.Children.Add(lecturerImage, 0, 0);
            contentRight.Children.Add(lecturerName, 0, 1);
        
            // The text grid goes into column 0 and the lecturer grid into column 1. Both share the
            // single auto-height row, so the header is as tall as the taller of the two.
            content.Children.Add(contentLeft, 0, 0);
            content.Children.Add(contentRight, 1, 0);

            return content;
        }
    }
}
