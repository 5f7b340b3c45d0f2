/*
 * Shows a Xamarin.Forms page that creates its edit-receipt view model in the constructor, binds to
 * it, and runs the view model's OnAppearing each time the page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMaterialReceiptPage : ContentPage
    {
        ViewModels.EditMaterialReceiptViewModel _viewModel;

        public EditMaterialReceiptPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ViewModels.EditMaterialReceiptViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // _viewModel is assigned in the constructor, so it exists before any appearance.
            await _viewModel.OnAppearing();
        }
    }
}
