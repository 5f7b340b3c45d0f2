/*
 * Builds the XAML page, binds it to a new SelectPipeToOutboundViewModel it owns, and forwards each
 * OnAppearing call to that view model.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class SelectPipeToOutboundPage : ContentPage
    {
        private SelectPipeToOutboundViewModel _viewModel;

        public SelectPipeToOutboundPage()
        {
            InitializeComponent();
            // The field and the binding context hold the same instance, so OnAppearing reaches the
            // bound view model.
            BindingContext = _viewModel = new SelectPipeToOutboundViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
