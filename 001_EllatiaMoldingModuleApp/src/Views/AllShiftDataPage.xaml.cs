/*
 * Page that builds its own grid view model, binds to it, and forwards grid selection changes and
 * each appearance of the page to that view model.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Models;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.PdfViewer;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ellatia.MoldingModule.App.Services.Convertor;
using System.Linq;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllShiftDataPage : ContentPage
    {
        public AllShiftDataPage()
        {
            InitializeComponent();
            // The same instance is kept in the field, so the handlers below update the object the
            // XAML bindings read.
            BindingContext = _viewModel = new AllShiftDataViewModel();
        }

        AllShiftDataViewModel _viewModel;
        void dataGrid_SelectionChanged(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            // Only the first newly added item is used; when none was added, FirstOrDefault gives
            // null and the selection is cleared.
            _viewModel.SelectedItem = (MoldTally)e.AddedItems.ToList().FirstOrDefault();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, after the base handler.
            _viewModel.OnAppearing();
        }
    }
}
