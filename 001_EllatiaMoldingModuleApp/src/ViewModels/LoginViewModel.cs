/*
 * Checks an entered PIN against the stored users and, on a match, records the user and moves to
 * the active shifts page. OnLoginClicked awaits App.DC.Sync2 before reading users. It sets Error
 * for an empty or unmatched PIN and clears IsBusy on every path.
 */
using System;
using System.Linq;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        public Command LoginCommand { get; }

        public string username { get; set; } = "test";
        public string password { get; set; } = "test";

        public string pin;
        string error = string.Empty;

        public string Pin
        {
            get => pin;
            set => SetProperty(ref pin, value);
        }

        public string Error
        {
            get => error;
            set => SetProperty(ref error, value);
        }

        public LoginViewModel()
        {
            Pin = "";
                LoginCommand = new Command(OnLoginClicked);
        }


        async void OnLoginClicked(object obj)
        {
            IsBusy = true;
            if ((String.IsNullOrEmpty(Pin)))
            {
                Error = "Must Enter Pin";
                IsBusy = false;
               
            }
            else
            {
                await App.DC.Sync2();
                    // The entered PIN is trimmed, but each stored Pin is compared as it is. If
                    // several users share a PIN, the first one returned wins.
                    var saveUser = (await DataStore.GetUsersAsync()).Where(x => x.Pin == Pin.Trim()).FirstOrDefault();
                    if (saveUser != null)
                    {
                        Pin = "";
                        // The user's Email becomes App.UserId, which MaterialsUsageViewModel later
                        // writes into UsedBy when a usage quantity is edited.
                        App.UserId = saveUser.Email.ToString();
                        await Shell.Current.GoToAsync("//ActiveShiftsPage");
                        IsBusy = false;
                    }
                    else
                    {
                        Error= "User not found";
                        IsBusy = false;
                    }
                IsBusy = false;
            }
            IsBusy = false;
        }
    }
}
