/*
 * Shows one facility on a page with a street map on top and a collapsible address section below.
 * The constructor builds the layout, subscribes to the "FacilityChanged" message and asks the data
 * manager to load the facility for the given id. Each facility message has its address geocoded. A
 * found position centres the map and drops a pin. A failed lookup hides the map. Either way the
 * street, place, phone, mail and web labels are filled, and the three contact values become
 * tappable links. A completion message ends the subscription.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using AppTrainer.Core.DataControllerCore;
using AppTrainer.DataController;
using AppTrainer.Interfaces;
using AppTrainer.Localization;
using AppTrainer.VOs;
using Microsoft.AppCenter.Crashes;
using Syncfusion.XForms.Accordion;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace AppTrainer.Pages.Events
{
    /// <summary>
    /// The label fields are created in GetAddressSection and written later by FillAddressGrid. The
    /// address section therefore has to be built before any facility data is displayed.
    /// </summary>
    public class MapContentPage : ContentPage
    {
        private readonly Grid mainGrid;
        private readonly Map map;
        /// <summary>
        /// Holds the geocoded address string for the iOS pin tap handler. It stays empty on other
        /// platforms, and also until a facility has been geocoded.
        /// </summary>
        private string _address;
        private Label placeLabel;
        private Label streetLabel;
        private Label telephoneLabel;
        private Label telephoneLabelHeader;
        private Label mailLabel;
        private Label mailLabelHeader;
        private Label internetLabel;
        private Label internetLabelHeader;
        /// <summary>
        /// Header text of the accordion item. It is read once by GetAddressSection, so it must be
        /// assigned before that call.
        /// </summary>
        private readonly string _facilityName;
        private Grid addressGrid;

        /// <summary>
        /// The facility name defaults to an empty string, which gives the accordion an empty
        /// header. The esid is only passed on to LoadFacility, and the page learns the result
        /// through the subscribed message rather than a return value.
        /// </summary>
        public MapContentPage(string esid, string facilityName = "")
        {
            StyleId = "map_content_page";
            AutomationId = "map_content_page";
            Title = AppResources.Area;
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            // Only matters on iOS, where MapContentPage_SizeChanged adjusts the left margin on
            // orientation changes.
            SizeChanged += MapContentPage_SizeChanged;

            // Set before GetAddressSection runs further down, because that method builds the
            // header from this field.
            _facilityName = facilityName;

            _address = string.Empty;

            // The subscription is keyed to this page instance. OnFacilityChanged removes it again
            // once a message reports IsComplete.
            MessagingCenter.Subscribe<DataUiManager, DataReceivedEventArgs>(this, "FacilityChanged", OnFacilityChanged);
            DataUiManager.Instance.LoadFacility(esid);

            addressGrid = new Grid
            {
                StyleId = "map_content_page_address_grid",
                AutomationId = "map_content_page_address_grid",
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0),
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            // Grid
            mainGrid = new Grid
            {
                StyleId = "map_content_page_maingrid",
                AutomationId = "map_content_page_maingrid",
                Padding = new Thickness(Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding, Register.GlobalPadding * 2),
                Margin = new Thickness(0)
            };
            // Row 0 takes all remaining height for the map. Row 1 is sized to the accordion's
            // content.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // map grid
            Grid mapGrid = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            // On iOS the map starts hidden and only becomes visible once a geocoded pin has been
            // added. On other platforms it is visible from the start and is hidden only if
            // geocoding fails.
            map = new Map
            {
                StyleId = "map_content_page_map",
                AutomationId = "map_content_page_map",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MapType = MapType.Street,
                IsShowingUser = false,
                IsVisible = (Device.RuntimePlatform == Device.iOS) ? false : true
            };
            mapGrid.Children.Add(map);
            mainGrid.Children.Add(mapGrid, 0, 0);

            // accordion
            Grid accordionGrid = new Grid
            {
                StyleId = "map_content_page_accordion_grid",
                AutomationId = "map_content_page_accordion_grid",
                BackgroundColor = Color.Transparent
            };
            // MultipleOrNone lets the user collapse the single address item completely, which
            // gives the map the freed space.
            SfAccordion accordion = new SfAccordion
            {
                StyleId = "map_content_page_accordion",
                AutomationId = "map_content_page_accordion",
                BackgroundColor = Color.Transparent,
                ExpandMode = ExpandMode.MultipleOrNone,
            };
            AccordionItem accordionItem = GetAddressSection();
            accordion.Items.Add(accordionItem);
            accordionGrid.Children.Add(accordion);
            mainGrid.Children.Add(accordionGrid, 0, 1);

            Content = mainGrid;
        }

        /// <summary>
        /// Builds the accordion header: the facility name in a large font. Long names wrap to at
        /// most two lines and are then cut off with an ellipsis.
        /// </summary>
        private Grid GetHeaderGrid(string label)
        {
            Grid headerCellGrid = new Grid
            {
                StyleId = "map_content_page_header_grid",
                AutomationId = "map_content_page_header_grid",
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };

            Label headerLabel = new Label
            {
                StyleId = "map_content_page_header",
                AutomationId = "map_content_page_header",
                Text = label,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10, 15, 0, 10)
            };
            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));
            headerCellGrid.Children.Add(headerLabel);

            return headerCellGrid;
        }

        /// <summary>
        /// Builds the expanded address item as a three-row grid: street in row 0, postal code and
        /// town in row 1, and a nested contact grid in row 2. Every label it creates is stored in a
        /// field so that FillAddressGrid can fill it later. Until then the labels have no text.
        /// </summary>
        private AccordionItem GetAddressSection()
        {
            AccordionItem accordionItem = new AccordionItem
            {
                StyleId = "map_content_page_accordion_item",
                AutomationId = "map_content_page_accordion_item",
                Header = GetHeaderGrid(_facilityName),
                IsExpanded = true
            };
            accordionItem.SetAppThemeColor(AccordionItem.HeaderBackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            accordionItem.SetAppThemeColor(AccordionItem.IconColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            // Background follows the page's light or dark primary color, so the content blends
            // with the page behind it.
            Grid grid = new Grid
            {
                StyleId = "map_content_page_accordion_content",
                AutomationId = "map_content_page_accordion_content",
                Padding = new Thickness(10, 0, 10, 10),
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
            Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));
            // On iOS the content height is fixed at 100 instead of being sized by its rows.
            if (Device.RuntimePlatform == Device.iOS)
            {
                grid.HeightRequest = 100;
            }

            streetLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_street",
                AutomationId = "map_content_page_address_street"
            };
            streetLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));
            grid.Children.Add(streetLabel, 0, 0);

            placeLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_address",
                AutomationId = "map_content_page_address_address"
            };
            placeLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));
            grid.Children.Add(placeLabel, 0, 1);

            // Two columns: column 0 is sized to the longest "Telephone:", "Email:" or "Internet:"
            // caption, and column 1 stretches for the value. Row 0 holds phone, row 1 mail and row
            // 2 internet.
            Grid phoneGrid = new Grid
            {
                StyleId = "map_content_page_address_grid",
                AutomationId = "map_content_page_address_grid",
                BackgroundColor = Color.Transparent
            };
            phoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            phoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            phoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            phoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            phoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.Children.Add(phoneGrid, 0, 2);


            telephoneLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_phone_content",
                AutomationId = "map_content_page_address_phone_content"
            };
            // Value labels use the theme's link color to signal that they are tappable, while the
            // captions use GreyLevel0.
            telephoneLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Link),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Link));
            telephoneLabelHeader = new Label
            {
                Text = AppResources.Telephone + ":",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_phone",
                AutomationId = "map_content_page_address_phone"
            };
            telephoneLabelHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));
            phoneGrid.Children.Add(telephoneLabelHeader, 0, 0);
            phoneGrid.Children.Add(telephoneLabel, 1, 0);

            mailLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_mail_content",
                AutomationId = "map_content_page_address_mail_content"
            };
            mailLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Link),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Link));
            mailLabelHeader = new Label
            {
                Text = AppResources.Email + ":",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_mail",
                AutomationId = "map_content_page_address_mail"
            };
            mailLabelHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));
            phoneGrid.Children.Add(mailLabelHeader, 0, 1);
            phoneGrid.Children.Add(mailLabel, 1, 1);

            internetLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_internet_content",
                AutomationId = "map_content_page_address_internet_content"
            };
            internetLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Link),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Link));
            internetLabelHeader = new Label
            {
                Text = AppResources.Internet + ":",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                StyleId = "map_content_page_address_internet",
                AutomationId = "map_content_page_address_internet"
            };
            internetLabelHeader.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.GreyLevel0),
                    Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.GreyLevel0));
            phoneGrid.Children.Add(internetLabelHeader, 0, 2);
            phoneGrid.Children.Add(internetLabel, 1, 2);

            accordionItem.Content = grid;

            return accordionItem;
        }

        /// <summary>
        /// Only acts on iOS. In landscape on a frameless phone (a non-tablet for which
        /// IDeviceSettings.Frameless returns true), it shifts the content 30 units to the right. In
        /// portrait it resets the margin to zero. Landscape on a tablet, or on a device that is not
        /// frameless, leaves the current margin unchanged.
        /// </summary>
        private void MapContentPage_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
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
        /// Handles each facility message from DataUiManager. Any exception, including one from
        /// geocoding, is caught and reported to App Center, because an async void method would
        /// otherwise let it escape.
        /// </summary>
        private async void OnFacilityChanged(object sender, DataReceivedEventArgs args)
        {
            try
            {
                // A completion message carries no facility to show. It only ends the subscription,
                // so no later messages reach this page.
                if (args.IsComplete)
                {
                    MessagingCenter.Unsubscribe<DataUiManager, DataReceivedEventArgs>(this, "FacilityChanged");
                    return;
                }

                // Data of any other type, or null, is ignored without touching the map or the
                // labels.
                if (args.Data != null && args.Data is Facility fac)
                {
                    // Joins street, postal code and town as "S, P T"; for example, street S, code
                    // P and town T give "S, P T". The same string is geocoded, shown as the pin's
                    // address and kept for the iOS route link.
                    string address = fac.StrasseDienstlich + ", " + fac.PLZDienstlich + " " + fac.OrtDienstlich;

                    Position position = await GeocoderCalculate(address);

                    // GeocoderCalculate returns the default Position (0, 0) when offline, when
                    // nothing is found or on error. A result is used only when both coordinates
                    // are nonzero, so a position with a zero latitude and a nonzero longitude also
                    // takes the else branch.
                    if (position.Latitude != 0 && position.Longitude != 0)
                    {
                        // Map and pin changes must run on the UI thread, because execution may
                        // resume on another thread after the await.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Move To Position
                            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(1)));

                            // Pin
                            Pin pin = new Pin()
                            {
                                Type = PinType.Place,
                                Position = position,
                                Label = AppResources.Facility,
                                Address = address
                            };
                            // Only iOS gets the marker tap handler, and only there is the address
                            // saved for the route action sheet.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                _address = address;
                                pin.MarkerClicked += Pin_MarkerClicked;
                            }
                            map.Pins.Add(pin);
                            map.IsVisible = true;

                            FillAddressGrid(fac);
                        });
                    }
                    else
                    {
                        // Without a usable position the map is hidden, so the address section
                        // stays the only content shown.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            map.IsVisible = false;

                            FillAddressGrid(fac);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// iOS pin tap: asks whether to show a route. Choosing that option opens the Apple Maps web
        /// address with the saved address URL-encoded as the query. Spaces become '+' and commas
        /// become %2C. Cancelling, or an empty _address, does nothing.
        /// </summary>
        private async void Pin_MarkerClicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(_address))
                {
                    return;
                }

                string result = await DisplayActionSheet(AppResources.Navigation, AppResources.Abort, AppResources.ShowRoute);

                // The choice is identified by comparing the returned button text with the
                // localized ShowRoute string.
                if (result == AppResources.ShowRoute)
                {
                    await Launcher.OpenAsync(new Uri($"https://maps.apple.com/?q={WebUtility.UrlEncode(_address)}"));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Fills the address labels from the facility on the UI thread. Each contact field is shown
        /// with its caption only when it is not null or empty; otherwise the value and caption are
        /// both hidden. Each shown contact label gets a new tap recognizer that launches the
        /// matching tel:, mailto: or web URI.
        /// </summary>
        private void FillAddressGrid(Facility facility)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                streetLabel.Text = facility.StrasseDienstlich;
                // Postal code and town share one line separated by a space. If both are empty,
                // only that space remains.
                placeLabel.Text = facility.PLZDienstlich + " " + facility.OrtDienstlich;
                if (!string.IsNullOrEmpty(facility.TelefonDienstlich))
                {
                    telephoneLabel.Text = facility.TelefonDienstlich;
                    telephoneLabel.IsVisible = true;
                    telephoneLabelHeader.IsVisible = true;

                    // The label shows the number as stored, while the dialled URI drops spaces and
                    // slashes; for example " 0123 / 456 78 " becomes "012345678", giving
                    // "tel:012345678".
                    string formattedTelephone = facility.TelefonDienstlich;
                    formattedTelephone = formattedTelephone.Trim();
                    formattedTelephone = formattedTelephone.Replace(" ", "");
                    formattedTelephone = formattedTelephone.Replace("/", "");

                    // The lambda captures this call's formattedTelephone, so each recognizer dials
                    // the number it was created with.
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        Launcher.OpenAsync(new Uri("tel:" + formattedTelephone));
                    };
                    telephoneLabel.GestureRecognizers.Add(tapGestureRecognizer);
                }
                else
                {
                    telephoneLabel.IsVisible = false;
                    telephoneLabelHeader.IsVisible = false;
                }

                if (!string.IsNullOrEmpty(facility.EMailDienstlich))
                {
                    mailLabel.Text = facility.EMailDienstlich;
                    mailLabel.IsVisible = true;
                    mailLabelHeader.IsVisible = true;

                    // Only spaces are removed from the address before it is used in the mailto:
                    // URI; the displayed text keeps the original value.
                    string formattedMail = facility.EMailDienstlich;
                    formattedMail = formattedMail.Trim();
                    formattedMail = formattedMail.Replace(" ", "");

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        Launcher.OpenAsync(new Uri("mailto:" + formattedMail));
                    };
                    mailLabel.GestureRecognizers.Add(tapGestureRecognizer);
                }
                else
                {
                    mailLabel.IsVisible = false;
                    mailLabelHeader.IsVisible = false;
                }

                if (!string.IsNullOrEmpty(facility.Internet))
                {
                    internetLabel.Text = facility.Internet;
                    internetLabel.IsVisible = true;
                    internetLabelHeader.IsVisible = true;

                    string formattedUri = facility.Internet;
                    formattedUri = formattedUri.Trim();
                    formattedUri = formattedUri.Replace(" ", "");
                    if (!Uri.TryCreate(formattedUri, UriKind.Absolute, out _))
                    {
                        formattedUri = "http://" + formattedUri;
                    }

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        // new Uri can still throw for a value that fails parsing even with the
                        // added prefix. That exception is caught here and reported instead of
                        // escaping the tap event.
                        try
                        {
                            Launcher.OpenAsync(new Uri(formattedUri));
                        }
                        catch (UriFormatException ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    };
                    internetLabel.GestureRecognizers.Add(tapGestureRecognizer);
                }
                else
                {
                    internetLabel.IsVisible = false;
                    internetLabelHeader.IsVisible = false;
                }
            });
        }

        /// <summary>
        /// Geocodes an address with the Xamarin.Forms.Maps Geocoder and returns its first match.
        /// When there is no connection, no match, a null result or an exception, it returns the
        /// default Position, whose latitude and longitude are both 0. OnFacilityChanged treats that
        /// value as "not found".
        /// </summary>
        private async Task<Position> GeocoderCalculate(string address)
        {
            try
            {
                // The connectivity check comes first, so no geocoding request is made while
                // offline.
                if (!DataManagerCore.IsConnected())
                {
                    return new Position();
                }

                Geocoder geoCoder = new Geocoder();

                var approximateLocations = await geoCoder.GetPositionsForAddressAsync(address);

                if (approximateLocations != null)
                {
                    // The loop returns on its first element, so only the first candidate is used.
                    // An empty sequence falls through to the default position below.
                    foreach (var position in approximateLocations)
                    {
                        return position;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return new Position();
        }
    }
}
