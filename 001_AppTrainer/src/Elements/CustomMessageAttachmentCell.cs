/*
 * Renders one attachment row in a list: a file-type icon, the file name and a bracketed size, laid
 * out in a single-row grid. The cell reads two members of its binding context. Name feeds the
 * label text and, through NameToImageSourceConverter, the icon. Size is turned into text by
 * SizeToStringConverter. Both converters are one-way and catch any exception from unexpected
 * input, so a bad value shows as blank text or the default icon instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;
using AppTrainer.Helpers;
using AppTrainer.VOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppTrainer.Elements
{
    public class CustomMessageAttachmentCell : ViewCell
    {
        /// <summary>
        /// Builds the whole view tree up front; per-item data reaches the views only through the
        /// bindings set at the end.
        /// </summary>
        public CustomMessageAttachmentCell()
        {
            Image filetype_image = new Image
            {
                HeightRequest = 16,
                WidthRequest = 16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            // Light and dark themes get the same grey attachment icon here; the Name binding set
            // further down targets the same Source property.
            filetype_image.SetOnAppTheme(Image.SourceProperty, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Attachment_Grey.Name, (FileImageSource)App.AppConfiguration.AppStyle.Icons.Attachment_Grey.Name);

            Label filename_label = new Label
            {
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = Device.Idiom == TargetIdiom.Phone ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "message_attachment_item_label_filename",
                AutomationId = "message_attachment_item_label_filename",
                VerticalOptions = LayoutOptions.Center,
                MaxLines = 1,
                LineBreakMode = Xamarin.Forms.LineBreakMode.TailTruncation
            };

            filename_label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            Label size_label = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = Device.Idiom == TargetIdiom.Phone ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                StyleId = "message_attachment_item_label_filesize",
                AutomationId = "message_attachment_item_label_filesize",
                VerticalOptions = LayoutOptions.Center,
                MaxLines = 1,
                LineBreakMode = Xamarin.Forms.LineBreakMode.TailTruncation
            };

            size_label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex(App.AppConfiguration.AppStyle.LightMode.StandardColors.Text.Primary), Color.FromHex(App.AppConfiguration.AppStyle.DarkMode.StandardColors.Text.Primary));

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "message_attachment_item_content",
                AutomationId = "message_attachment_item_content",
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            grid.Children.Add(filetype_image, 0, 0);
            grid.Children.Add(filename_label, 1, 0);
            grid.Children.Add(size_label, 2, 0);

            var stcl_viewcell = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    grid
                }
            };

            // The icon and the name both come from Name; the converter maps its extension to an
            // image from Register.
            filetype_image.SetBinding(Image.SourceProperty, "Name", converter: new NameToImageSourceConverter());
            filename_label.SetBinding(Label.TextProperty, "Name");
            // Size must be a boxed long for the converter to show it; anything else yields an
            // empty label.
            size_label.SetBinding(Label.TextProperty, "Size", converter: new SizeToStringConverter());
            View = stcl_viewcell;
        }

        /// <summary>
        /// Only forwards to the base; the bindings made in the constructor update the child views
        /// when the context changes.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }

    /// <summary>
    /// Formats a byte count for the size label as text in parentheses, with
    /// StringHelper.BytesToString producing the number part.
    /// </summary>
    public class SizeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing needs exactly a long. A boxed int throws InvalidCastException and null
                // throws NullReferenceException, and both land in the catch below.
                var size = (long)value;
                // Zero is still shown, but a negative size such as -1 gives an empty label.
                if (size >= 0)
                {
                    return "(" + StringHelper.BytesToString(size) + ")";
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// These bindings only display values, so converting back is refused.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Picks an icon from the file name's extension; matching ignores case because the extension is
    /// lowercased first.
    /// </summary>
    public class NameToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Path.GetExtension keeps the leading dot, so "Report.PDF" becomes ".pdf". A name
                // without a dot gives an empty string and falls to default. A null name makes
                // ToLower throw, which is caught below.
                switch (Path.GetExtension((string)value).ToLower())
                {
                    case ".mp3":
                        {
                            return Register.ImageExtensionMp3;
                        }
                    case ".mp4":
                        {
                            return Register.ImageExtensionMp4;
                        }
                    case ".avi":
                        {
                            return Register.ImageExtensionAvi;
                        }
                    case ".gif":
                        {
                            return Register.ImageExtensionGif;
                        }
                    case ".zip":
                        {
                            return Register.ImageExtensionZip;
                        }
                    case ".txt":
                        {
                            return Register.ImageExtensionTxt;
                        }
                    case ".tex":
                        {
                            return Register.ImageExtensionTex;
                        }
                    // The old and new Office extensions share one icon.
                    case ".xls":
                    case ".xlsx":
                        {
                            return Register.ImageExtensionXls;
                        }
                    case ".ppt":
                    case ".pptx":
                        {
                            return Register.ImageExtensionPpt;
                        }
                    case ".doc":
                    case ".docx":
                        {
                            return Register.ImageExtensionDoc;
                        }
                    case ".jpg":
                    case ".jpeg":
                        {
                            return Register.ImageExtensionJpg;
                        }
                    case ".png":
                        {
                            return Register.ImageExtensionPng;
                        }
                    case ".pdf":
                        {
                            return Register.ImageExtensionPdf;
                        }
                    // Any extension not listed, including the empty one, gets the generic icon.
                    default:
                        {
                            return Register.ImageExtensionDefault;
                        }
                }
            }
            catch (Exception)
            {
                // Also the result when the value is null or not a string.
                return Register.ImageExtensionDefault;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
