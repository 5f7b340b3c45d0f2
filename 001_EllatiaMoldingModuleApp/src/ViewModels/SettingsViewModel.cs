/*
 * Backs the settings screen's database reset: the user must type reset into a prompt, then the
 * local database is reset and Sync2 runs, with busy state and an alert reporting the outcome.
 */
using System;
using Ellatia.MoldingModule.App.Models;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public string pin;
        string error = string.Empty;
        public Command ResetDatabaseCommand { get; }
        public string Pin { get => pin; set => SetProperty(ref pin, value); }
        public string Error { get => error; set => SetProperty(ref error, value); }

        public SettingsViewModel()
        {
            Pin = "";
            ResetDatabaseCommand = new Command(OnResetDatabaseClicked);
        }
        private async void OnResetDatabaseClicked(object obj)
        {
            var result = await Shell.Current.DisplayPromptAsync("Reset Mobile Database", "Do you want to reset mobile database. All unsynced data will be lost. To confirm type 'reset' in the prompt and click ok");
            // Exact, case-sensitive match; "Reset", blank input or a cancelled prompt all leave
            // the database untouched.
            if (result == "reset")
            {
                IsBusy = true;
                try
                {
                    await DataStore.ResetDatabase();
                    await App.DC.Sync2();
                }
                catch (Exception ex)
                {
                    // IsBusy is cleared before the alert, and the return keeps the completion
                    // alert from showing after a failure.
                    IsBusy = false;
                    await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
                    return;
                }
                IsBusy = false;
                await Shell.Current.DisplayAlert("Mobile Database", "Mobile Database Reset Complete ", "OK");
            }
        }
    }
}
