/*
 * Shows the mold tally entries of one shift and lets a user add entries by scanning a pipe
 * barcode. Shell navigation assigns ShiftId, which loads the shift, its tally list, and the header
 * fields taken from the job card line item and its job card. A scanned code becomes PipeNo, and
 * OnSave looks the pipe up, takes the next production number for the job card, and stores a new
 * MoldTally flagged isDirty. It then sends a message to a SignalR sync hub. Any "ReceiveMessage"
 * from that hub starts App.DC.Sync2 in the background, and selecting a tally navigates to its
 * update page with the shift context in the query string.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Navigating with "?ShiftId=..." assigns ShiftId, and its setter starts the whole load.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    public class OutboundDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// GetMoldTally clears and refills this bound list, adding only Ids not already present.
        /// </summary>
        public ObservableCollection<MoldTally> OutboundLineItems { get; }
        public Command AddOutboundCommand { get; }

        /// <summary>
        /// Each view model instance owns its own hub connection, built in the constructor and
        /// started by connect.
        /// </summary>
        HubConnection connection;
        bool _isConnected;

        string oDId;
        string wTId;
        string lineItemId;
        string jobCardId;
        string colorband;
        string jobcardNo;
        string customer;
        bool pipeNotFound;
        bool pipeFound;
        string pipeNo;
        Guid pipeId;
        private string shiftId;
        Shift shift;
        MoldTally selectedItem;
        System.Guid Id;
        /// <summary>
        /// Becomes true only after LoadItemId gets through every lookup without throwing.
        /// </summary>
        bool canSave = false;
        string selectedMode;

        /// <summary>
        /// Opens the pipe picking page for the same shift; because the method is async void, the
        /// command does not wait for navigation.
        /// </summary>
        public async void AddOutbound()
        {
            await Shell.Current.GoToAsync($"SelectPipeToOutboundPage?ShiftId={ShiftId}");
        }

        /// <summary>
        /// Chooses the query in GetMoldTally: true lists only the shift's outbound items, and false
        /// lists all of the shift's line items.
        /// </summary>
        bool showsome = true;
        public OutboundDetailViewModel()
        {
            canSave = false;
            OutboundLineItems = new ObservableCollection<MoldTally>();
            AddOutboundCommand = new Command(AddOutbound);
            // The hub sits under DataConnection.host. Automatic reconnect retries after a drop,
            // and Closed fires if those retries end without a connection.
            connection = new HubConnectionBuilder().WithUrl(DataConnection.host + "/hubs/sync").WithAutomaticReconnect().Build();
            
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected ? true : false;

            };

            connection.Closed += async (error) =>
            {
                if (connection.State == HubConnectionState.Connected)
                    IsConnected = true;

                // Waits a random whole number of 0 to 4 seconds, since Next excludes its upper
                // bound, before starting the connection again.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected ? true : false;
            };
            // Both payload arguments are ignored; any message only queues a full sync on a
            // thread-pool task, so the handler returns at once.
            connection.On<MoldTally, string>("ReceiveMessage", (ili, message) =>{ Task.Run(async () => {await App.DC.Sync2();}); });

        }
        /// <summary>
        /// Starts the hub only from the Disconnected state, so calls made while connecting or
        /// connected do nothing. A failed start is swallowed and leaves IsConnected unchanged.
        /// </summary>
        async void connect()
        {
            try
            {
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = connection.State == HubConnectionState.Connected ? true : false;
                }


            }
            catch (Exception e) { }



        }
        public MoldTally SelectedItem
        {
            get => selectedItem;
            // Assigning a non-null item navigates to its update page. OnAppearing resets the
            // selection to null, so the same row can be picked again after returning.
            set { SetProperty(ref selectedItem, value); UpdateOutbound(value); }

        }
        public Shift Shift
        {
            get => shift;
            set => SetProperty(ref shift, value);
        }
        public bool MenuIsOpen
        {
            // True while a tally is selected.
            get => SelectedItem != null;
        }

        public string ShiftId
        {
            get
            {
                return shiftId;
            }
            set
            {
                // Stored without SetProperty, so no change is raised, and LoadItemId runs on every
                // assignment, including a repeat of the same value.
                shiftId = value;
                
                LoadItemId(value);
            }
        }
        public string ODId
        {
            get => oDId;
            set
            {
                SetProperty(ref oDId, value);
                OnPropertyChanged(nameof(Description));
            }
        }
        public string WTId
        {
            get => wTId;
            set
            {
                SetProperty(ref wTId, value);
                OnPropertyChanged(nameof(Description));
            }
        }
        public string ColorBand
        {
            get => colorband;
            set
            {
                SetProperty(ref colorband, value);
                OnPropertyChanged(nameof(Description));
            }
        }
        public string Description
        {
            // For example, OD "110", WT "6.0" and band "Blue" give "110 OD x 6.0   Colorband:
            // Blue". The ODId, WTId and ColorBand setters each raise its change.
            get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand;
        }
        public string JobcardNo
        {
            get => jobcardNo;
            set
            {
                SetProperty(ref jobcardNo, value);
            }
        }
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
        public string Customer
        {
            get => customer;
            set => SetProperty(ref customer, value);
        }
        public string PipeNo
        {
            get => pipeNo;
            set => SetProperty(ref pipeNo, value);
        }
        public Guid PipeId
        {
            get => pipeId;
            set => SetProperty(ref pipeId, value);
        }
        public bool PipeFound
        {
            get => pipeFound;
            set => SetProperty(ref pipeFound, value);
        }

        public bool PipeNotFound
        {
            get => pipeNotFound;
            set => SetProperty(ref pipeNotFound, value);
        }
        private async void AckPipeNotFound()
        {
            PipeNotFound = false;
        }

        public bool Showsome { get => showsome; 
            set
            {
                SetProperty(ref showsome, value);
                // Toggling the filter reloads the list at once in the new mode.
                GetMoldTally();
                } 
        }


        /// <summary>
        /// Loads the shift first, because both the tally query and the line item lookup read it. It
        /// then loads the line item, and then that item's job card. An exception stops the chain
        /// silently, leaving later header fields at their earlier values.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                //clear previous data
                OutboundLineItems.Clear();


                //load new data
                Shift = await DataStore.GetShiftAsync(itemId);
                // Not awaited, so the tally list fills while the header lookups below continue.
                GetMoldTally();
                JobcardLineItem li = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                lineItemId = li.Id.ToString();
                jobCardId = li.JobCardId.ToString();
                ODId = li.PipeODId;
                WTId = li.PipeWTId;
                ColorBand = li.Color;
                Jobcard jc = await DataStore.GetJobcardAsync(jobCardId);
                JobcardNo = jc.JobCardNo;
                Customer = jc.Customer;

                canSave = true;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Runs each time the page shows. It makes sure the hub is started, clears the selection,
        /// and sets IsBusy until GetMoldTally finishes. With no Shift loaded, GetMoldTally only
        /// clears IsBusy.
        /// </summary>
        public void OnAppearing()
        {
            connect();
            IsBusy = true;
            SelectedItem = null;
            GetMoldTally();
        }

        public async void GetMoldTally()
        {
            if (Shift != null)
            {
                // Clearing first and skipping Ids already in the list keep each tally once, even
                // when the store returns the same Id twice.
                OutboundLineItems.Clear();

                if (!showsome)
                {
                    var items = await DataStore.GetShiftLineItemsAsync(Shift.Id.ToString());
                    items = await DataStore.LoadPipeData(items);
                    foreach (var li in items)
                    {
                        if (OutboundLineItems.Count(en => en.Id == li.Id) == 0)
                        {
                            OutboundLineItems.Add(li);
                        }
                    }
                }
                else
                {
                    var items = await DataStore.GetOutboundShiftLineItemsAsync(ShiftId);
                    items = await DataStore.LoadPipeData(items);
                    foreach (var li in items)
                    {
                        if (OutboundLineItems.Count(en => en.Id == li.Id) == 0)
                        {
                            OutboundLineItems.Add(li);
                        }
                    }
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Scans with the device camera. A cancelled scan returns null and saves nothing; otherwise
        /// the text becomes PipeNo and a save starts without being awaited.
        /// </summary>
        public async void ScanBarcode()
        {
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();
            var result = await scanner.Scan();
            if (result != null)
            {
                PipeNo = result.Text;
                OnSave();
            }
        }
        /// <summary>
        /// Searches the shift's job card for a pipe matching the OD, WT, colour band and pipe
        /// number. A blank PipeNo skips the search and returns the previous result. A miss sets
        /// PipeNotFound and clears PipeFound, while a hit sets PipeFound and PipeId.
        /// </summary>
        public async Task<bool> FindPipe()
        {
            if (!string.IsNullOrWhiteSpace(PipeNo))
            {
                var Pipe = await DataStore.FindPipeAync(Shift.JobCardId.ToString(), ODId, WTId, ColorBand, PipeNo);
                if (Pipe == null)
                {
                    PipeNotFound = true;
                    PipeFound = false;
                }
                else
                {
                    PipeFound = true;
                    PipeId = Pipe.Id;
                }
            }
            return pipeFound;
        }

        async void OnSave()
        {

            // Nothing is stored unless FindPipe reports a match.
            if (await FindPipe()) {
                Id = System.Guid.NewGuid();
                // Production numbers are drawn per job card; 57, for example, gives ProdNo "ODY57"
                // and ProdSeriesNo 57.
                int prodSeriesNo = await NextProdNumber();
                var li = new MoldTally()
                {
                    Id = Id,
                    isDirty = true,
                    CreatedBy = App.UserId,
                    UpdatedBy = App.UserId,
                    CreatedOn = DateTime.Now,
                    UpdatedOn = DateTime.Now,
                    PipeNo = PipeNo,
                    PipeId = PipeId,
                    ShiftId = Shift.Id,
                    JobCardLineItemId = Shift.JobCardLineItemId,
                    JobCardId = Shift.JobCardId,
                    ProdNo= "ODY"+prodSeriesNo,
                    ProdSeriesNo = prodSeriesNo
                };



                await DataStore.AddMoldItemAsync(li);
                IsConnected = connection.State == HubConnectionState.Connected ? true : false;
                // When connected, the save sends "Send" with a fixed text to the hub. Otherwise it
                // only starts a connect attempt, and no message goes out for this save.
                if (IsConnected) { await connection.InvokeAsync("Send", "hi"); }
                else { connect(); }
            }
        }
        async Task<int> NextProdNumber()
        {

           return await DataStore.GetNextProdNumber(Shift.JobCardId.ToString()); 

        }
        /// <summary>
        /// Returns true exactly when pipeNo has non-whitespace text, since a Guid's string form is
        /// never blank.
        /// </summary>
        bool ValidateSave()
        {
            if (!string.IsNullOrWhiteSpace(pipeNo))
                return !string.IsNullOrWhiteSpace(PipeId.ToString());
            return false;
        }
        /// <summary>
        /// Navigates with the shift, line item, job card, size and band context, plus the tally's
        /// Id as InboundId and its pipe number and pipe Id.
        /// </summary>
        public async void UpdateOutbound(MoldTally li)
        {
            if (li != null)
            {

                await Shell.Current.GoToAsync($"{nameof(UpdateOutboundItemPage)}?ShiftId={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&ODId={oDId}&WTId={wTId}&ColorBand={colorband}&InboundId={li.Id}&PipeNo={li.PipeNo}&PipeId={li.PipeId}");

            }
        }
    }
}
