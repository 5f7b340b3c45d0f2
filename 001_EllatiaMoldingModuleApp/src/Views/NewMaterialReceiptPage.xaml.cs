/*
 * Creates its own view model as the page's binding context, then on each appearance awaits the
 * view model's loading step and gives its container and material type lists to two pickers.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewMaterialReceiptPage : ContentPage
    {
        NewMaterialReceiptViewModel _viewModel;
        
        public NewMaterialReceiptPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new NewMaterialReceiptViewModel();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // The pickers are assigned only after this await, so they get the lists as they stand
            // once loading finishes.
            await _viewModel.OnAppearing();
            containerTypePicker.ItemsSource = _viewModel.ContainterTypes;
            materialTypePicker.ItemsSource = _viewModel.MaterialTypes;
        }
    }
}
