/*
 * Xamarin.Forms page that creates its own SelectPipeToMoldViewModel as binding context and passes
 * each appearance of the page on to that view model.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPipeToMoldPage : ContentPage
    {
        private SelectPipeToMoldViewModel _viewModel;
        public SelectPipeToMoldPage()
        {
            InitializeComponent();
            // The field holds the same instance as the binding context, so OnAppearing notifies
            // the bound view model.
            BindingContext = _viewModel = new SelectPipeToMoldViewModel();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
