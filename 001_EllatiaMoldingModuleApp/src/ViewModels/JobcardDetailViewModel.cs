/*
 * Shows one job card and its line items. The ItemId from Shell loads the card and its lines, and
 * choosing a line opens the new inbound shift page for it. The Inbound and Molding commands open
 * the list pages for the selected line and then clear the selection.
 */
using System.Linq;
using System;

using Xamarin.Forms;
using Ellatia.MoldingModule.App.Models;
using System.Collections.ObjectModel;

namespace Ellatia.MoldingModule.App.ViewModels
{
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class JobcardDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// The tap command is stored as a public field. It only sets SelectedItem, whose setter
        /// does the navigation.
        /// </summary>
        public Command<JobcardLineItem> ItemTapped;



        string itemId;
        Jobcard jc;
        JobcardLineItem selectedItem;

        public Command CancelCommand { get; }
        public Command InboundCommand { get; }
        public Command MoldingCommand { get; }
        public Command CreateShift { get; }


        public JobcardDetailViewModel()
        {
            LineItems = new ObservableCollection<JobcardLineItem>();
            ItemTapped = new Command<JobcardLineItem>(OnItemSelected);
            CancelCommand = new Command(UnSelectItem);
            InboundCommand = new Command(Inbound);
            MoldingCommand = new Command(Molding);
        }

        public void OnAppearing()
        {
            IsBusy = true;

            SelectedItem = null;

        }
        /// <summary>
        /// Each change raises MenuIsOpen and calls AddNewShift, which navigates for a non-null item
        /// and returns on null.
        /// </summary>
        public JobcardLineItem SelectedItem
        {
            get => selectedItem;
            set
            {
                SetProperty(ref selectedItem, value);
                OnPropertyChanged("MenuIsOpen");
                AddNewShift();
            }
        }

        public ObservableCollection<JobcardLineItem> LineItems { get; }

        public Jobcard JC
        {
            get => jc;
            set => SetProperty(ref jc, value);
        }

        /// <summary>
        /// Always false, whatever the selection.
        /// </summary>
        public bool MenuIsOpen
        {
            get
            {

                return false;
            }
        }

        public string ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
                LoadItemId(value);
            }
        }

        public async void AddNewShift()
        {
            if (SelectedItem == null)
                return;
            await Shell.Current.GoToAsync($"NewInboundShiftPage?JobCardLineItemId={SelectedItem.Id}");
        }

        /// <summary>
        /// Clears the lines, loads the job card, then adds each line the collection does not
        /// already Contain. Any exception is swallowed, leaving whatever loaded before the failure.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                LineItems.Clear();
                JC = await DataStore.GetJobcardAsync(itemId);
                foreach (var li in (await DataStore.GetLineItemsAsync(itemId, true)))
                {
                    if (!LineItems.Contains(li))
                    {
                        LineItems.Add(li);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        async void OnItemSelected(JobcardLineItem item)
        {
            if (item == null)
                return;
            SelectedItem = item;
        }
        async void UnSelectItem()
        {
            SelectedItem = null;
        }
        /// <summary>
        /// Uses selectedItem.Id in the route, so a line must be selected. The selection is cleared
        /// only after the navigation is awaited.
        /// </summary>
        async void Inbound()
        {
            IsBusy = true;
            await Shell.Current.GoToAsync($"InboundListPage?LineItemId={selectedItem.Id}");
            UnSelectItem();
            IsBusy = false;
        }

        /// <summary>
        /// Follows the same steps as Inbound but opens the molding list page.
        /// </summary>
        async void Molding()
        {
            IsBusy = true;
            await Shell.Current.GoToAsync($"MoldingListPage?LineItemId={selectedItem.Id}");
            UnSelectItem();
            IsBusy = false;
        }
    }
}
