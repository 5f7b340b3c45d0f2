/*
 * Binds the page to a new ShiftDetailViewModel and passes each appearance on to it.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShiftDetailPage : ContentPage
    {
        private ShiftDetailViewModel _viewModel;
        public ShiftDetailPage()
        {
            InitializeComponent();
            // Keeping the instance in the field lets OnAppearing reach the same object the
            // bindings read.
            BindingContext = _viewModel = new ShiftDetailViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
