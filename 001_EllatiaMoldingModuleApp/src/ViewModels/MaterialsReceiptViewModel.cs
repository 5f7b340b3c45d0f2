/*
 * Shows the materials received for one job card and leads either to their usage page or to a new
 * receipt. The JobCardId setter reloads the list from the local data store on every assignment,
 * whether the value comes from a navigation query, from OnAppearing or from code.
 * RefreshRemoteData, and ExecuteLoadItemsCommand with sync, first await an App.DC call and then
 * read the same list. A SignalR connection to the sync hub at DataConnection.host is built here,
 * with handlers that track IsConnected and restart it after it closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
    public class MaterialsReceiptViewModel : BaseViewModel
    {
        private string jobCardId;
        private bool fromFlyout;
        public string JobCardId
        {
            get => jobCardId;
            set
            {
                SetProperty(ref jobCardId, value);
                // The load is started without being awaited, with sync set to false so only the
                // local store is read.
                ExecuteLoadItemsCommand(false);
            }
        }

        public ObservableCollection<MaterialReceived> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command AddMaterialReceivedCommand { get; }
        public Command<MaterialReceived> ItemTapped { get; }

        Guid sendid;
        public MaterialsReceiptViewModel()
        {
            sendid = new Guid();
            Title = "Select ";
            Items = new ObservableCollection<MaterialReceived>();
            ItemTapped = new Command<MaterialReceived>(OnItemSelected);
            AddMaterialReceivedCommand = new Command(AddMaterialReceived);

            connection = new HubConnectionBuilder()
      .WithUrl($"{DataConnection.host}/hubs/sync")
      .WithAutomaticReconnect()
      .Build();

            // After an automatic reconnect succeeds, IsConnected is refreshed from the connection
            // state.
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;


            };

            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;

                // Random.Next(0, 5) yields 0 to 4, so the restart waits 0, 1, 2, 3 or 4 seconds.
                // IsConnected is set before the wait and again once StartAsync returns.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
        }


        HubConnection connection;
        bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        private async void connect()
        {
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (sendid.ToString() != message) {
                        RefreshRemoteData();
                    }

                });

            });
            try
            {
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = connection.State == HubConnectionState.Connected;
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task RefreshLocalData()
        {
            // Because the list is cleared first, the Id check below only drops duplicates within
            // one result: a result with Ids A, B, A adds A and B.
            Items.Clear();
            var items = await DataStore.GetMaterialReceivedAsync(JobCardId, true);
            foreach (var item in items)
            {
                if (Items.Count(en => en.Id == item.Id) == 0)
                {
                    Items.Add(item);
                }
            }

        }

        public async void RefreshRemoteData()
        {

            // The list is read only after the awaited App.DC call completes. Being async void,
            // this method cannot be awaited by its callers.
            await App.DC.Sync2();
            await RefreshLocalData();

        }
        async Task ExecuteLoadItemsCommand(bool sync = true)
        {
            IsBusy = true;
            try
            {
                if (sync)
                {
                    // Any exception here or in the read ends the load with Items as it stands, and
                    // the finally block still clears IsBusy.
                    await App.DC.SyncAll();
                }
                Items.Clear();
                var items = await DataStore.GetMaterialReceivedAsync(JobCardId, true);
                foreach (var item in items)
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

        public async Task OnAppearing()
        {
            // From the flyout there is no JobCardId: use the current shift's, which may change while
            // the flyout's page is kept; the setter reloads the list.
            fromFlyout = fromFlyout || JobCardId == null;
            // Assigning JobCardId runs its setter, and with it a reload, even when the value is
            // unchanged.
            JobCardId = fromFlyout ? App.CurrentShift.JobCardId.ToString() : JobCardId;
        }

        MaterialReceived _selectedItem;

        public MaterialReceived SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        async void AddMaterialReceived()
        {
            // The JobCardId key comes from nameof(MaterialsUsageViewModel.JobCardId), and its
            // value is this page's job card.
            await Shell.Current.GoToAsync($"NewMaterialReceiptPage?{nameof(MaterialsUsageViewModel.JobCardId)}={JobCardId}");
        }

        async void OnItemSelected(MaterialReceived item)
        {
            if (item == null)
                return;
            // The fourth top-level Shell item is made visible before navigating.
            Shell.Current.Items[3].IsVisible = true;
            // Id and JobCardId are sent under the names MaterialsUsageViewModel declares as query
            // properties, so its Id setter loads the chosen receipt.
            await Shell.Current.GoToAsync($"MaterialsUsagePage?{nameof(MaterialsUsageViewModel.Id)}={item.Id}&{nameof(MaterialsUsageViewModel.JobCardId)}={JobCardId}");
        }
    }
}
