/*
 * Shows one received material with its usage records, lets a user add usage when the material may
 * be used, and edits a record's quantity. Navigation sets JobCardId and Id through query
 * properties. The Id setter and OnAppearing both run LoadItems, which copies the receipt's fields
 * into bindable properties and refills Items. A quantity edit is saved to the local database,
 * followed by App.DC.Sync2 and a "Send" over the SignalR hub. A "ReceiveMessage" from the hub runs
 * RefreshRemoteData on the main thread to reread the list.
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
    [QueryProperty(nameof(Id), nameof(Id))]
    public class MaterialsUsageViewModel : BaseViewModel
    {
        public string JobCardId
        {
            get => jobCardId;
            set => SetProperty(ref jobCardId, value);
        }
        public string LotNumber
        {
            get => lotNumber;
            set => SetProperty(ref lotNumber, value);
        }
        public string MaterialType
        {
            get => materialType;
            set => SetProperty(ref materialType, value);
        }
        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }
        public DateTime? Expire
        {
            get => expire;
            set => SetProperty(ref expire, value);
        }
        public decimal? Qty
        {
            get => qty;
            set => SetProperty(ref qty, value);
        }

        public bool? IsClearedForUse
        {
            get => isClearedForUse;
            set => SetProperty(ref isClearedForUse, value);
        }
        public MaterialReceived MaterialReceived
        {
            get => materialReceived;
            set => SetProperty(ref materialReceived, value);
        }

        decimal? qty;
        DateTime date;
        DateTime? expire;
        string materialType;
        bool? isClearedForUse;
        string jobCardId;
        string lotNumber;
        string id;
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                SetProperty(ref id, value);
                // LoadItems is started without being awaited, and OnAppearing loads again for the
                // same Id.
                LoadItems(id);
            }
        }

        MaterialReceived materialReceived;

        public ObservableCollection<MaterialUsage> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command AddMaterialUsageCommand { get; }
        public Command EditMaterialReceivedCommand { get; }
        public Command<MaterialUsage> ItemTapped { get; }
        public MaterialsUsageViewModel()
        {
            Title = "Select ";
            Items = new ObservableCollection<MaterialUsage>();
            ItemTapped = new Command<MaterialUsage>(OnItemSelected);
            AddMaterialUsageCommand = new Command(AddMaterialUsage);
            EditMaterialReceivedCommand = new Command(EditMaterialReceived);

            connection = new HubConnectionBuilder()
     .WithUrl($"{DataConnection.host}/hubs/sync")
     .WithAutomaticReconnect()
     .Build();

            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;


            };

            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;

                // The delay is 0 to 4 whole seconds, since Random.Next(0, 5) excludes 5.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            // The handler is registered before any start, so it is in place whenever connect()
            // later starts the connection. The payload is ignored, and any message triggers a
            // refresh.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Device.BeginInvokeOnMainThread(RefreshRemoteData);
            });

            RefreshRemoteDataCommand = new Command(RefreshRemoteData);
        }
        public Command RefreshRemoteDataCommand { get; }

        HubConnection connection;
        bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        private async void connect()
        {
            try
            {
                // A start is attempted only from Disconnected, so a call made while connecting or
                // reconnecting does nothing. An exception from StartAsync is caught, and
                // IsConnected keeps its value.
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
            // With no Id, the list is left untouched rather than cleared.
            if (!string.IsNullOrEmpty(Id))
            {

                Items.Clear();
                var items = await DataStore.GetMaterialUsageAsync(Id);
                foreach (var item in items)
                {
                    if (Items.Count(en => en.Id == item.Id) == 0)
                    {
                        Items.Add(item);
                    }
                }

            }

        }

        public async void RefreshRemoteData()
        {
            await App.DC.Sync2();
            await RefreshLocalData();
        }
        async Task LoadItems(string id)
        {
            IsBusy = true;
            try
            {

                MaterialReceived = await DataStore.GetMaterialReceivedByIdAsync(id);

                if (MaterialReceived != null)
                {
                    LotNumber = MaterialReceived.LotNumber;
                    // Date is converted to local time before its DateTime is taken, while Expire
                    // is copied as stored.
                    Date = MaterialReceived.Date.Value.ToLocalTime().DateTime;
                    Expire = MaterialReceived.Expire;
                    MaterialType = MaterialReceived.MaterialType;
                    // A receipt with no ClearedForUse value shows as not cleared.
                    IsClearedForUse = MaterialReceived.ClearedForUse ?? false;
                }

                // The usage list is refilled even when no receipt was found for the Id.
                Items.Clear();
                var items = await DataStore.GetMaterialUsageAsync(id);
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
            await LoadItems(Id);
        }

        MaterialUsage _selectedItem;

        public MaterialUsage SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        async void AddMaterialUsage()
        {
            // An empty Id, or one equal to the string of Guid.Empty, does nothing and shows no
            // alert.
            if (Id == Guid.Empty.ToString() || string.IsNullOrEmpty(Id))
            {
            }
            else
            {
                // Navigation needs all of these: ClearedForUse set and true, Expire set, and the
                // current local time before Expire. For example, a cleared receipt expiring
                // tomorrow opens the new usage page, while one with ClearedForUse null or no
                // Expire gets the alert.
                if (MaterialReceived?.ClearedForUse.HasValue == true)
                {
                    if (MaterialReceived.ClearedForUse.Value)
                    {
                        if (MaterialReceived.Expire.HasValue)
                        {
                            if (DateTime.Now < MaterialReceived.Expire.Value)
                            {
                                // The receipt's Id goes under the key MrId, not Id.
                                await Shell.Current.GoToAsync($"NewMaterialUsagePage?MrId={Id}&{nameof(MaterialsUsageViewModel.JobCardId)}={JobCardId}");
                                return;
                            }
                        }
                    }
                }
                await Shell.Current.DisplayAlert("Nope", "The material is cannot be used, check if it has been cleared or if it's expired", "ok");
            }



        }

        async void EditMaterialReceived()
        {
            // The receipt Id is sent under the key EId.
            await Shell.Current.GoToAsync($"EditMaterialReceiptPage?EId={Id}");
        }
        async void OnItemSelected(MaterialUsage item)
        {
            if (item == null)
                return;

            // Cancel returns null, which TryParse rejects, so only the reload at the end runs.
            // Parsing uses the current culture.
            var result = await Shell.Current.DisplayPromptAsync("Edit Qty", "Edit Quntity used, If you are using more please use the add button", "Fix", "Cancel");
            decimal newQty;
            if (decimal.TryParse(result, out newQty))
            {

                // The stored record is reread by Id, so only Qty, isDirty and UsedBy change here,
                // and its other fields come from the database.
                MaterialUsage mu = await DataStore.GetMaterialUsageByIdAsync(item.Id.ToString() ?? "");
                mu.Qty = newQty;
                mu.isDirty = true;
                // UsedBy takes App.UserId, which the login page sets to the user's Email.
                mu.UsedBy = App.UserId;
                await App.Database.getDatabase().InsertOrReplaceAsync(mu);
                await App.DC.Sync2();
                // When connected, the hub method Send is invoked with a fixed text. Otherwise
                // connect() only starts the connection, and nothing is sent for this edit.
                if (connection.State == HubConnectionState.Connected)
                {
                    await connection.InvokeAsync("Send", "hi");
                }
                else
                {
                    connect();
                }

            }
            // This call is not awaited, so the reload runs on after this method returns. It also
            // runs after a cancel or unparsable input.
            OnAppearing();
        }
    }
}
