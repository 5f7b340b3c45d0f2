using System;
using System.Runtime.InteropServices.ComTypes;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    public partial class AddRPTProccessingPage : Xamarin.Forms.TabbedPage
    {
        void yz(System.Object obj)
        {
             
            // Mode is matched exactly and case-sensitively; any other value, including null,
            // leaves the current tab unchanged.
            if(_viewModel.Mode=="Temperature")
            {
                // These indexes assume the child pages are ordered Temperature, Inspection,
                // Status.
                this.CurrentPage = this.Children[0];
            
             }
            else if (_viewModel.Mode == "Inspection")
            {
                this.CurrentPage = this.Children[1];

            }
            else if (_viewModel.Mode == "Status")
            {
                this.CurrentPage = this.Children[2];

            }
        }
    }
}
