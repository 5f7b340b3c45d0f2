/*
 * Drives the form that records a received material lot for a job card. Shell passes JobCardId
 * through the query string, and OnAppearing fills the container and material pick lists from
 * comma-separated stored settings. Save builds a MaterialReceived record from the bound fields and
 * stores it through DataStore. It then either runs a sync and calls the SignalR sync hub, or
 * starts the hub connection, before leaving the page and stopping the connection. IsConnected
 * mirrors the hub state after each start or reconnect.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell copies a JobCardId query parameter into the property of the same name; OnSave later
    /// parses it as a GUID.
    /// </summary>
    [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
    public class NewMaterialReceiptViewModel : BaseViewModel
    {
        #region Backing Fields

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
        private string jobCardId;

        #endregion

        /// <summary>
        /// Pick-list sources filled by OnAppearing, each entry added once.
        /// </summary>
        public ObservableCollection<string> ContainterTypes;
        public ObservableCollection<string>  MaterialTypes;
        /// <summary>
        /// One hub connection per view model, built in the constructor and stopped at the end of
        /// OnSave.
        /// </summary>
        private HubConnection connection;

        private bool _isConnected;

        #region Bindable Properties

        public string JobCardId {
            get => jobCardId;
            set => SetProperty(ref jobCardId, value);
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

        public bool? CleardForUse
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
        #endregion



        public NewMaterialReceiptViewModel()
        {
            // Defaults the receipt date to the current local time; OnSave marks its Kind as Local
            // without shifting the clock value.
            Date = DateTime.Now;
            ContainterTypes = new ObservableCollection<string>();
            MaterialTypes = new ObservableCollection<string>();

            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();

            // The hub lives at the sync path under DataConnection.host. Automatic reconnect
            // handles dropped links, and Closed runs when reconnecting ends without success or the
            // connection is stopped.
            connection = new HubConnectionBuilder()
                               
             .WithUrl(DataConnection.host + "/hubs/sync")
                               .WithAutomaticReconnect()
                               .Build();

            connection.Reconnected += async (connectionId) => {
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            connection.Closed += async (error) =>
            {
                // Only a close caused by an error goes on to the restart below.
                if (error == null) // stopped once the page is done
                    return;
                IsConnected = connection.State == HubConnectionState.Connected;
                // Waits a random whole number of seconds from 0 to 4, because Next(0, 5) excludes
                // 5; a draw of 3 gives a 3000 ms delay before restarting.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            RefreshRemoteDataCommand = new Command(RefreshRemoteData);
        }
        #region Sync commands  

        /// <summary>  
        /// Gets the refresh remote data command.  
        /// </summary>  
        /// <value>The refresh remote data command.</value>  
        public Command RefreshRemoteDataCommand { get; }


        public Boolean IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
        #endregion

        /// <summary>
        /// Registers a ReceiveMessage handler that runs RefreshRemoteData on the thread pool
        /// whenever the hub broadcasts. It then starts the connection only from the Disconnected
        /// state; a failed start leaves IsConnected unchanged.
        /// </summary>
        private async void connect()
        {
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Task.Run(async () =>
                {
                    this.RefreshRemoteData();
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
            catch (Exception ex)
            {
            }

        }
        public async Task RefreshLocalData()
        {



        }

        /// <summary>
        /// Runs App.DC.Sync2 and then RefreshLocalData, in that order; because it is async void,
        /// callers such as the hub handler cannot await it.
        /// </summary>
        public async void RefreshRemoteData()
        {

   
            await App.DC.Sync2();

   
                await RefreshLocalData();




        }


        /// <summary>
        /// Evaluated on every read, so bindings get the moment of access rather than a stored
        /// value.
        /// </summary>
        public DateTime ToDay
        {
            get
            {
                return DateTime.Now;

            }
        }

        public async Task OnAppearing()
        {
            try
            {
                // A stored value such as "Drum,Bag,Drum" adds Drum and Bag once each; entries
                // already in the list are skipped, so repeated appearances add no duplicates.
                foreach(var i in (await DataStore.GetStringSV("ContainerTypes")).Split(','))
                {
                    if(!ContainterTypes.Contains(i))
                    {
                        ContainterTypes.Add(i);
                    }
                }

                foreach (var i in (await DataStore.GetStringSV("MaterialTypes")).Split(','))
                {
                    if (!MaterialTypes.Contains(i))
                    {
                        MaterialTypes.Add(i);
                    }
                }
            }
            catch(Exception ex)
            {

            }

        }


        /// <summary>
        /// Save is never blocked; no field is required before OnSave runs.
        /// </summary>
        private bool ValidateSave()
        {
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
            // Guid.Parse throws FormatException if JobCardId is not GUID text, so the page must be
            // opened with that query parameter. The Created and Updated fields share the current
            // user and time.
            MaterialReceived newItem = new MaterialReceived()
            {
                Id = Guid.NewGuid(),
                Date = DateTime.SpecifyKind(Date, DateTimeKind.Local),
                LotNumber = LotNumber,
                Expire = Expire,
                ContainerType = ContainerType,
                MaterialType = MaterialType,
                Qty=Qty,
                JobCardId=Guid.Parse(JobCardId),
                ClearedForUse = CleardForUse,
                CreatedBy = App.UserId,
                CreatedOn = DateTimeOffset.Now,
                UpdatedBy = App.UserId,
                UpdatedOn = DateTimeOffset.Now,
                isDirty = true,

            };


            // Clearance details are copied only when ClearedForUse is true; null or false leaves
            // DateCleared and ClearedBy unset. The clearer is the current user, who is also
            // written back to CleardBy.
            if(newItem.ClearedForUse.HasValue)
            {
                if(newItem.ClearedForUse.Value==true)
                {
                    newItem.DateCleared = DateCleared;
                    newItem.ClearedBy = CleardBy = App.UserId;
                }
            }

            // Stored with isDirty set before any sync is attempted.
            await DataStore.AddMaterialReceivedAsync(newItem);

         // When connected, Sync2 runs and then the hub method Send is invoked; otherwise connect
         // starts without being awaited, and no sync runs here.
         if (connection.State == HubConnectionState.Connected)
            {
                await App.DC.Sync2();
                await connection.InvokeAsync("Send", "hi");
            }
            else
            {
                this.connect();
            }
            await Shell.Current.GoToAsync("..");
            // Stopping after navigation closes the connection with a null error, which the Closed
            // handler returns on instead of restarting.
            await connection.StopAsync();
        }
    }
}
