/*
 * Sets up the data-entry page for a new downtime event. The constructor creates the view model,
 * makes it the binding context, and maps property names on the data form to Telerik editor kinds.
 * The page's appearing and disappearing events are then passed on to that same view model.
 */
using Ellatia.MoldingModule.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewDownTimePage : ContentPage
    {
        private readonly AddNewDownTimeViewModel _viewModel;
        public AddNewDownTimePage()
        {   
            this.InitializeComponent();

            // The one instance is kept in the field so the lifecycle overrides below reach the
            // object the form is bound to.
            this.BindingContext = this._viewModel = new AddNewDownTimeViewModel();

            // nameof only yields the string "EventNumber", so this registration matches a form
            // property with that exact name.
            this.dataForm.RegisterEditor(nameof(this._viewModel.EventNumber), Telerik.XamarinForms.Input.EditorType.IntegerEditor);
            this.dataForm.RegisterEditor("Start", Telerik.XamarinForms.Input.EditorType.DateEditor);
            this.dataForm.RegisterEditor("End", Telerik.XamarinForms.Input.EditorType.DateEditor);
            // Registered last, the time editors are the ones a property keeps.
            this.dataForm.RegisterEditor("Start", Telerik.XamarinForms.Input.EditorType.TimeEditor);
            this.dataForm.RegisterEditor("End", Telerik.XamarinForms.Input.EditorType.TimeEditor);
            // SourceItem only supplies the names here: the two reasons get pickers, and
            // AddtionalComments, spelled as the property is, gets a text editor.
            this.dataForm.RegisterEditor(nameof(SourceItem.PrimaryReason), Telerik.XamarinForms.Input.EditorType.PickerEditor);
            this.dataForm.RegisterEditor(nameof(SourceItem.SecondaryReason), Telerik.XamarinForms.Input.EditorType.PickerEditor);
            this.dataForm.RegisterEditor(nameof(SourceItem.AddtionalComments), Telerik.XamarinForms.Input.EditorType.TextEditor);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The base call runs before the view model is told, and OnDisappearing keeps the same
            // order.
            this._viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this._viewModel.OnDisappearing();
        }
    }
}
