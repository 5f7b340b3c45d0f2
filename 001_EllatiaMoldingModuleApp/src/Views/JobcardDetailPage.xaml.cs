/*
 * Shows a jobcard's detail page and passes the row picked in the data grid to its view model as
 * the selected line item.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class JobcardDetailPage : ContentPage
    {
        public JobcardDetailPage()
        {
            InitializeComponent();

            // The selection handler casts BindingContext back to this view model type, so it must
            // stay one.
            BindingContext = new JobcardDetailViewModel();
        }

        private void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Only the first newly added row counts; a change that only removes rows leaves
            // SelectedItem as it was.
            var addedItem = e.AddedItems.ToList().FirstOrDefault();
            if (addedItem != null)
                (BindingContext as JobcardDetailViewModel).SelectedItem = addedItem as JobcardLineItem;
        }
    }
}
