/*
 * Backs a form for a new item: Text and Description are two-way bound, and Save is enabled only
 * when both hold non-whitespace text. Any property change re-checks Save, and both commands end by
 * navigating back one Shell page.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Ellatia.MoldingModule.App.Models;

namespace Ellatia.MoldingModule.App.ViewModels
{
    public class NewItemViewModel : BaseViewModel
    {
        private string text;
        private string description;

        public NewItemViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Raises CanExecuteChanged after every property change, so the Save button follows
            // ValidateSave as the user types.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
        }

        private bool ValidateSave()
        {
            return !String.IsNullOrWhiteSpace(text)
                && !String.IsNullOrWhiteSpace(description);
        }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSave()
        {
            // The item gets a fresh GUID string as its Id, with the bound text values copied in.
            Item newItem = new Item()
            {
                Id = Guid.NewGuid().ToString(),
                Text = Text,
                Description = Description
            };

            await Shell.Current.GoToAsync("..");
        }
    }
}
