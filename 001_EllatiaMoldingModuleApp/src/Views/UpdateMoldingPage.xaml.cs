/*
 * Shows the molding update screen: the page creates its own view model, binds to it, and passes
 * each appearance of the page on to it.
 */
using System;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateMoldingPage : ContentPage
    {
        UpdateMoldingViewModel _viewModel;
        public UpdateMoldingPage()
        {
            InitializeComponent();
            // The same instance is kept in the field so OnAppearing can reach it without casting
            // BindingContext.
            BindingContext = _viewModel = new UpdateMoldingViewModel();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs each time the page appears, after the base handler.
            await _viewModel.OnAppearing();
        }
    }
}
