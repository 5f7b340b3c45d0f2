/*
 * Code-behind that builds its own InboundDetailViewModel as the page's binding context and
 * forwards UI events to it: a grid selection sets the selected tally, leaving an entry runs a pipe
 * lookup, and each appearance calls the view model's OnAppearing.
 */
using System;
using System.Linq;
using Ellatia.MoldingModule.App.ViewModels;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboundDetailPage : ContentPage
    {

        /// <summary>
        /// Kept so handlers reach the same instance bound as BindingContext.
        /// </summary>
        InboundDetailViewModel _viewModel;
        public InboundDetailPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new InboundDetailViewModel();
        }

        void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Takes the first added row, or null when nothing was added.
            _viewModel.SelectedItem = (Models.MoldTally)e.AddedItems.ToList().FirstOrDefault();
        }
        async void Entry_Unfocused(object sender, FocusEventArgs e)
        {            
            _viewModel.FindPipe();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        void Button_Clicked(object sender, EventArgs e)
        {

        }

       
    }
}
