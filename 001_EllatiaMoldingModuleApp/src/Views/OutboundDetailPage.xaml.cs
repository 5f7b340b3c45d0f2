/*
 * Code-behind for a page that makes its own OutboundDetailViewModel as binding context, passes
 * grid row selection to it, and calls the view model's OnAppearing each time the page appears.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutboundDetailPage : ContentPage
    {
        private OutboundDetailViewModel _viewModel;

        public OutboundDetailPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new OutboundDetailViewModel();
        }
        private void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Only the first newly added row is used; when no row was added, FirstOrDefault yields
            // null and SelectedItem is cleared.
            _viewModel.SelectedItem = (MoldTally)e.AddedItems.ToList().FirstOrDefault();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
