/*
 * Code-behind for a page of downtime events that creates its view model as the binding context,
 * copies the grid's selected row into it and notifies it each time the page appears.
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
    public partial class DownTimeEventsPage : ContentPage
    {
        private DownTimeEventViewModel _viewModel;

        public DownTimeEventsPage()
        {
            InitializeComponent();

            // The same instance is kept in the field so the handlers below reach the view model
            // the page binds to.
            BindingContext = _viewModel = new DownTimeEventViewModel();
        }

        private void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // When a change adds no row, FirstOrDefault yields null, so SelectedItem is cleared.
            _viewModel.SelectedItem = (DownTimeEvent)e.AddedItems.ToList().FirstOrDefault();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
