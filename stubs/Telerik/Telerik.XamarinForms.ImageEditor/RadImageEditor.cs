// Stand-in for Telerik's RadImageEditor: no editing renderer here; it shows its Source in an Image,
// reads the picture's bytes, and SaveAsync writes them back (a blank PNG when none could be read).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telerik.XamarinForms.ImageEditor
{
    /// <summary>
    /// Shows Source in a plain Image with no editing tools, where Telerik's RadImageEditor lets the
    /// user crop, rotate and filter it.
    /// </summary>
    public class RadImageEditor : ContentView
    {
        // A 64x48 white PNG.
        const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAEAAAAAwCAIAAAAuKetIAAAAP0lEQVR42u3PMQ0AAAwDoPo33VrYuwQckD4XAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAYGrAcrW3g6OLVQuAAAAAElFTkSuQmCC";

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(RadImageEditor), null,
                propertyChanged: (b, o, n) => ((RadImageEditor)b).OnSourceChanged((ImageSource)n));

        static readonly HttpClient client = new HttpClient();
        readonly Image image = new Image();
        Task<byte[]> loading = Task.FromResult<byte[]>(null);

        public RadImageEditor()
        {
            Content = image;
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// imageFormat and imageQuality are ignored and the bytes are written as read, where
        /// Telerik encodes the edited image in that format and quality.
        /// </summary>
        public async Task SaveAsync(Stream outputStream, ImageFormat imageFormat, double imageQuality)
        {
            var bytes = await loading ?? Convert.FromBase64String(BlankPng);
            await outputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        void OnSourceChanged(ImageSource source)
        {
            image.Source = source;
            loading = Load(source);
        }

        // Files are read at once, so saving over the same file later still has the picture.
        static async Task<byte[]> Load(ImageSource source)
        {
            try
            {
                switch (source)
                {
                    case FileImageSource file:
                        return File.ReadAllBytes(file.File);
                    case UriImageSource uri:
                        return await client.GetByteArrayAsync(uri.Uri);
                    case StreamImageSource stream:
                        using (var input = await stream.Stream(CancellationToken.None))
                        {
                            var copy = new MemoryStream();
                            await input.CopyToAsync(copy);
                            return copy.ToArray();
                        }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is HttpRequestException || e is TaskCanceledException)
            {
            }
            return null;
        }
    }

    public enum ImageFormat
    {
        Jpeg,
        Png
    }
}
