/*
 * Code-behind for a report page: it makes a ReportDetailViewModel the binding context, passes the
 * grid's newly selected row to it, and calls its OnAppearing each time the page is shown.
 */
using System.Linq;

using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportDetailPage : ContentPage
    {
        ReportDetailViewModel _viewModel;
        public ReportDetailPage()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this view model.
            BindingContext = _viewModel = new ReportDetailViewModel();
            InitializeComponent();
        }
        private void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Only the first added row is used; when nothing is added, SelectedItem becomes null.
            _viewModel.SelectedItem = (RPTMoldTallyViewModel)e.AddedItems.ToList().FirstOrDefault();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
