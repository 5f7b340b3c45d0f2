/*
 * Edits an existing material receipt chosen by the EId navigation query parameter. Setting EId
 * fills the container-type and material-type pick lists from comma-separated stored strings, then
 * copies the stored receipt's fields into bindable properties. Save builds a MaterialReceived with
 * the same Id and the JobCardId read again from the store, marks it dirty and adds it through
 * DataStore. If the SignalR hub connection is up, it syncs and sends a hub message; otherwise it
 * starts connecting. It then pops the page and stops the connection.
 */
using Ellatia.MoldingModule.App.Models;
using Xamarin.Forms;
using System.Linq;
using System.Collections.ObjectModel;
using System;
using Ellatia.MoldingModule.App.Services;
using Microsoft.AspNetCore.SignalR.Client;
using System.Threading.Tasks;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell copies the EId query parameter into the EId property during navigation, which is what
    /// starts loading the receipt.
    /// </summary>
    [QueryProperty(nameof(EId), nameof(EId))]
    public class EditMaterialReceiptViewModel : BaseViewModel
    { private string eid;
        private Guid id;
        private DateTime date;
        private string lotNumber;
        private DateTime? expire;
        private string containerType;
        private string materialType;
        private decimal? qty;
        private bool? clearedForUse;
        private string clearedBy;
        private DateTime? dateCleared;
        public ObservableCollection<string> ContainterTypes { get; }
        public ObservableCollection<string> MaterialTypes { get; }
        public Guid Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }
        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }
        public string LotNumber
        {
            get => lotNumber;
            set => SetProperty(ref lotNumber, value);
        }
        public DateTime? Expire
        {
            get => expire;
            set => SetProperty(ref expire, value);
        }
        public string ContainerType
        {
            get => containerType;
            set => SetProperty(ref containerType, value);
        }
        public string MaterialType
        {
            get => materialType;
            set => SetProperty(ref materialType, value);
        }
        public decimal? Qty
        {
            get => qty;
            set => SetProperty(ref qty, value);
        }
        public bool? ClearedForUse
        {
            get => clearedForUse;
            set => SetProperty(ref clearedForUse, value);
        }
        public string CleardBy
        {
            get => clearedBy;
            set => SetProperty(ref clearedBy, value);
        }
        public DateTime? DateCleared
        {
            get => dateCleared;
            set => SetProperty(ref dateCleared, value);
        }
        public string EId
        {
            get => eid;
            set
            {
                SetProperty(ref eid, value);
                // LoadItem's task is not awaited, so the setter returns before loading ends;
                // IsBusy shows the load in progress.
                LoadItem(eid);
            }
        }
        private async Task LoadItem(string id)
        {
            IsBusy = true;
            try
            {
                var cts = await DataStore.GetStringSV("ContainerTypes");
                // Values are split on commas with no trimming, and Contains skips repeats:
                // "Bag,Box,Bag" adds Bag and Box once each, so a second load adds no duplicates.
                foreach (var item in cts.Split(','))
                {
                    if (!ContainterTypes.Contains(item))
                        ContainterTypes.Add(item);
                }
                var mts = await DataStore.GetStringSV("MaterialTypes");
                foreach (var item in mts.Split(','))
                {
                    if (!MaterialTypes.Contains(item))
                        MaterialTypes.Add(item);
                }
                var mr = await DataStore.GetMaterialReceivedByIdAsync(id);
                // When no receipt matches, the fields keep their defaults, and Date stays at the
                // constructor's current time.
                if (mr != null)
                {
                    LotNumber = mr.LotNumber;
                    // The stored offset date is shifted to device local time and its offset
                    // dropped, so the picker shows local clock time; a null stored Date makes
                    // Value throw, which the catch below reports.
                    Date = mr.Date.Value.ToLocalTime().DateTime;
                    Expire = mr.Expire;
                    MaterialType = mr.MaterialType;
                    ContainerType = mr.ContainerType;
                    Qty = mr.Qty;
                    ClearedForUse = mr.ClearedForUse;
                    // The null-conditional keeps DateCleared null for receipts that were never
                    // cleared.
                    DateCleared = mr.DateCleared?.ToLocalTime().DateTime;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the lists or the receipt is shown as an alert; fields
                // already assigned before the failure keep their new values.
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public EditMaterialReceiptViewModel()
        {
            Date = DateTime.Now;
            ContainterTypes = new ObservableCollection<string>();
            MaterialTypes = new ObservableCollection<string>();
            // ValidateSave is the CanExecute check, and the handler below re-queries it after
            // every property change.
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
            // The hub at host/hubs/sync is only built here; it is started by connect() from the
            // save path.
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
                if (error == null) // stopped once the page is done
                    return;
                IsConnected = connection.State == HubConnectionState.Connected;
                // Next(0, 5) excludes 5, so the wait before restarting is 0 to 4 whole seconds,
                // e.g. 3 gives 3000 ms.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            RefreshRemoteDataCommand = new Command(RefreshRemoteData);
        }

        public Command RefreshRemoteDataCommand { get; }

        private HubConnection connection;
        private bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
        private async void connect()
        {
            // Both message strings are ignored; each ReceiveMessage triggers RefreshRemoteData on
            // a thread-pool task.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                var _ = Task.Run(async () =>
                {
                    RefreshRemoteData();
                });
            });
            try
            {
                // StartAsync runs only from Disconnected; any exception is swallowed and
                // IsConnected keeps its previous value.
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = connection.State == HubConnectionState.Connected;
                }
            }
            catch  (Exception)
            {
            }
        }
        public async Task RefreshLocalData()
        {

        }
        /// <summary>
        /// Runs App.DC.Sync2 and then RefreshLocalData; being async void, callers cannot await it.
        /// </summary>
        public async void RefreshRemoteData()
        {
            await App.DC.Sync2();
            await RefreshLocalData();
        }
        public DateTime ToDay => DateTime.Now;
        public async Task OnAppearing()
        {

        }
        private bool ValidateSave()
        {
            // Always true, so SaveCommand is always enabled.
            return true;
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
            // The new object reuses the loaded receipt's Id; new Guid throws FormatException if
            // EId is not a GUID. Created and updated stamps both take the current user and time on
            // every save.
            MaterialReceived mr = new MaterialReceived
            {
                Id = new Guid(EId),
                Date = DateTime.SpecifyKind(Date, DateTimeKind.Local),
                LotNumber = LotNumber,
                Expire = Expire,
                ContainerType = ContainerType,
                MaterialType = MaterialType,
                Qty = Qty,
                JobCardId = (await DataStore.GetMaterialReceivedByIdAsync(EId)).JobCardId,
                ClearedForUse = ClearedForUse,
                CreatedBy = App.UserId,
                CreatedOn = DateTimeOffset.Now,
                UpdatedBy = App.UserId,
                UpdatedOn = DateTimeOffset.Now,
                isDirty = true,
            };
            // if cleared for use
            if (mr.ClearedForUse.HasValue)
                if (mr.ClearedForUse.Value)
                {
                    // Runs only when ClearedForUse is true; null or false leaves DateCleared and
                    // ClearedBy unset, and the CleardBy property also becomes the current user.
                    mr.DateCleared = DateCleared;
                    mr.ClearedBy = CleardBy = App.UserId;
                }
            // save and sync
            await DataStore.AddMaterialReceivedAsync(mr);
            // When connected, it syncs first and then sends "Send" so other clients receive a
            // message. Otherwise connect() runs unawaited, so navigation continues while the start
            // is attempted.
            if(this.connection.State == HubConnectionState.Connected)   
            {
                await App.DC.Sync2();
                await this.connection.InvokeAsync("Send","hi");
            }
            else
            {
                connect();
            }
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
            // Stopping raises Closed with no error, so the Closed handler returns without
            // restarting.
            await connection.StopAsync();
        }
    }
}
