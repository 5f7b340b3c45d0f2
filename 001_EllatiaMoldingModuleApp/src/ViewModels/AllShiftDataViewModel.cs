/*
 * Keeps an observable list of MoldTally records for the current shift in step with a sync hub,
 * along with the job card details shown beside it. Construction sets ShiftId from
 * App.CurrentShift, and that setter starts LoadItemId, which fetches the shift, its tallies, the
 * job card line and the job card. A hub "ReceiveMessage" message, the Reload command and the Sync
 * command each await App.DC.Sync2 and then rebuild InboundLineItems from DataStore. OnAppearing
 * starts the hub if it is disconnected and clears the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Models;

namespace Ellatia.MoldingModule.App.ViewModels
{
    public class AllShiftDataViewModel : BaseViewModel
    {
        HubConnection connection;
        bool _isConnected = false;
        private string oDId;
        private string wTId;
        private string lineItemId;
        private string jobCardId;
        private string colorband;
        private string jobcardNo;
        private string customer;
        private string pipeNo;
        private string pipeNoEntry;
        private Guid pipeId;

        private string shiftId;
        private Shift shift;
        private MoldTally selectedItem;
        private Guid Id;

        public ObservableCollection<MoldTally> InboundLineItems { get; }
        public Command Reload { get; }
        public Command SyncCommand { get; }
        public Command GoToHeaderCommand { get; }

        public AllShiftDataViewModel()
        {
            InboundLineItems = new ObservableCollection<MoldTally>();
            Reload = new Command(GetInboundTallies);
            SyncCommand = new Command(Sync);
            GoToHeaderCommand = new Command(GoToHeader);

            // Each view model builds its own hub connection. The handlers are wired here before
            // any start, and the connection is first started by OnAppearing through connect.
            connection = new HubConnectionBuilder()
             .WithUrl(Ellatia.MoldingModule.App.Services.DataConnection.host + "/hubs/sync")
             .WithAutomaticReconnect().Build();


            // Runs once an automatic reconnect succeeds, so IsConnected follows the live state.
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
                // Closed is raised when the connection ends and is not recovering, including after
                // automatic reconnect gives up. This waits a random whole number of seconds from 0
                // to 4, because Next(0, 5) excludes 5, then starts the connection again.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;

            };

            // Both message arguments are ignored, so any message triggers a full refresh. The work
            // is posted to the main thread because InboundLineItems is bound to the UI and is
            // cleared and refilled here.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
              Device.BeginInvokeOnMainThread(async () =>
              {
                  await App.DC.Sync2();
                  InboundLineItems.Clear();
                  var items = await DataStore.GetShiftLineItemsAsync(ShiftId);
                  foreach (var li in items)
                  {
                      // A tally is added only if no entry with the same Id is already listed, so
                      // the first copy of a duplicate wins. Store Ids A, B, A give the list A, B.
                      int count = InboundLineItems.Count(en => en.Id == li.Id);
                      if (count == 0)
                      {
                          InboundLineItems.Add(li);
                      }
                  }
              }));

            // Assigning through the ShiftId setter means that constructing this view model already
            // starts the data load.
            ShiftId = App.CurrentShift.Id.ToString();
        }

        /// <summary>
        /// Starts the hub only from the Disconnected state, so a call while it is connecting or
        /// connected does nothing. A failed start is discarded, and IsConnected keeps its last
        /// value.
        /// </summary>
        private async void connect()
        {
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


        public MoldTally SelectedItem
        {
            get => selectedItem;
            set
            {
                // Every new selection, including null, is also handed to UpdateInbound.
                SetProperty(ref selectedItem, value);
                UpdateInbound(value);
            }

        }
        public Shift Shift
        {
            get => shift;
            set
            {
                SetProperty(ref shift, value);

            }

        }

        public bool MenuIsOpen
        {
            get { return SelectedItem != null; }
        }

        public string ShiftId
        {
            get
            {
                return shiftId;
            }
            set
            {
                shiftId = value;
                // Stores the value without raising a change notice. LoadItemId is launched without
                // being awaited, so the setter returns before any data arrives.
                LoadItemId(value);
            }
        }

        public string ODId { get => oDId; set { SetProperty(ref oDId, value); OnPropertyChanged("Description"); } }
        public string WTId { get => wTId; set { SetProperty(ref wTId, value); OnPropertyChanged("Description"); } }
        public string ColorBand { get => colorband; set { SetProperty(ref colorband, value); OnPropertyChanged("Description"); } }
        /// <summary>
        /// The text is rebuilt on each read, and the three setters above raise its change notice.
        /// For example, ODId "110", WTId "6.6" and ColorBand "Blue" give "110 OD x 6.6   Colorband:
        /// Blue".
        /// </summary>
        public string Description { get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand; }
        public string JobcardNo { get => jobcardNo; set => SetProperty(ref jobcardNo, value); }
        public bool IsConnected { get => _isConnected; set => SetProperty(ref _isConnected, value); }
        public string Customer { get => customer; set => SetProperty(ref customer, value); }
        public string PipeNo { get => pipeNo; set => SetProperty(ref pipeNo, value); }
        public string PipeNoEntry { get => pipeNoEntry; set => SetProperty(ref pipeNoEntry, value); }
        public Guid PipeId { get => pipeId; set => SetProperty(ref pipeId, value); }

        /// <summary>
        /// Loads in a fixed chain where each step needs the one before: the shift, its tallies, the
        /// line named by Shift.JobCardLineItemId, then the job card named by that line's JobCardId.
        /// Any exception ends the chain quietly and leaves whatever was already set.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                var shift = await DataStore.GetShiftAsync(itemId);
                Shift = shift;
                var items = await DataStore.GetShiftLineItemsAsync(itemId);

                InboundLineItems.Clear();
                foreach (var li in items)
                {
                    int count = InboundLineItems.Count(en => en.Id == li.Id);
                    if (count == 0)
                    {
                        InboundLineItems.Add(li);
                    }
                }

                var jcLine = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                lineItemId = jcLine.Id.ToString();
                jobCardId = jcLine.JobCardId.ToString();
                ODId = jcLine.PipeODId;
                WTId = jcLine.PipeWTId;
                ColorBand = jcLine.Color;

                var jobCard = await DataStore.GetJobcardAsync(jobCardId);

                JobcardNo = jobCard.JobCardNo;
                Customer = jobCard.Customer;
            }
            catch (Exception)
            {

            }
        }

        public void OnAppearing()
        {
            connect();
            IsBusy = true;
            SelectedItem = null;
            IsBusy = false;
        }

        public async void GetInboundTallies()
        {
            IsBusy = true;


            // The sync is awaited before the reread, so the list reflects the sync. IsBusy stays
            // true across both steps.
            await App.DC.Sync2();

            InboundLineItems.Clear();
            var items = await DataStore.GetShiftLineItemsAsync(ShiftId);
            foreach (var li in items)
            {
                int count = InboundLineItems.Count(en => en.Id == li.Id);
                if (count == 0)
                {
                    InboundLineItems.Add(li);
                }
            }
            IsBusy = false;
        }

        public async void Sync()
        {
            IsBusy = true;
            await App.DC.Sync2();
            InboundLineItems.Clear();
            var items = await DataStore.GetShiftLineItemsAsync(ShiftId);
            foreach (var li in items)
            {
                int count = InboundLineItems.Count(en => en.Id == li.Id);
                if (count == 0)
                {
                    InboundLineItems.Add(li);
                }
            }

            IsBusy = false;
        }

        public async void GoToHeader()
        {
            // Passes the current shift id to the header page route as a Shell query parameter.
            await Shell.Current.GoToAsync($"UpdateInspectionHeaderPage?ShiftId={ShiftId}");
        }

        public async void UpdateInbound(MoldTally ili)
        {
        }
    }

}
