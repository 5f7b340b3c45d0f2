using System;
using Xamarin.Forms;
using Telerik.XamarinForms.PdfViewer;


namespace Ellatia.MoldingModule.App.Views {
    
    
    public partial class AddProductionSummaryPage : global::Xamarin.Forms.TabbedPage {

        private void yp(object obj)
        {
            var viewType = CurrentPage.Title;

            if (viewType == "Summary")
            {
                CurrentPage = Children[1];
            }
            else if (viewType == "Labor")
            {
                CurrentPage = Children[2];
            }
            else if (viewType == "Review")
            {
                var src_2 = _viewModel.PDFURI + "?FriendlyName=Inbound Receipt";

                pdfViewer.Source = new UriDocumentSource(new Uri(src_2));
                CurrentPage = Children[3];
            }
            else if (viewType == "Comments")
            {
                CurrentPage = Children[3];
            }
        }

        private DataTemplate CreateLaborTypeTemplate()
        {
            return new DataTemplate(() =>
            {
                var laborTypeView = new ProductionLaborTypeView();
                laborTypeView.SetBinding(BindableObject.BindingContextProperty, new Binding("."));

                var layout = new StackLayout();
                layout.Children.Add(laborTypeView);
                return layout;
            });
        }

                #pragma warning disable 1591, 0169, 0414
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
                private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AddProductionSummaryPage));
            pdfViewer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.PdfViewer.RadPdfViewer>(this, "pdfViewer");
            signaturePad = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadSignaturePad>(this, "signaturePad");
            clearButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "clearButton");
                }
                #pragma warning restore 1591, 0169, 0414
    }
}
