/*
 * Shows a PDF report in a tabbed page and captures a signature for it through a shared
 * ReviewAndSignViewModel. The viewer's address is always the view model's PDFURI with the report
 * name appended, unencoded, as the FriendlyName query value. Signature strokes are stored on the
 * view model as PNG bytes.
 */
using System;
using System.IO;
using Ellatia.MoldingModule.App.ViewModels;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.PdfViewer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewAndSignQCReport : TabbedPage
    {
        ReviewAndSignViewModel _viewModel;
        public ReviewAndSignQCReport()
        {
            InitializeComponent();
            // The same instance serves as binding context and field, so code-behind reads the
            // state the XAML binds to.
            BindingContext = _viewModel = new ReviewAndSignViewModel();

            var url = _viewModel.PDFURI + "?FriendlyName=" + _viewModel.RPTType;
            // new Uri throws if the combined string is not a valid absolute URI.
            pdfViewer.Source = new UriDocumentSource { Uri = new Uri(url) };
        }
        private async void RadSignaturePad_StrokeCompleted(object sender, EventArgs e)
        {
            SaveImageSettings saveImageSettings = new SaveImageSettings()
            {
                ImageFormat = ImageFormat.Png,
                ScaleFactor = 0.7,
                ImageQuality = 1,
                BackgroundColor = Color.White,
                StrokeColor = Color.DarkBlue,
                StrokeThickness = 5
            };

            using (MemoryStream stream = new MemoryStream())
            {
                // Each completed stroke re-renders the pad's whole signature, so Signature is
                // overwritten with the full current drawing.
                await signaturePad.SaveImageAsync(stream, saveImageSettings);
                _viewModel.Signature = stream.ToArray();
            }
        }
        async void Button_Clicked(object sender, System.EventArgs e)
        {
            // Only the viewer is updated with the picked name.
            string pickedReport = await _viewModel.GetReport();
            var url = _viewModel.PDFURI + "?FriendlyName=" + pickedReport;
            pdfViewer.Source = new UriDocumentSource { Uri = new Uri(url) };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads from RPTType on every appearance, not from the report last picked by the
            // button.
            var url = _viewModel.PDFURI + "?FriendlyName=" + _viewModel.RPTType;
            pdfViewer.Source = new UriDocumentSource { Uri = new Uri(url) };
        }
    }
}
