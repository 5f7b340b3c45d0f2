/*
 * Creates an UpdateInboundShiftViewModel as the page's binding context and hands each page
 * appearance on to it.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class UpdateInspectionHeaderPage : ContentPage
    {
        public UpdateInboundShiftViewModel _viewModel { get; set; }
        public UpdateInspectionHeaderPage()
        {
            InitializeComponent();
            // One instance serves as both binding context and field, so OnAppearing reaches the
            // object the XAML binds to.
            BindingContext = _viewModel = new UpdateInboundShiftViewModel();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
