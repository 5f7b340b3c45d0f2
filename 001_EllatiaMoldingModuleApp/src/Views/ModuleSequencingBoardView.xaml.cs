/*
 * Page code-behind that builds its own view model as the binding context, passes the grid's newly
 * selected row to it, and tells it when the page appears.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Models;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid;
using Ellatia.MoldingModule.App.Services;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class MoldingDetailPage : ContentPage
    {
        MoldingDetailViewModel _viewModel;

        public MoldingDetailPage()
        {
            InitializeComponent();

            // One instance serves both bindings and the handlers below.
            BindingContext = _viewModel = new MoldingDetailViewModel();            
        }

        private void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // A pure deselection adds nothing, so SelectedItem keeps its old value; a
            // non-MoldTally row would throw on the cast.
            if (e.AddedItems.Any())
                _viewModel.SelectedItem = (MoldTally)e.AddedItems.ToList().First();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
