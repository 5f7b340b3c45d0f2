/*
 * Shows the materials-usage screen: the page creates its own view model as the binding context,
 * passes each appearance on to it, and hands the grid's newly selected row to it as a
 * MaterialUsage.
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
    public partial class MaterialsUsagePage : ContentPage
    {
        MaterialsUsageViewModel _viewModel;

        public MaterialsUsagePage()
        {
            InitializeComponent();

            // The instance is also kept in a field so the handlers below can reach it without
            // casting BindingContext.
            BindingContext = _viewModel = new MaterialsUsageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        /// <summary>
        /// Only the first newly added item is used; when none was added, SelectedItem is set to
        /// null.
        /// </summary>
        void dataGrid_SelectionChanged(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            // item selected, pass it to the view model
            _viewModel.SelectedItem = (MaterialUsage)e.AddedItems.ToList().FirstOrDefault();
        }
    }
}
