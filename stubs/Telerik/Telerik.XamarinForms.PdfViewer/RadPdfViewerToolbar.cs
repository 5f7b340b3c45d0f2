// Stand-in for Telerik's RadPdfViewerToolbar and its items: a row of Buttons named after the
// items, disabled, since the plain viewer has no pages to zoom, search or turn.
using Xamarin.Forms;

namespace Telerik.XamarinForms.PdfViewer
{
    /// <summary>
    /// PdfViewer and IsScrollable are stored but never used here, and the items stay disabled and
    /// do nothing, unlike Telerik's toolbar, which drives the bound viewer.
    /// </summary>
    public class RadPdfViewerToolbar : StackLayout
    {
        public static readonly BindableProperty PdfViewerProperty =
            BindableProperty.Create(nameof(PdfViewer), typeof(RadPdfViewer), typeof(RadPdfViewerToolbar), null);

        public RadPdfViewerToolbar()
        {
            Orientation = StackOrientation.Horizontal;
        }

        public RadPdfViewer PdfViewer
        {
            get => (RadPdfViewer)GetValue(PdfViewerProperty);
            set => SetValue(PdfViewerProperty, value);
        }

        public bool IsScrollable { get; set; }
    }

    public abstract class PdfViewerToolbarItem : Button
    {
        protected PdfViewerToolbarItem(string text)
        {
            Text = text;
            IsEnabled = false;
        }
    }

    public class SearchToolbarItem : PdfViewerToolbarItem
    {
        public SearchToolbarItem()
            : base("Search")
        {
        }
    }

    public class ZoomInToolbarItem : PdfViewerToolbarItem
    {
        public ZoomInToolbarItem()
            : base("Zoom in")
        {
        }
    }

    public class ZoomOutToolbarItem : PdfViewerToolbarItem
    {
        public ZoomOutToolbarItem()
            : base("Zoom out")
        {
        }
    }

    public class NavigateToNextPageToolbarItem : PdfViewerToolbarItem
    {
        public NavigateToNextPageToolbarItem()
            : base("Next page")
        {
        }
    }

    public class NavigateToPreviousPageToolbarItem : PdfViewerToolbarItem
    {
        public NavigateToPreviousPageToolbarItem()
            : base("Previous page")
        {
        }
    }

    public class NavigateToPageToolbarItem : PdfViewerToolbarItem
    {
        public NavigateToPageToolbarItem()
            : base("Go to page")
        {
        }
    }

    public class FitToWidthToolbarItem : PdfViewerToolbarItem
    {
        public FitToWidthToolbarItem()
            : base("Fit to width")
        {
        }
    }

    public class ToggleLayoutModeToolbarItem : PdfViewerToolbarItem
    {
        public ToggleLayoutModeToolbarItem()
            : base("Layout")
        {
        }
    }
}
