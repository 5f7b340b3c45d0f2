/*
 * Backs the materials receipt page: one view model is created as the binding context, told when
 * the page appears, and given the data grid's current selection.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class MaterialsReceiptPage : ContentPage
    {
        MaterialsReceiptViewModel _viewModel;

        public MaterialsReceiptPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new MaterialsReceiptViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        private void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Only the first newly added row is kept; with no added rows, or a row that is not a
            // MaterialReceived, SelectedItem becomes null.
            _viewModel.SelectedItem = e.AddedItems.ToList().FirstOrDefault() as MaterialReceived;
        }
    }
}
