/*
 * Page whose date picker allows today through five days later, and whose view model is told each
 * time the page appears.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.ViewModels;
using System;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewInboundShiftPage : ContentPage
    {
        public Item Item { get; set; }
        NewInboundShiftViewModel _viewModel;

        public NewInboundShiftPage()
        {
            InitializeComponent();
            datepicker.MinimumDate = DateTime.Today;
            // For example, when the page is opened on the 1st, the 6th is the latest day that can
            // be picked.
            datepicker.MaximumDate = DateTime.Today.AddDays(5);
            // Keeping the view model in a field lets OnAppearing reach the same instance that the
            // bindings use.
            BindingContext = _viewModel = new NewInboundShiftViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
