/*
 * Tabbed page that binds to an UpdatePipeTempAndInboundInspectionViewModel and forwards user
 * actions to it: photo taps go to its edit methods, grid selection sets the current repair, and an
 * "updateUI" message picks a tab from the view model's Mode.
 */
using Ellatia.MoldingModule.App.Models;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PipeTempAndInboundInspectionPage : TabbedPage
    {
        public string _statusOfRepairsText;
        public string _repairMaterialType;

        ViewModels.UpdatePipeTempAndInboundInspectionViewModel _viewModel;

        public PipeTempAndInboundInspectionPage()
        {
            InitializeComponent();
            inspectionPhotosView.ItemTemplate = CreateInspectionImageTemplate();
            repairPhotosView.ItemTemplate = CreateRepairImageTemplate();

            // The same instance is the binding context and the field, so the commands and handlers
            // act on the object the XAML binds to.
            BindingContext = _viewModel = new ViewModels.UpdatePipeTempAndInboundInspectionViewModel();
            RepairGrid.Commands.Add(new BeginEditCommand(_viewModel, this));
            RepairGrid.Commands.Add(new CommitEditCommand(_viewModel, this));

            MessagingCenter.Subscribe<Object>(this, "updateUI", (obj) =>
            {
                // Child order is assumed: Temperature, Inspection, Status map to tabs 0, 1, 2; any
                // other Mode leaves the current tab unchanged.
                if (_viewModel.Mode == "Temperature")
                    CurrentPage = this.Children[0];
                else if (_viewModel.Mode == "Inspection")
                    CurrentPage = this.Children[1];
                else if (_viewModel.Mode == "Status")
                    CurrentPage = this.Children[2];
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A non-null BindingContext that is not an InboundPhoto throws InvalidCastException.
            _viewModel.EditPhoto((InboundPhoto)((Image)sender).BindingContext);
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            _viewModel.EditPhotoDescription((InboundPhoto)((Image)sender).BindingContext);
        }

        private void dataGrid_SelectionChanged(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            // FirstOrDefault gives null when no item was added, which clears the repair.
            _viewModel.MoldTallyRepair = (MoldTallyRepair)e.AddedItems.FirstOrDefault();
        }
    }
}
