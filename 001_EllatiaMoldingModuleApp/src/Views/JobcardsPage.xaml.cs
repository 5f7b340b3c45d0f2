/*
 * Xamarin.Forms page that creates its own JobcardsViewModel, binds it as the page's binding
 * context, and notifies it each time the page appears.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class JobcardsPage : ContentPage
    {
        JobcardsViewModel _viewModel;

        public JobcardsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new JobcardsViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Called on every appearance, so the view model hears of each return to the page, not
            // just the first.
            _viewModel.OnAppearing();
        }
    }
}
