/*
 * Creates its own AddMoldLineItemViewModel as BindingContext, and passes the page's appearing and
 * disappearing events on to it after the base handlers run.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMoldItemPage : ContentPage
    {
        AddMoldLineItemViewModel _viewModel;

        public AddMoldItemPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new AddMoldLineItemViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisAppearing();
        }
    }
}
