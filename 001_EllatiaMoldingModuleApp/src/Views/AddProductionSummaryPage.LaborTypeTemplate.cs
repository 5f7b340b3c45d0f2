/*
 * Each templated item gets a new ProductionLaborTypeView. The view is bound to the item itself
 * through the "." path and wrapped in a StackLayout.
 */
using System;
using Xamarin.Forms;
using Telerik.XamarinForms.PdfViewer;


namespace Ellatia.MoldingModule.App.Views {
    
    
    public partial class AddProductionSummaryPage : global::Xamarin.Forms.TabbedPage {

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
    }
}
