using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class ShiftDetailPage : ContentPage
    {
        private ShiftDetailViewModel _viewModel;
        public ShiftDetailPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ShiftDetailViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
