/*
 * Sets up a tabbed page for entering a production summary, bound to an
 * AddProductionSummaryViewModel that also supplies the base PDF address. A messaging-center
 * message moves the page forward a tab based on the current tab's title, reloading the PDF viewer
 * when leaving the Review tab. Signature strokes are saved as PNG bytes on the view model, and a
 * button rebuilds the PDF address from a report name the view model returns.
 */
using System;
using System.IO;
using Plugin.Connectivity.Abstractions;
using Ellatia.MoldingModule.App.ViewModels;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.PdfViewer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProductionSummaryPage : TabbedPage
    {
        /// <summary>
        /// Shared by the message handler and event handlers, which all read PDFURI or write
        /// Signature through it.
        /// </summary>
        AddProductionSummaryViewModel _viewModel;
        public AddProductionSummaryPage()
        {
            InitializeComponent();
            laborList.ItemTemplate = CreateLaborTypeTemplate();
            // The view model must exist before the subscription and the initial PDF load below,
            // since both read PDFURI.
            BindingContext = _viewModel = new AddProductionSummaryViewModel();


            // A tab whose title matches no case stays selected.
            MessagingCenter.Subscribe<object>(this, "changeProdSummaryTab", (obj) =>
            {
                string currentTab = this.CurrentPage.Title;
                switch (currentTab)
                {
                    case "Summary":
                        this.CurrentPage = this.Children[1];
                        break;
                    case "Labor":
                        this.CurrentPage = this.Children[2];
                        break;
                    case "Review":
                        // The viewer is given a fresh source before the switch, so it reloads from
                        // the current PDFURI.
                        var reviewUri = _viewModel.PDFURI + "?FriendlyName=Inbound Receipt";
                        pdfViewer.Source = new UriDocumentSource(new Uri(reviewUri));
                        this.CurrentPage = this.Children[3];
                        break;
                    case "Comments":
                        this.CurrentPage = this.Children[3];
                        break;
                    default:
                        break;
                }

            });


            string uri = _viewModel.PDFURI + "?FriendlyName=Inbound Receipt";
            pdfViewer.Source = new UriDocumentSource(new Uri(uri));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }


        /// <summary>
        /// Each completed stroke re-renders the pad and overwrites Signature with the new PNG
        /// bytes.
        /// </summary>
        async void RadSignaturePad_StrokeCompleted(object sender, EventArgs e)
        {
            SaveImageSettings settings = new SaveImageSettings
            {
                ImageFormat = ImageFormat.Png,
                ScaleFactor = 0.7d,
                ImageQuality = 1.0d,
                BackgroundColor = Color.White,
                StrokeColor = Color.DarkBlue,
                StrokeThickness = 5.0,
            };
            using (var imgStream = new MemoryStream())
            {
                await signaturePad.SaveImageAsync(imgStream, settings);
                _viewModel.Signature = imgStream.ToArray();
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            string pickedReport = await _viewModel.GetReport();
            // The picked report name is concatenated into the query as returned, without escaping.
            string uri = _viewModel.PDFURI + "?FriendlyName=" + pickedReport;
            pdfViewer.Source = new UriDocumentSource(new Uri(uri));

        }
    }
}
