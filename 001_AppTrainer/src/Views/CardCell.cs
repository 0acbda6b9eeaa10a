/*
 * Builds a list cell in code that shows a date, a title, a coloured badge and a details line for
 * each bound item. The constructor creates the controls and applies light and dark theme colours
 * from App.AppConfiguration. It then binds them to the item's Title, Date, BadgeText, BadgeColor,
 * BadgeGround and Details properties and lifts the fixed badge height for large size categories.
 * Finally it assembles everything into one grid that becomes the cell's View.
 */
using AppTrainer.Helpers;
using AppTrainer.Interfaces;
using Xamarin.Forms;

namespace AppTrainer.Views
{
    public class CardCell : ViewCell
    {
        /// <summary>
        /// No control text is set directly; all content comes from bindings, so it follows the
        /// cell's BindingContext.
        /// </summary>
        private readonly Label _date, _title;
        private readonly BoxView _badgeGround;
        private readonly StackLayout _badgeTextContainer;
        private readonly Label _badgeText;
        private readonly Grid _badgeWrapper;
        private readonly Label _detailList;
        private readonly Grid _cellWrapper;

        public CardCell()
        {
            _date = new Label
            {
                StyleId = "update_page_date_label",
                AutomationId = "update_page_date_label",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };

            _title = new Label
            {
                StyleId = "update_page_title_label",
                AutomationId = "update_page_title_label",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, -6, 0, 0)
            };

            _badgeGround = new BoxView
            {
                StyleId = "update_page_badge_ground",
                AutomationId = "update_page_badge_ground",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _badgeTextContainer = new StackLayout
            {
                Padding = Device.RuntimePlatform == Device.Android ? new Thickness(8, 0) : new Thickness(12, 0),
                VerticalOptions = LayoutOptions.Center
            };

            _badgeText = new Label
            {
                StyleId = "update_page_badge_text",
                AutomationId = "update_page_badge_text",
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.MiddleTruncation,
                MaxLines = 1
            };

            _badgeWrapper = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Device.RuntimePlatform == Device.Android ? 24 : 20,
                Padding = new Thickness(0, 2),
                Margin = new Thickness(0, 0, 4, 0)
            };

            _detailList = new Label
            {
                StyleId = "update_page_details",
                AutomationId = "update_page_details",
                Margin = new Thickness(0, -6, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            // Three rows, two sized to their content and the last taking the remaining space, and
            // three columns, two auto-sized and one star.
            _cellWrapper = new Grid
            {
                ColumnSpacing = 8,
                Padding = 8,
                Margin = new Thickness(0, 4, 0, 4),
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Star }
                }
            };
            
            // Colours arrive as hex strings from the app configuration; SetAppThemeColor switches
            // between the light and dark value as the system theme changes.
            _cellWrapper.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Background.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Background.Primary));

            _date.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            _title.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            _detailList.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary),
                Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            _title.SetBinding(Label.TextProperty, "Title");
            _date.SetBinding(Label.TextProperty, "Date");
            _badgeText.SetBinding(Label.TextProperty, "BadgeText");
            // Badge text colour and badge background are bound as well, so each item sets its own
            // badge colours.
            _badgeText.SetBinding(Label.TextColorProperty, "BadgeColor");
            _badgeGround.SetBinding(BoxView.BackgroundColorProperty, "BadgeGround");
            _detailList.SetBinding(Label.TextProperty, "Details");

            // A size category above 5 on Android or above 7 on iOS clears the fixed badge height;
            // -1 means no height request, so the badge can grow with its content.
            var sizeCategory = DependencyService.Get<IDeviceSettings>().SizeCategory();
            
            if (sizeCategory > 5 && Device.RuntimePlatform == Device.Android)
            {
                _badgeWrapper.HeightRequest = -1;
            }
            else if (sizeCategory > 7 && Device.RuntimePlatform == Device.iOS)
            {
                _badgeWrapper.HeightRequest = -1;
            }

            _badgeTextContainer.Children.Add(_badgeText);
            // Ground and text container are added without a position, so both share the grid's
            // single cell; the ground is added first so it is drawn behind the text.
            _badgeWrapper.Children.Add(_badgeGround);
            _badgeWrapper.Children.Add(_badgeTextContainer);

            _cellWrapper.AddChild(_date, 0, 0);
            _cellWrapper.AddChild(_badgeWrapper, 0, 2);
            _cellWrapper.AddChild(_title, 1, 0, 1, 3);
            _cellWrapper.AddChild(_detailList, 2, 0, 1, 3);

            // Assigning the finished grid to View makes it the cell's visible content.
            View = _cellWrapper;
        }
    }
}
