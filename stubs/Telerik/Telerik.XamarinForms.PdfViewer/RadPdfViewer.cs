// Stand-in for Telerik's RadPdfViewer: the PDF renderer is not rebuilt; the viewer fetches the
// document its UriDocumentSource points at and shows its title, size and page count as text.
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Telerik.XamarinForms.PdfViewer
{
    /// <summary>
    /// Only a UriDocumentSource is read in this stub; any other DocumentSource, or none, just
    /// clears the label, while Telerik's viewer also accepts document sources other than a URI.
    /// </summary>
    public class RadPdfViewer : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(DocumentSource), typeof(RadPdfViewer), null,
                propertyChanged: (b, o, n) => ((RadPdfViewer)b).Load((DocumentSource)n));

        static readonly HttpClient client = new HttpClient();
        readonly Label label = new Label();

        public RadPdfViewer()
        {
            Content = label;
        }

        public DocumentSource Source
        {
            get => (DocumentSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        async void Load(DocumentSource source)
        {
            var uri = (source as UriDocumentSource)?.Uri;
            if (uri == null)
            {
                label.Text = null;
                return;
            }
            var title = Title(uri);
            label.Text = $"{title}: loading...";
            string text;
            try
            {
                var bytes = await client.GetByteArrayAsync(uri);
                var pages = Regex.Matches(Encoding.ASCII.GetString(bytes), @"/Type\s*/Page(?![a-zA-Z])").Count;
                text = $"{title}: PDF, {bytes.Length} bytes, {pages} page(s)";
            }
            catch (Exception e)
            {
                text = $"{title}: could not load the document ({e.Message})";
            }
            if (Source == source)
                label.Text = text;
        }

        static string Title(Uri uri)
        {
            var friendlyName = uri.Query.TrimStart('?').Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0] == "FriendlyName")
                .Select(p => Uri.UnescapeDataString(p[1]))
                .FirstOrDefault();
            return string.IsNullOrEmpty(friendlyName) ? uri.Segments.Last().TrimEnd('/') : friendlyName;
        }
    }

    public abstract class DocumentSource
    {
    }

    public class UriDocumentSource : DocumentSource
    {
        public UriDocumentSource()
        {
        }

        public UriDocumentSource(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; set; }
    }
}
