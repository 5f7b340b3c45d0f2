/*
 * Code-behind for a tabbed page that edits an outbound pipe item. It gives both photo lists
 * templates from CreatePhotoItemTemplate, binds a fresh UpdatePipeOutboundViewModel, and passes
 * control events to it. Segmented selections set the maintenance and repair flags. Taps on photo
 * images hand the tapped photo to the view model. A "changeOutboundTab" message moves the page to
 * another tab based on the current tab's title.
 */
using Newtonsoft.Json;
using Ellatia.MoldingModule.App.ViewModels;
using System;
using System.Net.Http;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateOutboundItemPage : TabbedPage
    {
        UpdatePipeOutboundViewModel _viewModel;
        public UpdateOutboundItemPage()
        {
            isinternalchanged = true;
            InitializeComponent();
            outboundPhotosView.ItemTemplate = CreatePhotoItemTemplate();
            outboundRepairPhotosView.ItemTemplate = CreatePhotoItemTemplate();
            BindingContext = _viewModel = new UpdatePipeOutboundViewModel();



            // Measurements goes to the second child, Maintenance to the third, and Photos back to
            // the first. Any other title leaves the tab as it is. Exceptions, such as an index
            // past the number of children, are swallowed.
            MessagingCenter.Subscribe<object>(this, "changeOutboundTab", (obj) =>
            {
                try {   
                    var currentTab = CurrentPage.Title;
                    if(currentTab== "Measurements") {
                        CurrentPage = this.Children[1];
                    }
                    else if(currentTab == "Maintenance") {
                        CurrentPage = this.Children[2];
                    }
                    else if(currentTab == "Photos") {
                        CurrentPage = this.Children[0];
                    }

                }                
                catch (Exception ex) { }

                return;
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model's OnAppearing runs after the base call, every time the page appears.
            _viewModel.OnAppearing();
        }

        async void MaintenanceRequiredShift_SelectionChanged(System.Object sender, Telerik.XamarinForms.Common.ValueChangedEventArgs<int> e)
        {
            var selectedIndex = MaintenanceRequiredShift.SelectedIndex;
            // Only index 1 sets the flag; every other index clears it.
            if (selectedIndex == 1)
            {
                _viewModel.IsMaintenanceRequired = true;
            }
            else
            {
                _viewModel.IsMaintenanceRequired = false;
            }
        }

        void IsRepaired_SelectionChanged(System.Object sender, Telerik.XamarinForms.Common.ValueChangedEventArgs<int> e)
        {
            var selectedIndex = IsRepaired.SelectedIndex;
            // As with the maintenance control, only index 1 marks the item repaired.
            if (selectedIndex == 1)
            {
                _viewModel.IsRepaired = true;
            }
            else
            {
                _viewModel.IsRepaired = false;
            }
        }

        private bool isinternalchanged;
        public bool IsInternalChanged
        {
            get { return isinternalchanged; }
            set
            {
                // Assigning the current value does nothing, and no change notification is raised
                // either way.
                if (value == isinternalchanged) return;
                isinternalchanged = value;


            }
        }
        private void checkboxLength_IsCheckedChanged(object sender, Telerik.XamarinForms.Primitives.CheckBox.IsCheckedChangedEventArgs e)
        {
            var prev = e.OldValue;

            // The flag alternates on each checkbox change. If it is true it becomes false;
            // otherwise it becomes true, whether the old value was null, true or false. Because
            // the constructor starts it at true, the first change clears it.
            if (isinternalchanged)
            {
                isinternalchanged = false;
            }
            else
            {
                if (prev == null)
                {
                    isinternalchanged = true;
                }
                else if (prev == true)
                {
                    isinternalchanged = true;
                }
                else if (prev == false)
                {
                    isinternalchanged = true;
                }

            }
        }


        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {          
            var image = (Image)sender;
            // The image's binding context must be an InboundPhoto, or the cast throws.
            _viewModel.EditPhoto((Models.InboundPhoto)image.BindingContext);
        }

        void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
        {
            var image = (Image)sender;
            // The same photo is passed on, this time for editing its description.
            _viewModel.EditPhotoDescription((Models.InboundPhoto)image.BindingContext);
        }
    }
}
