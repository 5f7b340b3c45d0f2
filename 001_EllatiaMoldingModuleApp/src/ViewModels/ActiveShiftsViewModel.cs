/*
 * Lists the active shifts so the user can pick the current one. The bound load command first syncs
 * everything through App.DC and then reads active shifts from the data store, while OnAppearing
 * reloads without syncing. Choosing a shift, by tapping or through SelectedItem, stores it in
 * App.CurrentShift, reveals the fourth shell item, resets that item's navigation stack and routes
 * to the shift detail page with the shift id. The add command opens the jobcards page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Views;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    public class ActiveShiftsViewModel : BaseViewModel
    {
        private Shift _selectedItem;

        public ObservableCollection<Shift> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command AddShiftCommand { get; }
        public Command<Shift> ItemTapped { get; }

        public ActiveShiftsViewModel()
        {
            Title = "Select Current Shift";
            Items = new ObservableCollection<Shift>();
           LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            ItemTapped = new Command<Shift>(OnItemSelected);

            AddShiftCommand = new Command(AddShift);
        }

        /// <summary>
        /// sync defaults to true, so the bound command does a full sync. IsBusy is reset in finally
        /// even when the sync or the load throws, and the error message is shown in an alert.
        /// </summary>
        async Task ExecuteLoadItemsCommand(bool sync = true)
        {
            IsBusy = true;
            try
            {
                if (sync)
                {
                    await App.DC.SyncAll();
                }

                Items.Clear();
                var shifts = await DataStore.GetActiveShiftsAsync(true);
                foreach (var item in shifts)
                {
                    // Skips a shift whose Id is already in the list, so duplicate ids in the store
                    // result appear only once.
                    if (Items.Count(en => en.Id == item.Id) == 0)
                        Items.Add(item);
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

        public async Task OnAppearing()
        {
            await ExecuteLoadItemsCommand(false);
        }

        public Shift SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // Selecting through the binding runs the same navigation as a tap; a null
                // selection returns early inside OnItemSelected.
                OnItemSelected(value);
            }
        }

        async void AddShift(object obj)
        {
            await Shell.Current.GoToAsync(nameof(JobcardsPage));
        }

        async void OnItemSelected(Shift item)
        {
            if (item == null)
                return;

            App.CurrentShift = item;
            // Items[3] picks the shell item by position, so reordering the shell's top-level items
            // changes which one is shown and reset here.
            Shell.Current.Items[3].IsVisible = true;
            await Shell.Current.Items[3].CurrentItem.Navigation.PopToRootAsync(false);
            await Shell.Current.GoToAsync($"//{nameof(ShiftDetailPage)}?{nameof(ShiftDetailViewModel.ShiftId)}={item.Id}");
        }
    }
}
