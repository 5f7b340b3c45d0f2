/*
 * Part of a tabbed page for pipe temperature and inbound inspection. It switches to the tab that
 * matches the view model's mode string and builds the item templates for inspection and repair
 * photos. Each photo shows its remarks above an image, with separate handlers for one and two
 * taps. Two Telerik DataGrid commands replace the grid's begin-edit and commit-edit steps.
 * BeginEditCommand stores a repair row's material type and repair status in page fields, and
 * CommitEditCommand puts them back if the edit left them empty. These page fields are shared
 * across rows, so a commit relies on the begin-edit for the same row having run first.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid.Commands;
using Telerik.XamarinForms.DataGrid;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Newtonsoft.Json;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class PipeTempAndInboundInspectionPage : TabbedPage
    {
        private void SwitchToModeTab(object obj)
        {
            // Children is assumed to hold the temperature, inspection and status pages at indices
            // 0, 1 and 2; any other mode leaves the current tab as it is.
            if (_viewModel.Mode == "Temperature")
                this.CurrentPage = this.Children[0];
            else if (_viewModel.Mode == "Inspection")
                this.CurrentPage = this.Children[1];
            else if (_viewModel.Mode == "Status")
                this.CurrentPage = this.Children[2];
        }

        private DataTemplate CreateInspectionImageTemplate()
        {
            return new DataTemplate(() =>
            {
                // Remarks and Path are bound by name on each item, so any item shown with this
                // template needs both properties.
                var remarksLabel = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand };
                remarksLabel.SetBinding(Label.TextProperty, "Remarks");

                // Unlike the repair template, this image uses fill-and-expand options in both
                // directions and sets no explicit aspect.
                var image = new Image
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                image.SetBinding(Image.SourceProperty, "Path");
                AddImageTapHandlers(image);

                return new StackLayout
                {
                    WidthRequest = 250,
                    HeightRequest = 250,
                    Children = { remarksLabel, image }
                };
            });
        }

        private DataTemplate CreateRepairImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var remarksLabel = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand };
                remarksLabel.SetBinding(Label.TextProperty, "Remarks");

                var image = new Image { Aspect = Aspect.AspectFit };
                image.SetBinding(Image.SourceProperty, "Path");
                AddImageTapHandlers(image);

                return new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 250,
                    HeightRequest = 250,
                    Children = { remarksLabel, image }
                };
            });
        }

        private void AddImageTapHandlers(Image image)
        {
            var singleTap = new TapGestureRecognizer();
            singleTap.Tapped += TapGestureRecognizer_Tapped;
            image.GestureRecognizers.Add(singleTap);

            // A second recognizer on the same image sends two-tap gestures to their own handler.
            var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTap.Tapped += TapGestureRecognizer_Tapped_1;
            image.GestureRecognizers.Add(doubleTap);
        }
    }
    /// <summary>
    /// Because its Id is CommitEdit, the grid runs this command in place of its own commit.
    /// </summary>
    public class CommitEditCommand : DataGridCommand
    {
        UpdatePipeTempAndInboundInspectionViewModel _viewModel;
        PipeTempAndInboundInspectionPage _page;
        public CommitEditCommand(UpdatePipeTempAndInboundInspectionViewModel viewModel, PipeTempAndInboundInspectionPage pipeTempAndInboundInspectionPage)
        {
            this.Id = DataGridCommandId.CommitEdit;
            _viewModel = viewModel;
            _page = pipeTempAndInboundInspectionPage;
        }

        public override void Execute(object parameter)
        {
            var editedData = (parameter as EditContext).CellInfo.Item;
            if(editedData is MoldTallyRepair repair)
            { 
                // If the user cleared the field, the value saved at begin-edit is put back. For
                // example, "Steel" at begin-edit and empty at commit gives "Steel". A field that
                // was empty at begin-edit too stays empty.
                if (string.IsNullOrEmpty(repair.RepairMaterialType))
                {
                    repair.RepairMaterialType = _page._repairMaterialType;
                }
                if (string.IsNullOrEmpty(repair.StatusOfRepairsText))
                {
                    repair.StatusOfRepairsText = _page._statusOfRepairsText;
                }
            }
            // Every commit marks the data unsaved, whatever the row type, before the grid's own
            // commit runs.
            _viewModel.Saved = false;
            // This hands over to the grid's built-in commit, so the edited values are still
            // applied after the defaults above.
            this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CommitEdit, parameter);
        }
    }
    public class BeginEditCommand : DataGridCommand
    {
        UpdatePipeTempAndInboundInspectionViewModel _viewModel;
        PipeTempAndInboundInspectionPage _page;
        public BeginEditCommand(UpdatePipeTempAndInboundInspectionViewModel viewModel, PipeTempAndInboundInspectionPage pipeTempAndInboundInspectionPage)
        {
            this.Id = DataGridCommandId.BeginEdit;
            _viewModel = viewModel;
            _page = pipeTempAndInboundInspectionPage;
        }

        public override void Execute(object parameter)
        {
            var editedData = (parameter as EditContext).CellInfo.Item;
            if (editedData is MoldTallyRepair repair)
            {
                // These are saved before the default begin-edit runs. For rows that are not
                // repairs, the page fields keep whatever an earlier repair edit left in them.
                _page._repairMaterialType = repair.RepairMaterialType;
                _page._statusOfRepairsText = repair.StatusOfRepairsText;
            }
            this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.BeginEdit, parameter);
        }
    }
}
