/*
 * Lists the shifts of one job card line item, newest first, and routes to the shift detail page or
 * the new-shift page. Shell sets LineItemId; its setter loads the line item, the line item's job
 * card and its shifts, and LoadItemsCommand reloads the shifts. Both loaders add only shifts whose
 * Id is not already listed and never clear the list, so no shift is removed and shifts found later
 * go after the existing entries.
 */
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Views;
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell supplies LineItemId from the route query, and the assignment starts the load.
    /// </summary>
    [QueryProperty(nameof(LineItemId), nameof(LineItemId))]
    public class MoldingShiftViewModel : BaseViewModel
    {

        private Shift _selectedItem;
        Jobcard jobcard;
        JobcardLineItem lineItem;
        string lineitemId;
        public ObservableCollection<Shift> Shifts { get; }
        public Command LoadItemsCommand { get; }
        public Command AddCommand { get; }

        public Command<Shift> ItemTapped { get; }
        public string LineItemId
        {
            get => lineitemId;
            set
            {
                lineitemId = value;
                LoadItemId(value);
            }
        }
        public Jobcard JC { get => jobcard; set => SetProperty(ref jobcard, value); }
        public JobcardLineItem LineItem { get => lineItem; set => SetProperty(ref lineItem, value); }

        public MoldingShiftViewModel()
        {
            Title = "Browse Jobcards";
            Shifts = new ObservableCollection<Shift>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            ItemTapped = new Command<Shift>(OnItemSelected);

            AddCommand = new Command(AddNewShift);
        }

        /// <summary>
        /// Fetches the line item, then its job card by the line item's JobCardId, then its shifts.
        /// A failure at any step is logged and the later steps are skipped. IsBusy is not touched.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                LineItem = await DataStore.GetLineItemAsync(itemId);
                JC = await DataStore.GetJobcardAsync(LineItem.JobCardId.ToString());
                var shifts = await DataStore.GetShiftsAsync(itemId, true);
                foreach (var shift in shifts.OrderByDescending(en => en.Date))
                {
                    if (Shifts.Count(en => en.Id == shift.Id) == 0)
                    {
                        Shifts.Add(shift);
                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine("Failed to Load Shift" + e);
            }
        }

        /// <summary>
        /// Uses the same add-only merge as LoadItemId. The finally block clears IsBusy on success
        /// and on failure, including the early return.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            try
            {
                var items = await DataStore.GetShiftsAsync(LineItemId, true);
                foreach (var item in items.OrderByDescending(en => en.Date))
                {
                    if (Shifts.Count(en => en.Id == item.Id) == 0)
                    {
                        Shifts.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Failed to Load Items - {ex}");
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Within this class only ExecuteLoadItemsCommand clears IsBusy again. The null selection
        /// is ignored by OnItemSelected.
        /// </summary>
        public void OnAppearing()
        {
            IsBusy = true;
            SelectedItem = null;

        }

        /// <summary>
        /// Choosing a shift navigates at once; ItemTapped reaches the same OnItemSelected.
        /// </summary>
        public Shift SelectedItem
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
            await App.DC.getJobCardLabors();
            await App.DC.getJobCardLineItems();
            await App.DC.getJobCardLineItemMaterials();
            await App.DC.getJobCards();
            await ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// Passes the shift's Id as ShiftId, and MoldingDetailViewModel loads that shift as soon as
        /// the value is assigned.
        /// </summary>
        async void OnItemSelected(Shift item)
        {
            if (item == null)
                return;
            await Shell.Current.GoToAsync($"{nameof(MoldingDetailPage)}?{nameof(MoldingDetailViewModel.ShiftId)}={(item.Id)}");
        }

        /// <summary>
        /// Opens the new-shift form for this line item, passing LineItemId as JobCardLineItemId.
        /// </summary>
        public async void AddNewShift()
        {

            await Shell.Current.GoToAsync(nameof(NewMoldShiftPage) + $"?{nameof(NewMoldShiftViewModel.JobCardLineItemId)}=" + LineItemId);
        }
    }
}
