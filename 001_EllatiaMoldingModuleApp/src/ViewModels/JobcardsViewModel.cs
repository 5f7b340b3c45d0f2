/*
 * Lists job cards for browsing and opens a detail page for the one tapped. ExecuteLoadItemsCommand
 * merges the data store's job cards into Items. SyncCommand runs a fixed chain of App.DC calls and
 * then that same merge. Both a tapped item and a SelectedItem change go through OnItemSelected to
 * Shell navigation.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;

using Ellatia.MoldingModule.App.Models;
using System.Linq;

namespace Ellatia.MoldingModule.App.ViewModels
{
    public class JobcardsViewModel : BaseViewModel
    {
        Jobcard _selectedItem;

        public ObservableCollection<Jobcard> Items { get; }
        public Command LoadItemsCommand { get; }
        
        public Command SyncCommand { get; }
        public Command<Jobcard> ItemTapped { get; }

        public JobcardsViewModel()
        {
            Title = "Browse Jobcards";
            Items = new ObservableCollection<Jobcard>();
            LoadItemsCommand = new Command( async() => await ExecuteLoadItemsCommand());
            
            ItemTapped = new Command<Jobcard>(OnItemSelected);
            SyncCommand = new Command(Sync);

        }
        

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;
            try
            {
                // Items is never cleared, so this merge only appends. With Items holding Ids 1 and
                // 2 and the store returning 2 and 3, only 3 is added, and cards the store no
                // longer returns stay listed.
                var jobcards = await DataStore.GetJobcardsAsync(true);
                foreach (var item in jobcards)
                {
                    if (Items.Count(en => en.Id == item.Id) == 0)
                    {
                        Items.Add(item);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            // Clearing the selection lets the same card be picked again later. The setter passes
            // null to OnItemSelected, which returns without navigating.
            SelectedItem = null;
        }

        public Jobcard SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }
        async void Sync(object obj)
        {
            // Each call is awaited in turn, so each starts only after the one before it finishes.
            // The closing reload clears IsBusy in its finally block.
            IsBusy = true;
            await App.DC.Sync2();

         await App.DC.SaveShifts();

                await App.DC.PostPhotos();
                await App.DC.getJobCardLineItems();
                await App.DC.getJobCardLineItemMaterials();
                await App.DC.getJobCardLabors();
                await App.DC.getProductionLabors();
                await App.DC.getJobCards();
            await App.DC.GetStatusOfRepair();
            await App.DC.GetStatusOfPipe();
                await App.DC.GetShift();
            await ExecuteLoadItemsCommand();
        }


        async void OnItemSelected(Jobcard item)
        {
            if (item == null)
                return;

            // The key is built from nameof(JobcardDetailViewModel.ItemId), so renaming that
            // property changes the query key the detail page is sent.
            await Shell.Current.GoToAsync($"JobcardDetailPage?{nameof(JobcardDetailViewModel.ItemId)}={item.Id}");
        }
    }
}
