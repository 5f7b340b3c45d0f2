/*
 * Shows a page whose bindings and appearance work both go through one view model created with the
 * page.
 */
using Ellatia.MoldingModule.App.ViewModels;
using System;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class NewMaterialUsagePage : ContentPage
    {
        NewMaterialUsageViewModel _viewModel;
        public NewMaterialUsagePage()
        {
            InitializeComponent();
            // The same instance is kept in the field, so later appearance work acts on the object
            // the bindings read.
            BindingContext = _viewModel = new NewMaterialUsageViewModel();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.OnAppearing();
        }
    }
}
