/*
 * Code-behind for a page that loads its compiled XAML layout, then binds it to a newly created
 * NewMoldShiftViewModel.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewMoldShiftPage : ContentPage
    {
        public Item Item { get; set; }

        public NewMoldShiftPage()
        {
            InitializeComponent();

            // Each page instance gets its own view model, so XAML bindings never share state
            // between separately constructed pages.
            BindingContext = new NewMoldShiftViewModel();
        }
    }
}
