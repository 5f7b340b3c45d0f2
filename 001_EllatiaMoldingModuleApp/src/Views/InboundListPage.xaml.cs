/*
 * A Xamarin.Forms page titled "Shifts" that creates its own view model, binds to it, and passes
 * each appearance on to it.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboundListPage : ContentPage
    {
        InboundShiftViewModel _viewModel;

        public InboundListPage()
        {
            InitializeComponent();

            Title = "Shifts";

            // The field and the binding context hold the same instance, so the OnAppearing call
            // below reaches the object the XAML is bound to.
            BindingContext = _viewModel = new InboundShiftViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs every time the page appears, not just once at construction.
            _viewModel.OnAppearing();
        }
    }
}
