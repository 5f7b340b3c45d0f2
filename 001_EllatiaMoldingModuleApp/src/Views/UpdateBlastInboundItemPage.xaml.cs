/*
 * Xamarin.Forms page that binds its XAML to a new UpdateBlastingViewModel and forwards the page's
 * appearing and disappearing events to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateBlastInboundItemPage : ContentPage
    {
        private UpdateBlastingViewModel _viewModel;

        public UpdateBlastInboundItemPage()
        {
            InitializeComponent();

            // The field and BindingContext hold the same instance, so the lifecycle calls below
            // reach the view model the bindings read.
            BindingContext = _viewModel = new UpdateBlastingViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forwards disappearance after the base handler runs.
            _viewModel.OnDisappearing();
        }
    }
}
