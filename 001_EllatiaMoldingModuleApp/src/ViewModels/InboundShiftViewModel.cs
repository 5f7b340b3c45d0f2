/*
 * Lists the shifts of one job card line item. Shell supplies LineItemId, whose setter loads the
 * line item, its job card and its shifts, newest first. Tapping a shift opens its inbound detail
 * page with the shift's Id, and the add command opens the new-shift page for the same line item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Views;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell sets LineItemId from the query string, and its setter starts LoadItemId without
    /// awaiting it.
    /// </summary>
    [QueryProperty(nameof(LineItemId), nameof(LineItemId))]
    public class InboundShiftViewModel : BaseViewModel
    {
        private Models.Shift _selectedItem;

        public ObservableCollection<Models.Shift> Shifts { get; }
        public Command LoadItemsCommand { get; }
        public Command AddCommand { get; }
        public Command<Models.Shift> ItemTapped { get; }
        string lineitemId;


        public string LineItemId
        {
            get
            {
                return lineitemId;
            }
            set
            {
                lineitemId = value;
                LoadItemId(value);
            }
        }
        Jobcard jobcard;
        public Jobcard JC
        {
            get => jobcard;
            set => SetProperty(ref jobcard, value);
        }

        JobcardLineItem lineItem;
        public JobcardLineItem LineItem
        {
            get => lineItem;
            set => SetProperty(ref lineItem, value);
        }
        public InboundShiftViewModel()
        {
            Title = "Browse Jobcards";
            Shifts = new ObservableCollection<Models.Shift>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            ItemTapped = new Command<Models.Shift>(OnItemSelected);

            AddCommand = new Command(AddNewShift);
        }

        /// <summary>
        /// Loads the line item, then the job card through its JobCardId, then the shifts. Shifts is
        /// not cleared, so only shifts with unseen Ids are appended, in descending Date order.
        /// Errors are shown in an alert.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                var li = await DataStore.GetLineItemAsync(itemId);
                LineItem = li;
                var jc = await DataStore.GetJobcardAsync(LineItem.JobCardId.ToString());
                JC = jc;
                foreach (var item in (await DataStore.GetShiftsAsync(itemId, true)).OrderByDescending(en => en.Date))
                {
                    if (Shifts.Count(en => en.Id == item.Id) == 0)
                    {
                        Shifts.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// The refresh command appends shifts not yet listed; finally resets IsBusy even after an
        /// error.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;
            try
            {

                foreach (var item in (await DataStore.GetShiftsAsync(LineItemId, true)).OrderByDescending(en=>en.Date))
                {
                    if (Shifts.Count(en => en.Id == item.Id) == 0)
                    {
                        Shifts.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            SelectedItem = null;
        }


        /// <summary>
        /// Assigning a shift navigates at once. Null, as set in OnAppearing, skips navigation.
        /// </summary>
        public Models.Shift SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }
        private async void Sync(object obj)
        {
            IsBusy = true;
            await App.DC.getJobCardLineItems();
            await App.DC.getJobCardLineItemMaterials();
            await App.DC.getJobCardLabors();
            await App.DC.getJobCards();
            await ExecuteLoadItemsCommand();
        }
        async void OnItemSelected(Models.Shift item)
        {
            if (item == null)
                return;

            await Shell.Current.GoToAsync($"{nameof(InboundDetailPage)}?ShiftId={item.Id}");
        }

        /// <summary>
        /// Passes the current LineItemId so the new shift is created under the same line item.
        /// </summary>
        public async void AddNewShift()
        {
            await Shell.Current.GoToAsync($"{nameof(NewInboundShiftPage)}?JobCardLineItemId={LineItemId}");
        }
    }
}
