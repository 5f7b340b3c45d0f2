/*
 * Records a new material usage against the receipt whose id arrives as the MrId navigation query
 * parameter. Save builds a MaterialUsage with a fresh Guid, the picked date marked local, the
 * quantity and the current user's stamps. It flags the record dirty and adds it through DataStore.
 * If the hub connection is up, it syncs and sends a hub message, otherwise it starts connecting.
 * It then pops the page and stops the connection.
 */
using Ellatia.MoldingModule.App.Models;
using Xamarin.Forms;
using System;
using Ellatia.MoldingModule.App.Services;
using Microsoft.AspNetCore.SignalR.Client;
using System.Threading.Tasks;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell sets MrId during navigation; the setter only stores it and loads nothing.
    /// </summary>
    [QueryProperty(nameof(MrId), nameof(MrId))]
    public class EditMaterialUsageViewModel : BaseViewModel
    { private Guid id;
        private string mrId;
        private DateTime date;
        private decimal? qty;
        #region data binders
        public string MrId
        {
            get => mrId;
            set => SetProperty(ref mrId, value);
        }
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
        public decimal? Qty
        {
            get => qty;
            set => SetProperty(ref qty, value);
        }
        #endregion
        public EditMaterialUsageViewModel()
        {
            Date = DateTime.Now;
            // ValidateSave is the CanExecute check, re-queried after every property change by the
            // handler below.
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
            // The hub is built here but is started only by connect() when a save finds it not
            // connected.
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
                // The wait before restarting is 0 to 4 whole seconds, since Next(0, 5) excludes 5.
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
            // Both message strings are ignored; each message runs RefreshRemoteData on a
            // thread-pool task.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                var _ = Task.Run(async () =>
                {
                    RefreshRemoteData();
                });
            });
            try
            {
                // StartAsync runs only from Disconnected; any exception is swallowed.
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
            // Always true, so saving is always enabled.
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
            // A new Guid on every save means each save adds a separate usage record; new
            // Guid(MrId) throws FormatException if MrId is not a GUID.
            MaterialUsage mu = new MaterialUsage
            {
                Id = Guid.NewGuid(),
                Date = DateTime.SpecifyKind(Date, DateTimeKind.Local),
                MaterialReceived=new Guid(MrId),
                Qty = Qty,
                CreatedBy = App.UserId,
                CreatedOn = DateTimeOffset.Now,
                UpdatedBy = App.UserId,
                UpdatedOn = DateTimeOffset.Now,
                isDirty = true,
            };
            // save and sync
            await DataStore.AddMaterialUsageAsync(mu);
            // When connected, it syncs and then sends "Send"; otherwise connect() runs unawaited
            // while the page pops.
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
            // Stopping raises Closed without an error, so no restart follows.
            await connection.StopAsync();
        }
    }
}
