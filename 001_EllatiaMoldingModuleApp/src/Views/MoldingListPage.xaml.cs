/*
 * Xamarin.Forms page titled "Molding Shifts" that binds itself to a new MoldingShiftViewModel and
 * passes each appearance on to that view model.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class MoldingListPage : ContentPage
    {
        MoldingShiftViewModel _viewModel;

        public MoldingListPage()
        {
            InitializeComponent();
            this.Title = "Molding Shifts";
            // The field and the BindingContext hold the same instance, so OnAppearing reaches the
            // bound view model.
            BindingContext = _viewModel = new MoldingShiftViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }
    }
}
