/*
 * Code-behind for a Xamarin.Forms view that loads its compiled XAML and keeps its binding context
 * as an AddProductionLaborTypeViewModel each time that context changes.
 */
using Ellatia.MoldingModule.App.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductionLaborTypeView : ContentView
    {
        private AddProductionLaborTypeViewModel vm;

        public ProductionLaborTypeView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // A null context sets vm to null; a context of another type throws here, is caught
                // below, and leaves vm holding its earlier value.
                vm = (AddProductionLaborTypeViewModel)BindingContext;
            }
            catch (Exception)
            {
            }
        }
    }
}
