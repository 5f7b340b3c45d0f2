/*
 * Backs a screen that edits one stored molding record, looked up by the Id passed in navigation.
 * OnAppearing loads the record and splits its four timestamps into three minute/second durations
 * for injection, slow injection and pull. OnSave rebuilds those timestamps from the start time
 * plus the running total of the durations, updates and stores the record, and then either syncs
 * and messages the hub or starts a hub connection. A single SignalR connection is shared by the
 * reconnect handlers, connect and OnSave, and OnSave stops it after navigating back.
 */
using System;
using Xamarin.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell navigation sets Id from the query parameter of the same name, which both OnAppearing
    /// and OnSave use to look up the record.
    /// </summary>
    [QueryProperty(nameof(Id), nameof(Id))]
    public class UpdateMoldingViewModel : BaseViewModel
    {
        private string id;
        private DateTime startInjection;

        public ObservableCollection<string> ContainterTypes;
        public ObservableCollection<string> MaterialTypes;

        HubConnection connection;

        bool _isConnected;

        private int min1;
        private int sec1;
        private int min2;
        private int sec2;
        private int min3;
        private int sec3;
        private int min4;
        private int sec4;

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                SetProperty(ref id, value);
            }
        }

        public DateTime StartInjection
        {
            get => startInjection;
            set => SetProperty(ref startInjection, value);
        }

        public int Min1
        {
            get { return min1; }
            set => SetProperty(ref min1, value);

        }
        public int Sec1
        {
            get => sec1;
            set => SetProperty(ref sec1, value);

        }
        public int Min2
        {
            get => min2;
            set => SetProperty(ref min2, value);

        }
        public int Sec2
        {
            get { return sec2; }
            set => SetProperty(ref sec2, value);

        }
        public int Min3
        {
            get => min3;
            set => SetProperty(ref min3, value);

        }
        public int Sec3
        {
            get => sec3;
            set => SetProperty(ref sec3, value);

        }
        public int Min4
        {
            get => min4;
            set => SetProperty(ref min4, value);

        }
        public int Sec4
        {
            get { return sec4; }
            set => SetProperty(ref sec4, value);

        }

        public UpdateMoldingViewModel()
        {
            StartInjection = DateTime.Now;
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Any property change makes the Save button query ValidateSave again.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();


            connection = new HubConnectionBuilder()
            .WithUrl(DataConnection.host + "/hubs/sync")
            .WithAutomaticReconnect()
            .Build();


            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // A null error means the close came from StopAsync, so no restart is tried. Otherwise
            // the handler waits 0 to 4 whole seconds, because the upper bound of Random.Next is
            // exclusive, and then starts the connection again.
            connection.Closed += async (error) =>
            {
                if (error == null) // stopped once the page is done
                    return;
                IsConnected = connection.State == HubConnectionState.Connected;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };


            RefreshRemoteDataCommand = new Command(RefreshRemoteData);
        }
        public Command RefreshRemoteDataCommand { get; }
        public bool IsConnected
        {
            get => _isConnected;

            set => SetProperty(ref _isConnected, value);
        }
        private async void connect()
        {

            // Any "ReceiveMessage" from the hub starts a remote refresh on the thread pool, and
            // both arguments are ignored.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Task.Run(async () =>
                {
                    RefreshRemoteData();
                });
            });
            try
            {
                // Start is only tried from the Disconnected state, so a connection that is already
                // connecting or reconnecting is left alone. Any exception is swallowed, and
                // IsConnected keeps its previous value.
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
        }

        /// <summary>
        /// Syncs with the server and then refreshes local data, whose method has an empty body.
        /// </summary>
        public async void RefreshRemoteData()
        {

            await App.DC.Sync2();
            await RefreshLocalData();
        }

        public DateTime ToDay
        {
            get { return DateTime.Now; }

        }

        public async Task OnAppearing()
        {
            MoldTally moldItem = await DataStore.GetMoldItemAsync(Id);
            if (moldItem == null)
                return;
            // A missing start keeps the current value, which is the constructor's DateTime.Now.
            StartInjection = moldItem.StartInjection?.LocalDateTime ?? StartInjection;
            // Subtracting nullable values gives null when either timestamp is missing, and that
            // duration then becomes zero.
            var fast = (moldItem.StartSlowInjection - moldItem.StartInjection) ?? TimeSpan.Zero;
            var slow = (moldItem.EndInjection - moldItem.StartSlowInjection) ?? TimeSpan.Zero;
            var pull = (moldItem.EndPull - moldItem.EndInjection) ?? TimeSpan.Zero;
            // Minutes come from TotalMinutes, so hours are folded in, while seconds are only the
            // seconds part. For example, 1:15:20 gives Min1 = 75 and Sec1 = 20.
            Min1 = (int)fast.TotalMinutes;
            Sec1 = fast.Seconds;
            Min2 = (int)slow.TotalMinutes;
            Sec2 = slow.Seconds;
            Min3 = (int)pull.TotalMinutes;
            Sec3 = pull.Seconds;
        }

        private bool ValidateSave()
        {
            return true;
        }
        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSave()
        {
            MoldTally moldItem = await DataStore.GetMoldItemAsync(Id);
            if (moldItem == null)
                return;

            moldItem.StartInjection = StartInjection;
            // Each timestamp adds its duration to the previous one. For example, a start of
            // 10:00:00 with durations of 1:30, 2:00 and 0:45 gives 10:01:30, 10:03:30 and
            // 10:04:15.
            moldItem.StartSlowInjection = StartInjection.AddMinutes(Min1).AddSeconds(Sec1);
            moldItem.EndInjection = StartInjection.AddMinutes(Min1).AddSeconds(Sec1).AddMinutes(Min2).AddSeconds(Sec2);
            moldItem.EndPull = StartInjection.AddMinutes(Min1).AddSeconds(Sec1).AddMinutes(Min2).AddSeconds(Sec2).AddMinutes(Min3).AddSeconds(Sec3);

            moldItem.UpdatedBy = App.UserId;
            moldItem.UpdatedOn = DateTimeOffset.Now;
            moldItem.isDirty = true;
            await DataStore.AddMoldItemAsync(moldItem);
            
            // When connected, the code syncs first and then tells the hub through "Send".
            // Otherwise connect runs without being awaited.
            if (connection.State== HubConnectionState.Connected)
            {
                
                await App.DC.Sync2();
                await connection.InvokeAsync("Send", "hi");
            }
            else
            {
                
                connect();
            }

            await Shell.Current.GoToAsync("..");
            // The stop comes with a null error, so the Closed handler does not restart the
            // connection.
            await connection.StopAsync();
        }


    }
}
