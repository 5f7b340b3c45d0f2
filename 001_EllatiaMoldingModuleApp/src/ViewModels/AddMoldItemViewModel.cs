/*
 * Drives the screen that records one mold item: its temperatures, flow rates, mix ratio and the
 * four timestamps of an injection cycle (start, start of slow injection, end of injection, pipe
 * pull). Setting ShiftId or MoldId, from the constructor or from Shell query parameters, starts
 * loadShiftData or loadMoldData, which fill the properties from the data store. Each Record
 * command stamps one timestamp with the current time and calls Save, which writes the edited
 * fields onto the loaded MoldTally and stores it. Save then either syncs and broadcasts a fresh
 * sendid over a SignalR hub or starts connecting. Hub messages carrying any other id trigger a
 * remote sync and reload, and a one-second device timer advances Tick from the start of injection
 * until the pipe is pulled.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Each attribute maps the navigation query parameter of the same name onto the property; the
    /// ShiftId setter then starts loadShiftData.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    [QueryProperty(nameof(LineItemId), nameof(LineItemId))]
    [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
    [QueryProperty(nameof(ODId), nameof(ODId))]
    [QueryProperty(nameof(WTId), nameof(WTId))]
    [QueryProperty(nameof(ColorBand), nameof(ColorBand))]
    [QueryProperty(nameof(FastGPM), nameof(FastGPM))]
    [QueryProperty(nameof(SlowGPM), nameof(SlowGPM))]
    [QueryProperty(nameof(MixingMethodRatio), nameof(MixingMethodRatio))]
    [QueryProperty(nameof(AmbiantTemp), nameof(AmbiantTemp))]
    [QueryProperty(nameof(InjectionHeadOperator), nameof(InjectionHeadOperator))]
    [QueryProperty(nameof(NumberOfMolds), nameof(NumberOfMolds))]
    public class AddMoldItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Id of this instance's last broadcast. An incoming hub message carrying the same id is
        /// treated as this device's own echo and ignored; Save replaces it before each broadcast.
        /// </summary>
        private Guid sendid;
        private HubConnection connection;
        private bool _isConnected;
        private string mixingMethodRatio;
        private string injectionHeadOperator;
        private double numberOfMolds;
        private string mode;
        private string shiftId;
        private string lineItemId;
        private string jobCardId;
        private string oDId;
        private string wTId;
        private string colorBand;
        private string jobcardNo;
        private string customer;
        private string remarks;
        private string prodNo;
        /// <summary>
        /// Elapsed whole seconds shown by the timer, counted from StartInjection to EndPull or to
        /// now.
        /// </summary>
        private int tick;
        private List<MoldTally> moldablePipe;
        /// <summary>
        /// Set once the one-second device timer is started, so StartTimer never starts a second one
        /// while it is true. Nothing in this class clears it, so once the device timer stops, later
        /// StartTimer calls only recompute Tick.
        /// </summary>
        private bool timer;
        private int mold;
        private decimal? ambiantTemp;
        private string moldId;
        private string pipeNo;
        private string pipeId;
        private decimal? northMoldTemp;
        private decimal? southMoldTemp;
        private decimal? northPipeTemp;
        private decimal? southPipeTemp;
        private decimal? northCoatedPipeTemp;
        private decimal? southCoatedPipeTemp;
        private DateTimeOffset? startInjection;
        private DateTimeOffset? startSlowInjection;
        private DateTimeOffset? endInjection;
        private DateTimeOffset? endPull;
        private string moldRemarks;
        private decimal? fastGPM;
        private decimal? slowGPM;
        private string tank;
        private string session;
        private decimal mainResin;
        private decimal catalyst;
        private decimal usageRate;
        /// <summary>
        /// The MoldTally loaded by loadMoldData or RefreshLocalData. Save writes the edited fields
        /// back onto this same object and does nothing while it is null.
        /// </summary>
        private MoldTally mitem;

           public AddMoldItemViewModel(
           string shiftid, string lineItemId, string jobCardId,
               string oDId,
               string wTIId, string colorBand,
               string moldId,
               decimal fastGPM,
               decimal slowGPM,
               decimal ambiantTemp
               )
        {

            ModeCommand = new Command(Spin);
            SaveCommand = new Command(Save);
            RecordStartInjectionTimeCommand = new Command(RecordStartInjectionTime);
            RecordStartSlowInjectionTimeCommand = new Command(RecordStartSlowInjectionTime);
            RecordEndInjectionTimeCommand = new Command(RecordEndInjectionTime);
            RecordPipeRemovaleTimeCommand = new Command(RecordPipeRemovaleTime);
            OverrideCommand = new Command(Override);
            sendid = Guid.NewGuid();
            // Setting Mode also calls StartTimer, which does nothing here because StartInjection
            // is still null.
            Mode = "Fill Temp";
            // The ShiftId and MoldId setters each start an async void load that keeps running
            // after the constructor returns. loadShiftData later overwrites the line item, job
            // card, OD, WT and colour values passed in here with those from the shift's line item.
            ShiftId = shiftid;
            LineItemId = lineItemId;
            JobCardId = jobCardId;
            ODId = oDId;
            WTId = wTIId;
            ColorBand = colorBand;
            MoldId = moldId;

           // Hub connection to the sync endpoint under DataConnection.host, with automatic
           // reconnect. Within this class it is started only by connect(), which Save calls while
           // the hub is not connected.
           connection = new HubConnectionBuilder()
       .WithUrl(DataConnection.host + "/hubs/sync")
       .WithAutomaticReconnect()
       .Build();
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // Closed fires once automatic reconnect gives up or the connection stops. The handler
            // waits 0 to 4 whole seconds, because Random.Next(0, 5) excludes 5, then starts the
            // connection again and refreshes IsConnected.
            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
        }

        /// <summary>
        /// Mirrors the hub state after a start, reconnect or close. Save reads connection.State
        /// directly, not this flag.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        private async void connect()
        {
            // The second hub argument is compared with this instance's sendid. Only messages from
            // other senders trigger RefreshRemoteData, which is marshalled onto the UI thread.
            connection.On<string, string>("ReceiveMessage", (ili,message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (sendid.ToString() != message)
                    { RefreshRemoteData(); }
                    
                });
            });
            try
            {
                // StartAsync is attempted only from Disconnected; a connection that is connecting
                // or reconnecting is left alone. A start failure is swallowed and leaves
                // IsConnected unchanged.
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = connection.State == HubConnectionState.Connected;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rereads the mold item from the local store and copies its fields into the bindable
        /// properties. Unlike loadMoldData, it does not copy the mix ratio. Errors are shown in an
        /// alert.
        /// </summary>
        public async Task RefreshLocalData()
        {
            try
            {
                mitem = await DataStore.GetMoldItemAsync(MoldId);
                PipeId = mitem.PipeId.ToString();
                PipeNo = mitem.PipeNo;
                ProdNo = mitem.ProdNo;
                AmbiantTemp = mitem.AmbiantTemp;
                NorthMoldTemp = mitem.NorthMoldTemp;
                SouthMoldTemp = mitem.SouthMoldTemp;
                NorthPipeTemp = mitem.NorthPipeTemp;
                SouthPipeTemp = mitem.SouthPipeTemp;
                NorthCoatedPipeTemp = mitem.NorthCoatedPipeTemp;
                SouthCoatedPipeTemp = mitem.SouthCoatedPipeTemp;
                StartInjection = mitem.StartInjection;
                StartSlowInjection = mitem.StartSlowInjection;
                EndInjection = mitem.EndInjection;
                EndPull = mitem.EndPull;
                Mold = mitem.Mold.GetValueOrDefault();
                FastGPM = mitem.FastGPM;
                SlowGPM = mitem.SlowGPM;
                MoldRemarks = mitem.MoldRemarks;
                Remarks = mitem.Remarks;
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Runs after another device saves: it pulls remote changes through App.DC.Sync2 and then
        /// rereads the local copy.
        /// </summary>
        public async void RefreshRemoteData()
        {
            await App.DC.Sync2();
            await RefreshLocalData();
        }
        public void OnAppearing()
        {
        }
        /// <summary>
        /// Every assignment, even of the same id, starts loadMoldData for that id.
        /// </summary>
        public string MoldId
        {
            get => moldId;
            set
            {
                SetProperty(ref moldId, value);
                loadMoldData(value);
            }
        }

        public Command ModeCommand { get; }
        public Command SaveCommand { get; }
        public Command OverrideCommand { get; set; }
        public Command RecordStartInjectionTimeCommand { get; }
        public Command RecordStartSlowInjectionTimeCommand { get; }
        public Command RecordEndInjectionTimeCommand { get; }
        public Command RecordPipeRemovaleTimeCommand { get; }
        /// <summary>
        /// The two recognised values are "Fill Temp" and "Timer". Each change re-raises the mode
        /// flags and the four timer button flags and calls StartTimer.
        /// </summary>
        public string Mode { get => mode; set {
                SetProperty(ref mode, value);
                OnPropertyChanged(nameof(IsMode1));
                OnPropertyChanged(nameof(IsMode2));
                OnPropertyChanged(nameof(Play));
                OnPropertyChanged(nameof(FastPlay));
                OnPropertyChanged(nameof(Stop));
                OnPropertyChanged(nameof(Eject));
                StartTimer();
            }
        }
        public string MixingMethodRatio { get => mixingMethodRatio; set => SetProperty(ref mixingMethodRatio, value); }
        public double NumberOfMolds { get => numberOfMolds; set => SetProperty(ref numberOfMolds, value); }
        public string MoldRemarks { get => moldRemarks; set => SetProperty(ref moldRemarks, value); }
        public string InjectionHeadOperator { get => injectionHeadOperator; set => SetProperty(ref injectionHeadOperator, value); }
        /// <summary>
        /// Both mode flags are false while IsBusy is set, so Spin hides both views until UpdateMode
        /// switches the mode and clears IsBusy.
        /// </summary>
        public bool IsMode1 => Mode == "Fill Temp" && !base.IsBusy;
        public bool IsMode2 => Mode == "Timer" && !IsBusy;
        /// <summary>
        /// The setter re-raises Minutes, Seconds and TickStr, because all three derive from Tick.
        /// </summary>
        public int Tick
        {
            get => tick;
            set
            {
                SetProperty(ref tick, value);
                OnPropertyChanged(nameof(Minutes));
                OnPropertyChanged(nameof(Seconds));
                OnPropertyChanged(nameof(TickStr));
            }
        }

        public int Minutes
        {
            get => Tick / 60;
        }
        public int Seconds
        {
            get => Tick % 60;
        }
        
        /// <summary>
        /// For Tick 125, Minutes is 2, Seconds is 5 and TickStr reads 2' 5".
        /// </summary>
        public string TickStr
        {
            get => $"{Minutes}' {Seconds}\"";
        }

        /// <summary>
        /// The four button flags follow the cycle: FastPlay until StartInjection is set, Play until
        /// StartSlowInjection, Stop until EndInjection and Eject until EndPull. Each also requires
        /// timer mode. In the normal order only one is true at a time, and all four are false once
        /// EndPull is set.
        /// </summary>
        public bool Play
        {
            get => IsMode2 && (!StartSlowInjection.HasValue && StartInjection.HasValue);
        }
        public bool FastPlay
        {
            get => IsMode2 && (!StartInjection.HasValue);
        }
        public bool Stop
        {
            get => IsMode2 &&(!EndInjection.HasValue && StartSlowInjection.HasValue);
        }
        public bool Eject
        {
            get =>IsMode2 && (!EndPull.HasValue && EndInjection.HasValue);
        }
        
        /// <summary>
        /// First half of a mode switch: it sets IsBusy so that both mode flags turn false.
        /// UpdateMode performs the toggle and clears IsBusy.
        /// </summary>
        public void Spin()
        {
            IsBusy = true;
            OnPropertyChanged(nameof(IsMode1));
            OnPropertyChanged(nameof(IsMode2));
        }
        /// <summary>
        /// Toggles between the two modes; any other Mode value is left unchanged. IsBusy is cleared
        /// after the switch and every dependent flag is re-raised.
        /// </summary>
        public void UpdateMode()
        {
            if (Mode == "Fill Temp")
            {
                Mode = "Timer";
            }
            else if (Mode == "Timer")
            {
                Mode = "Fill Temp";
            }
            IsBusy = false;
            OnPropertyChanged(nameof(IsMode1));
            OnPropertyChanged(nameof(IsMode2));
            OnPropertyChanged(nameof(Play));
            OnPropertyChanged(nameof(FastPlay));
            OnPropertyChanged(nameof(Stop));
            OnPropertyChanged(nameof(Eject));
        }
        public string ProdNo { get => prodNo; set => SetProperty(ref prodNo, value); }
        public string Session { get => session; set => SetProperty(ref session, value); }
        public int Mold { get=>mold; set => SetProperty(ref mold, value);}
        public List<MoldTally> MoldablePipe { get => moldablePipe; set => SetProperty(ref moldablePipe, value); }
        public decimal? AmbiantTemp { get => ambiantTemp; set => SetProperty(ref ambiantTemp, value); }
        public string PipeId { get => pipeId; set => SetProperty(ref pipeId, value); }
        public string PipeNo { get => pipeNo; set => SetProperty(ref pipeNo, value); }
        public decimal? NorthMoldTemp { get => northMoldTemp; set => SetProperty(ref northMoldTemp, value); }
        public decimal? SouthMoldTemp { get => southMoldTemp; set => SetProperty(ref southMoldTemp, value); }
        public decimal? NorthPipeTemp { get => northPipeTemp; set => SetProperty(ref northPipeTemp, value); }
        public decimal? SouthPipeTemp { get => southPipeTemp; set => SetProperty(ref southPipeTemp, value); }
        public decimal? NorthCoatedPipeTemp { get => northCoatedPipeTemp; set => SetProperty(ref northCoatedPipeTemp, value); }
        public decimal? SouthCoatedPipeTemp { get => southCoatedPipeTemp; set => SetProperty(ref southCoatedPipeTemp, value); }
        /// <summary>
        /// Setting the start recomputes Tick through StartTimer and re-raises every derived
        /// duration, text and button flag.
        /// </summary>
        public DateTimeOffset? StartInjection 
        {
            get => startInjection;
            set
            {
                SetProperty(ref startInjection, value);
                StartTimer();
                OnPropertyChanged(nameof(FastInjection));
                OnPropertyChanged(nameof(FastInjectionStr));
                OnPropertyChanged(nameof(SlowInjection));
                OnPropertyChanged(nameof(TotalInjection));
                OnPropertyChanged(nameof(TotalPipe));
                OnPropertyChanged(nameof(Play));
                OnPropertyChanged(nameof(FastPlay));
                OnPropertyChanged(nameof(Stop));
                OnPropertyChanged(nameof(Eject));
                OnPropertyChanged(nameof(FastInjectionStr));
                OnPropertyChanged(nameof(SlowInjectionStr));
                OnPropertyChanged(nameof(TotalInjectionStr));
                OnPropertyChanged(nameof(TotalPipeStr));
            }
        }
        public DateTimeOffset? EndInjection
        {
            get => endInjection;
            set
            {
                SetProperty(ref endInjection, value);
                OnPropertyChanged(nameof(FastInjection));
                OnPropertyChanged(nameof(FastInjectionStr));
                OnPropertyChanged(nameof(SlowInjection));
                OnPropertyChanged(nameof(TotalInjection));
                OnPropertyChanged(nameof(TotalPipe));
                OnPropertyChanged(nameof(Play));
                OnPropertyChanged(nameof(FastPlay));
                OnPropertyChanged(nameof(Stop));
                OnPropertyChanged(nameof(Eject));
                OnPropertyChanged(nameof(FastInjectionStr));
                OnPropertyChanged(nameof(SlowInjectionStr));
                OnPropertyChanged(nameof(TotalInjectionStr));
                OnPropertyChanged(nameof(TotalPipeStr));
            }
        }
        public DateTimeOffset? StartSlowInjection 
        {
            get => startSlowInjection;
            set
            {
                SetProperty(ref startSlowInjection, value);
                OnPropertyChanged(nameof(FastInjection));
                OnPropertyChanged(nameof(SlowInjection));
                OnPropertyChanged(nameof(TotalInjection));
                OnPropertyChanged(nameof(TotalPipe));
                OnPropertyChanged(nameof(Play));
                OnPropertyChanged(nameof(FastPlay));
                OnPropertyChanged(nameof(Stop));
                OnPropertyChanged(nameof(Eject));
                OnPropertyChanged(nameof(FastInjectionStr));
                OnPropertyChanged(nameof(SlowInjectionStr));
                OnPropertyChanged(nameof(TotalInjectionStr));
                OnPropertyChanged(nameof(TotalPipeStr));
            }
        }
        /// <summary>
        /// Seconds from StartInjection to StartSlowInjection, or 0 while either is missing. For
        /// example, 10:00:00 to 10:01:30 gives 90.
        /// </summary>
        public double FastInjection
        {
            get
            {
                if (!StartInjection.HasValue || !StartSlowInjection.HasValue)
                    return 0;

                return (StartSlowInjection.Value - StartInjection.Value).TotalSeconds;
            }
        }
        /// <summary>
        /// Empty when the duration is 0. Otherwise Convert.ToInt32 rounds to the nearest whole
        /// second before the split into minutes and seconds, so 89.6 seconds becomes 90 and shows
        /// as 1' 30".
        /// </summary>
        public string FastInjectionStr {
            get
            {
                if (FastInjection == 0) return "";
                return $"{Convert.ToInt32(FastInjection) / 60}\' {Convert.ToInt32(FastInjection) % 60}\"";
                
            }
        } 
        /// <summary>
        /// Seconds from StartSlowInjection to EndInjection, or 0 while either is missing.
        /// </summary>
        public double SlowInjection
        {
            get {
                if (!EndInjection.HasValue || !StartSlowInjection.HasValue)
                    return 0;

                return (EndInjection.Value - StartSlowInjection.Value).TotalSeconds;

            }
        }
        public string SlowInjectionStr
        {
            get
            {
                if (SlowInjection == 0) return "";
                return $"{Convert.ToInt32(SlowInjection) / 60}\' {Convert.ToInt32(SlowInjection) % 60}\"";

            }
        }
        /// <summary>
        /// Covers both injection phases, so it equals FastInjection plus SlowInjection when all
        /// three stamps are set.
        /// </summary>
        public double TotalInjection
        {
            get {
                if (!EndInjection.HasValue || !StartInjection.HasValue)
                    return 0;

                return (EndInjection.Value - StartInjection.Value).TotalSeconds; 
            }
        }
        public string TotalInjectionStr
        {
            get
            {
                if (TotalInjection == 0) return "";
                return $"{Convert.ToInt32(TotalInjection) / 60}\' {Convert.ToInt32(TotalInjection) % 60}\"";

            }
        }
        /// <summary>
        /// Seconds from StartInjection to EndPull, the same span the timer shows once EndPull is
        /// set.
        /// </summary>
        public double TotalPipe
        {
            get
            {
                if (!StartInjection.HasValue || !EndPull.HasValue)
                    return 0;

                return (EndPull.Value - StartInjection.Value).TotalSeconds;
            }
        }
        public string TotalPipeStr
        {
            get
            {
                if (TotalPipe == 0) return "";
                return $"{Convert.ToInt32(TotalPipe) / 60}\' {Convert.ToInt32(TotalPipe) % 60}\"";

            }
        }

        /// <summary>
        /// Calls StartTimer so Tick is fixed at EndPull minus StartInjection; the running device
        /// timer sees EndPull on its next tick and stops.
        /// </summary>
        public DateTimeOffset? EndPull
        {
            get => endPull;
            set
            {
                SetProperty(ref endPull, value);
                OnPropertyChanged(nameof(FastInjection));
                OnPropertyChanged(nameof(SlowInjection));
                OnPropertyChanged(nameof(TotalInjection));
                OnPropertyChanged(nameof(TotalPipe));
                OnPropertyChanged(nameof(Play));
                OnPropertyChanged(nameof(FastPlay));
                OnPropertyChanged(nameof(Stop));
                OnPropertyChanged(nameof(Eject));
                OnPropertyChanged(nameof(TotalPipeStr));
                StartTimer();
            }
        }
        public decimal? FastGPM { get => fastGPM; set => SetProperty(ref fastGPM, value); }
        public decimal? SlowGPM { get => slowGPM; set => SetProperty(ref slowGPM, value); }
        /// <summary>
        /// Every assignment starts loadShiftData for the new id.
        /// </summary>
        public string ShiftId
        {
            get => shiftId;
            set
            {
                SetProperty(ref shiftId, value);
                loadShiftData(value);
            }
        }

        public string LineItemId
        {
            get => lineItemId;
            set
            {
                SetProperty(ref lineItemId, value);
            }
        }

        public string JobCardId
        {
            get => jobCardId;
            set
            {
                SetProperty(ref jobCardId, value);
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
            get => colorBand;
            set
            {
                SetProperty(ref colorBand, value);
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// For example, ODId "12", WTId "0.5" and ColorBand "Red" give "12 OD x 0.5   Colorband:
        /// Red".
        /// </summary>
        public string Description { get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand; }
        public string JobcardNo { get => jobcardNo; set => SetProperty(ref jobcardNo, value); }
        public string Customer { get => customer; set => SetProperty(ref customer, value); }
        public string Tank { get => tank; set => SetProperty(ref tank, value); }
        public decimal MainResin { get => mainResin; set => SetProperty(ref mainResin, value); }
        public decimal Catalyst { get => catalyst; set => SetProperty(ref catalyst, value); }
        public decimal UsageRate { get => usageRate; set => SetProperty(ref usageRate, value); }
        public string Remarks { get => remarks; set => SetProperty(ref remarks, value); }
        public Shift Shift { get; set; }

        /// <summary>
        /// Chains three lookups: the shift, then its job card line item, then the job card.
        /// lineItemId and jobCardId are written to the fields directly, so no change notification
        /// is raised for them, while OD, WT and colour go through their setters so Description
        /// refreshes. Any failure, including a missing shift, is ignored and leaves the earlier
        /// values in place.
        /// </summary>
        public async void loadShiftData(string shiftId)
        {
            try
            {
                var item = await DataStore.GetShiftAsync(shiftId);
                Shift = item;
                var jcli = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                lineItemId = jcli.Id.ToString();
                jobCardId = jcli.JobCardId.ToString();
                ODId = jcli.PipeODId;
                WTId = jcli.PipeWTId;
                ColorBand = jcli.Color;
                var jc = await DataStore.GetJobcardAsync(jobCardId);
                JobcardNo = jc.JobCardNo;
                Customer = jc.Customer;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Replaces mitem with the stored record and copies it into the properties. The timestamp
        /// setters recompute Tick and start the device timer when a start time is present. A null
        /// id makes id.ToString() throw, and the error is reported in the alert.
        /// </summary>
        public async void loadMoldData(string id)
        {
            try
            {
                mitem = await DataStore.GetMoldItemAsync(id.ToString());
                PipeId = mitem.PipeId.ToString();
                PipeNo = mitem.PipeNo;
                ProdNo = mitem.ProdNo;
                AmbiantTemp = mitem.AmbiantTemp;
                NorthMoldTemp = mitem.NorthMoldTemp;
                SouthMoldTemp = mitem.SouthMoldTemp;
                NorthPipeTemp = mitem.NorthPipeTemp;
                SouthPipeTemp = mitem.SouthPipeTemp;
                NorthCoatedPipeTemp = mitem.NorthCoatedPipeTemp;
                SouthCoatedPipeTemp = mitem.SouthCoatedPipeTemp;
                StartInjection = mitem.StartInjection;
                StartSlowInjection = mitem.StartSlowInjection;
                EndInjection = mitem.EndInjection;
                EndPull = mitem.EndPull;
                Mold = mitem.Mold.GetValueOrDefault();
                FastGPM = mitem.FastGPM;
                SlowGPM = mitem.SlowGPM;
                MoldRemarks = mitem.MoldRemarks;
                Remarks = mitem.Remarks;
                MixingMethodRatio = mitem.MoldMixRatio;
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Runs only after a mold item has been loaded. It copies the edited values onto mitem,
        /// flags the item dirty with the current user and local time, and stores it. If the hub is
        /// connected, it then syncs and broadcasts; otherwise it starts connecting and this save is
        /// not broadcast.
        /// </summary>
        public async void Save()
        {
            if (CanSave() && mitem != null)
            {

                mitem.isDirty = true;
                mitem.UpdatedBy = App.UserId;
                mitem.UpdatedOn = DateTime.Now;
                mitem.AmbiantTemp = AmbiantTemp;
                mitem.NorthMoldTemp = NorthMoldTemp;
                mitem.NorthPipeTemp = NorthPipeTemp;
                mitem.NorthCoatedPipeTemp = NorthCoatedPipeTemp;
                mitem.SouthMoldTemp = SouthMoldTemp;
                mitem.SouthPipeTemp = SouthPipeTemp;
                mitem.SouthCoatedPipeTemp = SouthCoatedPipeTemp;
                mitem.StartInjection = StartInjection;
                mitem.StartSlowInjection = StartSlowInjection;
                mitem.EndInjection = EndInjection;
                mitem.EndPull = EndPull;
                mitem.FastGPM = FastGPM;
                mitem.SlowGPM = SlowGPM;
                mitem.MoldRemarks = MoldRemarks;
                mitem.MoldMixRatio = MixingMethodRatio;
                await DataStore.AddMoldItemAsync(mitem);
                if (connection.State == HubConnectionState.Connected)
                {

                    await App.DC.Sync2();
                    // The new id is assigned before the broadcast, so the echo of this message
                    // matches sendid and does not trigger a refresh here.
                    sendid = Guid.NewGuid();
                    await connection.InvokeAsync("Send", sendid);
                }
                else
                {
                    this.connect();
                }
                
            }
        }

        public bool CanSave() { 
            return true;
        }

        /// <summary>
        /// Stamping the start also starts the elapsed timer through the StartInjection setter
        /// before the save.
        /// </summary>
        public async void RecordStartInjectionTime()
        {
            StartInjection = DateTimeOffset.Now;
           Save();
        }

        /// <summary>
        /// Sets Tick to the whole seconds since StartInjection, measured to EndPull if set or else
        /// to now; for example, start 10:00:00 and now 10:02:05 give 125. Without StartInjection it
        /// does nothing.
        /// </summary>
        public void StartTimer()
        {
          if (StartInjection.HasValue) {
                if (EndPull.HasValue)
                {
                    var d = EndPull.Value;
                    Tick = System.Convert.ToInt32(d.Subtract(StartInjection.Value).TotalSeconds);
                }else
                {
                    DateTimeOffset now = DateTimeOffset.Now;
                    Tick = System.Convert.ToInt32(now.Subtract(StartInjection.Value).TotalSeconds);
                }

                if (!timer)
                {
                    timer = true;
                // The callback runs every second and adds one to Tick. It returns false, which
                // stops the device timer for good, once StartInjection is cleared or EndPull is
                // set.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (StartInjection.HasValue)
                    {
                        if (!EndPull.HasValue)
                        {
                            this.Tick = this.Tick + 1;
                            return true;
                        }else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                });
                }
            }
        }

        /// <summary>
        /// Each Record method stamps the current time on one step of the cycle and saves at once,
        /// so every step is stored as it happens.
        /// </summary>
        public async void RecordStartSlowInjectionTime()
        {
            StartSlowInjection = DateTimeOffset.Now;
            Save();
        }
        public async void RecordEndInjectionTime()
        {
            EndInjection = DateTimeOffset.Now;
            Save();
        }
        public async void RecordPipeRemovaleTime()
        {
            EndPull = DateTimeOffset.Now;
           Save();
        }

        /// <summary>
        /// Navigates to the UpdateMoldingPage route, passing MoldId as the Id query parameter.
        /// </summary>
        public async void Override() {
            await Shell.Current.GoToAsync("UpdateMoldingPage?Id=" + MoldId);
        }
    }
    
        
}
