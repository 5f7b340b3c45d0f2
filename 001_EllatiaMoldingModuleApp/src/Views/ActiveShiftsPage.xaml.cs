/*
 * Xamarin.Forms page that creates one view model, binds the page to it, and forwards each
 * appearance to it.
 */
using Xamarin.Forms;

using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class ActiveShiftsPage : ContentPage
    {
        ActiveShiftsViewModel _viewModel;

        public ActiveShiftsPage()
        {
            InitializeComponent();

            // The field and the bindings share this one instance, so OnAppearing reaches the
            // object the page displays.
            BindingContext = _viewModel = new ActiveShiftsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, after the base handler.
            _viewModel.OnAppearing();
        }
    }
}
