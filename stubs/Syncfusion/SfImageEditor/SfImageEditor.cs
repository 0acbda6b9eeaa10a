// Stand-in for Syncfusion.SfImageEditor.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// SfImageEditor shows Source in an Image with a Save Button; Save() re-encodes the image as PNG with
// SkiaSharp and raises ImageSaving with a readable stream of it. No editing tools; the toolbar is cosmetic.
namespace Syncfusion.SfImageEditor.XForms
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using SkiaSharp;
    using Xamarin.Forms;

    public class ImageSavingEventArgs : EventArgs
    {
        public Stream Stream { get; internal set; }

        public bool Cancel { get; set; }
    }

    public class ToolbarSettings : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty = Bp.Create<ToolbarSettings, Color>(nameof(BackgroundColor));
        public static readonly BindableProperty BorderColorProperty = Bp.Create<ToolbarSettings, Color>(nameof(BorderColor));
        public static readonly BindableProperty TextColorProperty = Bp.Create<ToolbarSettings, Color>(nameof(TextColor));

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = Bp.Create<SfImageEditor, ImageSource>(nameof(Source), null, e => e.image.Source = e.Source);

        private readonly Image image = new Image { StyleId = "image_editor_image", Aspect = Aspect.AspectFit };

        public SfImageEditor()
        {
            var save = new Button { StyleId = "image_editor_save", Text = "Save" };
            save.Clicked += async (s, e) => await Save();
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(save, 0, 1);
            Content = grid;
        }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        /// <summary>
        /// This stub ignores both arguments and changes nothing on screen; Syncfusion's
        /// SfImageEditor shows or hides the named toolbar items.
        /// </summary>
        public void SetToolbarItemVisibility(string itemNames, bool isVisible)
        {
        }

        /// <summary>What the Save button does.</summary>
        public async Task Save()
        {
            var bytes = await ReadSource();
            if (bytes == null)
            {
                return;
            }

            using (var bitmap = SKBitmap.Decode(bytes))
            {
                if (bitmap != null)
                {
                    using (var encoded = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                    {
                        bytes = encoded.ToArray();
                    }
                }
            }

            // Cancel is never read after this event and nothing is written to device storage here;
            // in Syncfusion's editor a handler sets Cancel to stop its default save.
            ImageSaving?.Invoke(this, new ImageSavingEventArgs { Stream = new MemoryStream(bytes) });
        }

        private async Task<byte[]> ReadSource()
        {
            Stream stream = null;
            if (Source is StreamImageSource streamSource && streamSource.Stream != null)
            {
                stream = await streamSource.Stream(CancellationToken.None);
            }
            else if (Source is FileImageSource file && File.Exists(file.File))
            {
                stream = File.OpenRead(file.File);
            }

            if (stream == null)
            {
                return null;
            }

            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            var copy = new MemoryStream();
            await stream.CopyToAsync(copy);
            if (stream is FileStream)
            {
                stream.Dispose();
            }

            return copy.ToArray();
        }
    }
}
