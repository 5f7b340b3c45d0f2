/*
 * Drives the inbound detail screen for one shift. When Shell passes a ShiftId, the shift, its mold
 * tallies, the job card line item and the job card are loaded to fill the header and the list. A
 * scanned or typed pipe number is checked against the manifest and for an earlier scan, then
 * stored as a new MoldTally with a production number taken from the data store. Tapping a tally
 * acts according to SelectedMode: it deletes the tally or opens a work page with the shift context
 * in the query string. A SignalR hub connection is started on appearing; each add or delete sends
 * a message, and any received message reruns Sync to reload the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Mobile;
using System.ComponentModel;
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Models;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell copies the ShiftId query parameter into the ShiftId property, whose setter starts the
    /// whole load.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    public class InboundDetailViewModel: BaseViewModel
    {
        /// <summary>
        /// The hub connection is built once per view model. The Closed handler restarts it, and
        /// connect() starts it when it is disconnected.
        /// </summary>
        HubConnection connection;
        private bool _isConnected;

        /// <summary>
        /// The line item and job card ids are captured by LoadItemId and reused in the navigation
        /// query strings in UpdateInbound.
        /// </summary>
        string oDId;
        string wTId;
        string lineItemId;
        string jobCardId;
        string colorband;
        string jobcardNo;
        string customer;
        string pipeNo;
        string pipeNoEntry;
        Guid pipeId;
        string shiftId;
        Models.Shift shift;
        MoldTally selectedItem;
        /// <summary>
        /// Holds the Id of the most recently saved tally; OnSave replaces it with a fresh Guid
        /// before each add.
        /// </summary>
        Guid Id;
        string selectedMode;
        bool deleteme = false;
        /// <summary>
        /// Tallies for the current shift, kept free of repeated Ids by checking Count before each
        /// Add.
        /// </summary>
        public ObservableCollection<Models.MoldTally> InboundLineItems { get; }
        public ObservableCollection<string> Modes { get; }
        public Command ScanBarcodeCommand { get; }
        public Command Reload { get; }
        public Command SaveCommand { get; }
        public Command SyncCommand { get; }
        public Command<string> DeleteCommand { get; }
        public Command GoToHeaderCommand { get; }

        public InboundDetailViewModel()
        {
            // IsMode2, IsMode3 and UpdateInbound match these strings literally, so changing a
            // label here changes which branch runs.
            Modes = new ObservableCollection<string>();
            Modes.Add("1. Receipt");
            Modes.Add("2. Inbound Abrasion & Pipe Wash");
            Modes.Add("3. Pipe Temp & Inbound Inspection");
            Modes.Add("3. a)  Pipe Temperature");
            Modes.Add("3. b)  Inspection and Repairs");
            Modes.Add("3. c)  Final Aprroval");
            Modes.Add("-- Delete");
            SelectedMode = Modes[0];
            
            InboundLineItems = new ObservableCollection<Models.MoldTally>();
            Reload = new Command(GetInboundTallies);
            SaveCommand = new Command(OnSave, ValidateSave);
            
            ScanBarcodeCommand = new Command(ScanBarcode);
            SyncCommand = new Command(Sync);
            DeleteCommand = new Command<string>(Delete);
            GoToHeaderCommand = new Command(GoToHeader);

            // Any property change re-queries ValidateSave, so the save command turns on or off as
            // PipeNoEntry becomes blank or not.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
            // WithAutomaticReconnect handles dropped links; the Reconnected handler only refreshes
            // IsConnected.
            connection = new HubConnectionBuilder().WithUrl($"{DataConnection.host}/hubs/sync").WithAutomaticReconnect().Build();
            connection.Reconnected += async (connectionId) => { IsConnected = connection.State == HubConnectionState.Connected; };
            // When the connection closes, this waits a random whole number of seconds from 0 to 4
            // and then starts it again. For example, if Next(0,5) returns 3, the wait is 3000 ms.
            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // Both string arguments are ignored, so any ReceiveMessage triggers Sync. The call is
            // marshalled to the UI thread because Sync changes the bound collection.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Device.BeginInvokeOnMainThread(Sync);
            });
        }

        /// <summary>
        /// Starts the hub only from the Disconnected state, so calls made while connecting or
        /// connected do nothing. A failed start is swallowed and IsConnected keeps its old value.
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
        /// <summary>
        /// Setting a selection runs UpdateInbound at once, so tapping a row is itself the action;
        /// UpdateInbound ignores null.
        /// </summary>
        public Models.MoldTally SelectedItem
        {
            get => selectedItem;
            set
            {
                SetProperty(ref selectedItem, value);
                UpdateInbound(value);
            }
        }

        /// <summary>
        /// IsMode2 and IsMode3 are computed from this value, so their change notices are raised by
        /// hand.
        /// </summary>
        public string SelectedMode
        {
            get
            {
                return selectedMode;
            }
            set
            {
                SetProperty(ref selectedMode, value);
                OnPropertyChanged("IsMode2");
                OnPropertyChanged("IsMode3");
            }
        }
        public Models.Shift Shift
        {
            get => shift;
            set => SetProperty(ref shift, value);
        }

        /// <summary>
        /// True while a tally is selected.
        /// </summary>
        public bool MenuIsOpen
        {
            get
            {

                return SelectedItem != null;
            }
        }

        /// <summary>
        /// The field is set without a change notice. LoadItemId is started without being awaited,
        /// so the setter returns before any data arrives.
        /// </summary>
        public string ShiftId
        {
            get
            {
                return shiftId;
            }
            set
            {
                shiftId = value;
                LoadItemId(value);
            }
        }

        public string ODId
        {
            get => oDId;
            set { SetProperty(ref oDId, value); OnPropertyChanged("Description"); }
        }

        public string WTId
        {
            get => wTId;
            set { SetProperty(ref wTId, value); OnPropertyChanged("Description"); }
        }

        public string ColorBand
        {
            get => colorband;
            set { SetProperty(ref colorband, value); OnPropertyChanged("Description"); }
        }

        public string Description
        {
            // Built on each read. For example, ODId "10", WTId "0.5" and ColorBand "Red" give "10
            // OD x 0.5   Colorband: Red". The three setters above raise its change notice.
            get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand;

        }

        public string JobcardNo
        {
            get => jobcardNo;
            set => SetProperty(ref jobcardNo, value);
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
            set
            {
                SetProperty(ref pipeNo, value);
            }
        }

        public string PipeNoEntry
        {
            get => pipeNoEntry;
            set
            {
                SetProperty(ref pipeNoEntry, value);
            }
        }


        public Guid PipeId
        {
            get => pipeId;
            set
            {
                SetProperty(ref pipeId, value);
            }
        }

        public bool IsMode2
        {
            get
            {
                return SelectedMode == "2. Inbound Abrasion & Pipe Wash";
            }
        }
        public bool IsMode3
        {
            get
            {
                // Matches every option beginning with "3. ": the plain header entry and its a), b)
                // and c) sub-steps alike.
                return SelectedMode.StartsWith("3. ");
            }
        }

        /// <summary>
        /// Loads in order because each step needs the one before it: the shift gives
        /// JobCardLineItemId, the line item gives JobCardId, and that id gives the job card. Any
        /// exception stops the chain and is shown in an alert, leaving the later fields unchanged.
        /// </summary>
        public async void LoadItemId(string itemId)
        {


            try
            {
                var shift = await DataStore.GetShiftAsync(itemId);
                this.Shift = shift;

                var _inboundLineItems = await DataStore.GetShiftLineItemsAsync(itemId);
                // Cleared before refilling so that a new ShiftId does not mix in tallies from an
                // earlier shift.
                InboundLineItems.Clear();
                foreach (var li in _inboundLineItems)
                {
                    if (InboundLineItems.Count(en => en.Id == li.Id) == 0)
                    {
                        InboundLineItems.Add(li);
                    }
                }
                var lineItem = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                this.lineItemId = lineItem.Id.ToString();
                this.jobCardId = lineItem.JobCardId.ToString();
                ODId = lineItem.PipeODId;
                WTId = lineItem.PipeWTId;
                ColorBand = lineItem.Color;

                var jc = await DataStore.GetJobcardAsync(jobCardId);
                JobcardNo = jc.JobCardNo;
                Customer = jc.Customer;
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Starts the hub if needed and clears the selection. With null, UpdateInbound does
        /// nothing, and the next tap on the same row counts as a change.
        /// </summary>
        public void OnAppearing()
        {
            connect();
            IsBusy = true;
            SelectedItem = null;
            IsBusy = false;
        }
        /// <summary>
        /// The Reload command syncs through App.DC.Sync2, then rebuilds the list from the data
        /// store for ShiftId, skipping repeated Ids. Sync below performs the same steps.
        /// </summary>
        public async void GetInboundTallies()
        {
            IsBusy = true;
            await App.DC.Sync2();
            InboundLineItems.Clear();

            foreach (var li in await DataStore.GetShiftLineItemsAsync(ShiftId))
            {
                if (InboundLineItems.Count(en => en.Id == li.Id) == 0)
                {
                    InboundLineItems.Add(li);
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Also runs on every hub message; IsBusy stays true across the sync and the reload.
        /// </summary>
        public async void Sync()
        {
            IsBusy = true;
            await App.DC.Sync2();
            InboundLineItems.Clear();

            foreach (var li in await DataStore.GetShiftLineItemsAsync(ShiftId))
            {
                if (InboundLineItems.Count(en => en.Id == li.Id) == 0)
                {
                    InboundLineItems.Add(li);
                }
            }
            IsBusy = false;
        }

        public async void Delete(string x)
        {
            await Shell.Current.DisplayAlert("DELETED", "are you sure you want to delete this mold tally", "yes");
        }

        /// <summary>
        /// A scan fills PipeNoEntry and saves straight away. A cancelled scan returns null, and
        /// nothing happens.
        /// </summary>
        public async void ScanBarcode()
        {
            var scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan();

            if (result != null)
            {
                PipeNoEntry = result.Text;
                OnSave();
            }

            

        }
        /// <summary>
        /// Looks up the entered number among pipes matching the shift's job card, OD, WT and colour
        /// band. On a hit it copies the pipe's Id, number and colour band into this view model for
        /// OnSave to use. A blank entry returns false without querying.
        /// </summary>
        public async Task<bool> FindPipe()
        {
            bool pipeFound = false;

            if (!string.IsNullOrWhiteSpace(PipeNoEntry))
            {

                var foundItem = await this.DataStore.FindPipeAync(Shift.JobCardId.ToString(), ODId, WTId, ColorBand, PipeNoEntry);
                if (foundItem != null)
                {
                    pipeFound = true;
                    PipeId = foundItem.Id;
                    PipeNo = foundItem.PipeNo;
                    this.ColorBand = foundItem.ColorBand;

                }

            }
            return pipeFound;
        }

        /// <summary>
        /// Saves one tally. It stops if no shift is loaded, requires the pipe to be on the
        /// manifest, and asks before adding a pipe that was already scanned. It then stores the
        /// tally. When the hub is connected it syncs and sends a message; otherwise it only tries
        /// to reconnect.
        /// </summary>
        private async void OnSave()
        {
            
            if (Shift == null)
                return;
            bool CanAdd = true;
            if (await FindPipe()) //find if it's actually on the manifest
            {
                var alreadyScanned = await this.DataStore.AlreadyScanned(Shift.JobCardId.ToString(), PipeId.ToString());
                if (alreadyScanned != null)
                {
                    // Choosing "Add Any way?" returns true and keeps CanAdd true; "Never Mind"
                    // blocks the add.
                    if (await Shell.Current.DisplayAlert("Already Scanned", "This pipe has already " + alreadyScanned.CreatedOn.Value.LocalDateTime.ToShortDateString(), "Add Any way?", "Never Mind"))
                    {
                        CanAdd = true;
                    }
                    else
                    {
                        CanAdd = false;
                    }
                }
                else
                {
                    CanAdd = true;
                }
            }
            else
            {
                await Shell.Current.DisplayAlert("No Pipe", "This pipe doesn't exisit in manifest", "OK");
                CanAdd = false;
            }

            if (CanAdd)
            {
                // The entry is cleared before the awaits, so the field is empty for the next scan
                // while saving continues.
                PipeNoEntry = "";
                Id = Guid.NewGuid();
                // For example, if GetNextProdNumber returns 42, the tally gets ProdSeriesNo 42 and
                // ProdNo "ODY42".
                var prodNumber = await NextProdNumber();
                // The pipe fields come from FindPipe and the size fields from LoadItemId. The
                // shift supplies the keys that tie the tally to its line item and job card.
                MoldTally itm = new MoldTally()
                {
                    Id = Id,
                    Action = "Molding",
                    isDirty = true,
                    CreatedBy = App.UserId,
                    UpdatedBy = App.UserId,
                    CreatedOn = DateTime.Now,
                    UpdatedOn = DateTime.Now,
                    PipeNo = PipeNo,
                    PipeId = PipeId,
                    ODId = ODId,
                    WTId = WTId,
                    ColorBand = ColorBand,
                    ShiftId = Shift.Id,
                    JobCardLineItemId = Shift.JobCardLineItemId,
                    JobCardId = Shift.JobCardId,
                    ShiftDayNight = Shift.ShiftDayNight,
                    ProdNo = "ODY" + prodNumber.ToString(),
                    ProdSeriesNo = prodNumber,
                };

                await DataStore.AddMoldItemAsync(itm);
                // Sync2 completes before the hub message is sent, and receiving that message runs
                // Sync.
                if (connection.State == HubConnectionState.Connected)
                {
                    await App.DC.Sync2();
                    await connection.InvokeAsync("Send", "hi");
                }
                else
                {
                    connect();
                }
            }
        }
        private async Task<int> NextProdNumber()
        {
            return await DataStore.GetNextProdNumber(Shift.JobCardId.ToString());


        }

        /// <summary>
        /// Saving is allowed only when the entry has text other than whitespace.
        /// </summary>
        private bool ValidateSave()
        {
            return !String.IsNullOrWhiteSpace(PipeNoEntry);
        }

        /// <summary>
        /// Opens the inspection header page for this shift.
        /// </summary>
        public async void GoToHeader()
        {
            await Shell.Current.GoToAsync($"UpdateInspectionHeaderPage?ShiftId={shiftId}");
        }
        /// <summary>
        /// Acts on the tapped tally by mode. "-- Delete" deletes it after confirmation, mode 2
        /// opens the blast page, and any 3-series mode opens the inspection page. With "1. Receipt"
        /// selected, nothing happens.
        /// </summary>
        public async void UpdateInbound(Models.MoldTally ili)
        {

            if (ili != null)
            {
                if (SelectedMode == "-- Delete")
                {
                    var Yes = await Shell.Current.DisplayAlert("DELETE", "Are you sure you want to delete this pipe. once deleted the prod. number automatically update", "Yes", "No");
                    if (Yes)
                    {
                        // With a connected hub, Sync2 runs and a message is sent; otherwise only a
                        // reconnect is tried.
                        await this.DataStore.DeleteMold(ili.Id.ToString());
                        if (connection.State == HubConnectionState.Connected)
                        {
                            await App.DC.Sync2();
                            await connection.InvokeAsync("Send", "hi");
                        }
                        else
                        {
                            connect();
                        }
                    }
                    
                    
                }
                if (SelectedMode == "2. Inbound Abrasion & Pipe Wash")
                {
                    await Shell.Current.GoToAsync($"UpdateBlastInboundItemPage?{nameof(ShiftId)}={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&{nameof(ODId)}={oDId}&{nameof(WTId)}={wTId}&{nameof(ColorBand)}={colorband}&InboundId={ili.Id}&{nameof(ili.PipeNo)}={ili.PipeNo}&{nameof(ili.PipeId)}={ili.PipeId}");
                }
                // The shift is reread from the store so the check sees its saved values. If
                // IRGunSN or JeepCalibrationSN is empty, the header page opens instead of the
                // inspection page.
                if (IsMode3)
                {
                    Shift = await DataStore.GetShiftAsync(ShiftId);
                    if (string.IsNullOrEmpty(shift.IRGunSN) || string.IsNullOrEmpty(shift.JeepCalibrationSN))
                    {
                        await Shell.Current.GoToAsync($"UpdateInspectionHeaderPage?ShiftId={ShiftId}");
                    }
                    else if (SelectedMode == "3. a)  Pipe Temperature")
                    {
                        // Each sub-step opens the same page with a different Mode and
                        // ReturnUrl=Pop. The plain "3. Pipe Temp & Inbound Inspection" entry
                        // reaches the last branch, which has no Mode and uses ReturnUrl=Next.
                        await Shell.Current.GoToAsync($"PipeTempAndInboundInspectionPage?{nameof(ShiftId)}={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&{nameof(ODId)}={oDId}&{nameof(WTId)}={wTId}&{nameof(ColorBand)}={colorband}&InboundId={ili.Id}&{nameof(ili.PipeNo)}={ili.PipeNo}&{nameof(ili.PipeId)}={ili.PipeId}&Mode=Temperature&ReturnUrl=Pop");
                    }
                    else if (SelectedMode == "3. b)  Inspection and Repairs")
                    {
                        await Shell.Current.GoToAsync($"PipeTempAndInboundInspectionPage?{nameof(ShiftId)}={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&{nameof(ODId)}={oDId}&{nameof(WTId)}={wTId}&{nameof(ColorBand)}={colorband}&InboundId={ili.Id}&{nameof(ili.PipeNo)}={ili.PipeNo}&{nameof(ili.PipeId)}={ili.PipeId}&Mode=Inspection&ReturnUrl=Pop");
                    }
                    else if (SelectedMode == "3. c)  Final Aprroval")
                    {
                        await Shell.Current.GoToAsync($"PipeTempAndInboundInspectionPage?{nameof(ShiftId)}={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&{nameof(ODId)}={oDId}&{nameof(WTId)}={wTId}&{nameof(ColorBand)}={colorband}&InboundId={ili.Id}&{nameof(ili.PipeNo)}={ili.PipeNo}&{nameof(ili.PipeId)}={ili.PipeId}&Mode=Status&ReturnUrl=Pop");
                    }
                    else
                    {
                        await Shell.Current.GoToAsync($"PipeTempAndInboundInspectionPage?{nameof(ShiftId)}={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&{nameof(ODId)}={oDId}&{nameof(WTId)}={wTId}&{nameof(ColorBand)}={colorband}&InboundId={ili.Id}&{nameof(ili.PipeNo)}={ili.PipeNo}&{nameof(ili.PipeId)}={ili.PipeId}&ReturnUrl=Next");
                    }
                        
                }
            }
        }
    }
}
