/*
 * A three-tab page whose view model is created in the constructor. The page switches tabs when an
 * "updateUI" message arrives, picking the tab from the view model's Mode. It forwards page
 * appearance and image taps to the view model.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRPTProccessingPage : TabbedPage
    {
        AddRPTProccessingViewModel _viewModel;
        public AddRPTProccessingPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new AddRPTProccessingViewModel();

            // Mode is read each time the message arrives. Any value other than the three shown
            // leaves the current tab unchanged.
            MessagingCenter.Subscribe<object>(this, "updateUI", (obj) =>
            {
                if (_viewModel.Mode == "Temperature")
                {
                    CurrentPage = Children[0];
                } else if (_viewModel.Mode == "Inspection")
                {
                    CurrentPage = Children[1];
                } else if (_viewModel.Mode == "Status")
                {
                    CurrentPage = Children[2];
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The sender must be an Image bound to an InboundPhoto, or the casts throw
            // InvalidCastException.
            _viewModel.EditPhoto((InboundPhoto)((Image)sender).BindingContext);
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            _viewModel.EditPhotoDescription((InboundPhoto)((Image)sender).BindingContext);
        }
    }
}
