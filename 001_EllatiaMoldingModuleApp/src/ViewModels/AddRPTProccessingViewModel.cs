/*
 * Drives the data-entry form for a single pipe-processing QC report. Shell query parameters supply
 * the ids of the shift, line item, job card, pipe, mold tally and, optionally, an existing report,
 * and several of their setters start DataStore reads that fill related fields. LoadItemId copies a
 * stored RPTProcessingQC into the bindable properties, and Save copies them back onto a record
 * keyed by the view model's Id, so the two must stay field-for-field in step. Up to two
 * anchor-profile photos can be captured, shrunk, written to app storage and linked to the report.
 * A SignalR hub connection triggers App.DC.Sync2 whenever a message arrives, and the save commands
 * post photos, sync and ping the hub only while that connection is up.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using Ellatia.MoldingModule.App.Models;
using System.Linq;
using Ellatia.MoldingModule.App.Services;
using System.IO;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using Ellatia.MoldingModule.App.Views;
using Microsoft.AspNetCore.SignalR.Client;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Each attribute has Shell copy the query-string value of the same name into the matching
    /// property. Because the ShiftId, PipeId, MoldTallyId and RptId setters start asynchronous
    /// loads, navigating here begins several DataStore reads that nobody awaits.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    [QueryProperty(nameof(LineItemId), nameof(LineItemId))]
    [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
    [QueryProperty(nameof(ODId), nameof(ODId))]
    [QueryProperty(nameof(WTId), nameof(WTId))]
    [QueryProperty(nameof(ColorBand), nameof(ColorBand))]
    [QueryProperty(nameof(PipeId), nameof(PipeId))]
    [QueryProperty(nameof(PipeNo), nameof(PipeNo))]
    [QueryProperty(nameof(MoldTallyId), nameof(MoldTallyId))]
    
    [QueryProperty(nameof(RptId), nameof(RptId))]
    public class AddRPTProccessingViewModel : BaseViewModel
    {
        /// <summary>
        /// Built once in the constructor and kept for the view model's lifetime. connect starts it
        /// only from the Disconnected state, and the save commands check its State before they post
        /// photos, sync or invoke the hub.
        /// </summary>
        private HubConnection connection;
        /// <summary>
        /// Filled by Load. Entries are added only when no item with the same Id is already present,
        /// so calling Load again does not duplicate rows.
        /// </summary>
        public ObservableCollection<StatusOfPipe> StatusOfPipeList { get; set; }
        public ObservableCollection<StatusOfRepair> StatusOfRepairList { get; set; }

        /// <summary>
        /// Slot 1 pairs with BlastAnchorProfilePicture and slot 2 with
        /// BlastAnchorProfilePictureOther. When a slot is non-null, Save takes the record's picture
        /// id from the photo itself.
        /// </summary>
        private InboundPhoto profilePhoto1;
        private InboundPhoto profilePhoto2;

        public InboundPhoto ProfilePhoto1
        {
            get => profilePhoto1;
            set
            {
                SetProperty(ref profilePhoto1, value);
            }
        }
        public InboundPhoto ProfilePhoto2
        {
            get => profilePhoto2;
            set
            {
                SetProperty(ref profilePhoto2, value);
            }
        }
        /// <summary>
        /// Defaults to "Temperature" in the constructor and becomes "Status" after OnSaveRepair.
        /// Every assignment also broadcasts updateUI.
        /// </summary>
        private string mode;
        private string pipeNo;
        private string rptId;
        private string pipeId;
        /// <summary>
        /// Loaded asynchronously by the PipeId setter. Save reads its coating thicknesses and
        /// grade, so it has to be loaded before any save runs.
        /// </summary>
        private Pipe selectedPipe;
        /// <summary>
        /// Loaded asynchronously by the MoldTallyId setter.
        /// </summary>
        private MoldTally selectedMold;
        private string shiftId;
        private string lineItemId;
        private string jobCardId;
        private string oDId;
        private string wTId;
        private string colorBand;
        /// <summary>
        /// Filled by loadShiftData, and this is the value Save writes to the record's JobCardNo. It
        /// is separate from jobCardNo below, which only LoadItemId fills.
        /// </summary>
        private string jobcardNo;
        private string customer;
        /// <summary>
        /// Holds the local file path of the last captured image, or null after a cancelled capture.
        /// The capture log message reads it.
        /// </summary>
        private string PhotoPath;

        private bool _isConnected;
        /// <summary>
        /// Refreshed after each start attempt and reconnect, so bindings can show the hub status.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set { SetProperty(ref _isConnected, value); }
        }
        /// <summary>
        /// Recomputed on every read; it raises no change notification.
        /// </summary>
        public DateTime ToDay => System.DateTime.Now;

        private InboundPhoto inboundPhoto;


        /// <summary>
        /// Key of the report being edited. It starts as a fresh GUID for a new report and is
        /// replaced by the stored record's Id in LoadItemId, so later saves update that record
        /// instead of creating another. It also becomes the RPTId on photos and is passed in the
        /// review-page navigation.
        /// </summary>
        private Guid Id;
        private Guid id;
        private Guid? jobCardLineItemId = null;
        private string moldTallyId;
        /// <summary>
        /// Stays null until a stored report is loaded. In that case Save stamps the current time.
        /// </summary>
        private DateTime? date = null;
        private string jobCardNo;
        private string thickness;
        private string pipeSize;
        private string wallSize;
        private string grade;
        private string manufacture;
        private string productType;
        private string pipeNumber;
        private decimal? rHPercent;
        private decimal? dewPoint;
        private string coatingType;
        private decimal? plant3FBEMillageMin;
        private decimal? plant3FBEMillageMax;
        private bool? surfaceAbarsion;
        private decimal? holidayVoltage;
        private decimal? holidays;
        private string typeOfRepairs;
        private decimal? anchorProfile;
        private Guid? blastAnchorProfilePicture;
        private decimal? anchorProfileOther;
        private Guid? blastAnchorProfilePictureOther;
        private bool? passVisual;
        private decimal? fBEMillageAfterMin;
        private decimal? fBEMillageAfterMax;
        private bool? statusOfPipe;
        private string resinBatchNo;
        private decimal? resinDayTankTemp;
        private decimal? resinDayTankWeightBeforeInjection;
        private decimal? resinDayTankWeightAfterInjection;
        private string catalystBatchNo;
        private decimal? catalystDayTankTemp;
        private decimal? catalystDayTankWeightBeforeInjection;
        private decimal? catalystDayTankWeightAfterInjection;
        private decimal? mixingRatioResin;
        private decimal? mixingRatioCatalyst;
        private DateTime? timeInMold;
        private decimal? pipeTempInjectionEnd;
        private decimal? moldTempInjectionEnd;
        private decimal? pipeTempNonInjectionEnd;
        private decimal? moldTempNonInjectionEnd;
        private DateTime? injectionStartTime;
        /// <summary>
        /// The record keeps only total seconds. These two fields hold the value split into minutes
        /// and seconds for editing.
        /// </summary>
        private decimal? timetoInjectMin;
        private decimal? timetoInjectSec;
        private decimal? timePipeoutofMold;
        private decimal? prismPeakExothermTimeMin;
        private decimal? prismPeakExothermTimeSec;
        private decimal? prismPeakExothermTemperature;
        private bool? damagetoInsulation;
        private bool moldClean;
        private bool? moldReleaseUsed;
        /// <summary>
        /// Non-nullable, so a value never entered is saved as 0 rather than null.
        /// </summary>
        private decimal injectionEndTemp;
        private decimal nonInjectionEndTemp;
        private decimal? oDThickness1;
        private decimal? oDThickness2;
        private decimal? oDThickness3;
        private decimal? oDThickness4;
        private decimal? oDThickness5;
        private decimal? eccentricityLocationInjectionEnd12;
        private decimal? eccentricityLocationInjectionEnd3;
        private decimal? eccentricityLocationInjectionEnd6;
        private decimal? eccentricityLocationInjectionEnd9;
        private decimal? eccentricityLocation6NonInjectionEnd12;
        private decimal? eccentricityLocation6NonInjectionEnd3;
        private decimal? eccentricityLocation6NonInjectionEnd6;
        private decimal? eccentricityLocation6NonInjectionEnd9;
        private decimal? chamferAngleInjectionEnd;
        private decimal? chamferAngleNonInjectionEnd;
        private decimal? insulCutbackInjectionEnd;
        private decimal? insulCutbackNonInjectionEnd;
        private string shoreD5Locations;
        private string coatingVisualInspection;
        private string repairStatus;
        private string locationofRepairs1;
        private string locationofRepairs2;
        private bool? accepted;
        private decimal? profilometerReadingInjectionEnd;
        private decimal? profilometerReadingNonInjectionEnd;
        private string comments;
        private string techName;
        private decimal? emptyMoldMeasurement;
        private decimal? pipeinMoldMeasurement;
        private decimal? filledMoldMeasurement;

        /// <summary>
        /// Wires up the commands and the hub connection but does not connect. OnAppearing does
        /// that.
        /// </summary>
        public AddRPTProccessingViewModel()
        {
            this.Id = Guid.NewGuid();
            // Mode is always null at this point, so this always sets "Temperature", and through
            // the setter it also sends updateUI during construction.
            if (string.IsNullOrEmpty(this.Mode)) this.Mode = "Temperature";
            StatusOfRepairList = new ObservableCollection<StatusOfRepair>();
            StatusOfPipeList = new ObservableCollection<StatusOfPipe>();
            SaveCommand = new Command(OnSave, ValidateSave);
            SaveRepairCommand = new Command(OnSaveRepair, ValidateSaveRepair);
            CancelCommand = new Command(OnCancel);
            TakePhoto1Command = new Command(TakeProfilePhoto1);
            TakePhoto2Command = new Command(TakeProfilePhoto2);
            EditPhotoCommand = new Command<InboundPhoto>(EditPhoto);
            SaveCompleteCommand = new Command(OnSaveComplete, ValidateSaveComplete);
            // Any property change re-queries SaveCommand's CanExecute. ValidateSave always returns
            // true, so the button stays enabled.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
            // The hub URL is built from DataConnection.host. WithAutomaticReconnect makes the
            // client retry on its own after a dropped link before Closed is raised.
            connection = new HubConnectionBuilder().WithUrl($"{DataConnection.host}/hubs/sync").WithAutomaticReconnect().Build();
            // Runs after an automatic reconnect succeeds and refreshes the status flag.
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            // Closed is raised once automatic reconnection gives up or the connection stops. The
            // handler waits a random whole number of seconds, since Next(0, 5) yields 0 to 4, then
            // restarts. A draw of 3, for example, waits 3000 ms.
            connection.Closed += async (error) =>
            {
                // This only ever sets IsConnected to true; it never clears it before the restart.
                if (connection.State == HubConnectionState.Connected) IsConnected = true;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // set up SignalR hub connection
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {

                _ = Task.Run(async () =>
                {

                    await App.DC.Sync2();
                });
            });
        }


        /// <summary>
        /// Declared async void, so callers cannot await it. It only attempts a start when the
        /// connection is Disconnected, and any exception from StartAsync is caught and dropped,
        /// which leaves IsConnected unchanged.
        /// </summary>
        private async void connect()
        {
            // connect to the real-time hub     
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
        /// Called by the page as it appears. Neither connect nor Load is awaited, so the page can
        /// show before the lists are filled or the hub is connected.
        /// </summary>
        public void OnAppearing()
        {

            connect();
            Load();
        }

        /// <summary>
        /// Merges the store's pipe-status and repair-status lookups into the bound collections by
        /// Id. Entries already present are neither replaced nor removed.
        /// </summary>
        public async Task Load()
        {

            foreach (var item in await DataStore.GetStatusOfPipesAsync())
            {
                if (StatusOfPipeList.Count(en => en.Id == item.Id) == 0)
                    StatusOfPipeList.Add(item);
            }

            foreach (var item in await DataStore.GetStatusOfRepairsAsync())
            {
                if (StatusOfRepairList.Count(en => en.Id == item.Id) == 0)
                    StatusOfRepairList.Add(item);
            }
        }

        /// <summary>
        /// Triggered by the RptId setter. If no record matches, every property keeps its current
        /// value and Id stays the freshly generated GUID.
        /// </summary>
        public async void LoadItemId(Guid itemid)
        {
            // Seconds per minute, used to split the stored total-second durations.
            var min = 60;
            var pf =  await DataStore.GetRPTProcessingQC(itemid.ToString());
            if (pf != null)
            {
                // Adopting the stored Id makes the next Save overwrite this record instead of
                // adding a new one.
                this.Id = pf.Id;
                // Assigning ShiftId, MoldTallyId and PipeId through their setters starts
                // loadShiftData, LoadSelectedMold and LoadSelectedPipe. Both this method and
                // loadShiftData assign Customer, so whichever finishes last wins.
                this.JobCardId = pf.JobCardId.ToString();
                this.LineItemId = pf.JobCardLineItemId.ToString();
                this.ShiftId = pf.ShiftId.ToString();
                this.MoldTallyId = pf.MoldTallyId.ToString();
                this.PipeId = pf.PipeId.ToString();
                // Date and InjectionStartTime are converted to the device's local time. TimeInMold
                // instead takes the clock time in the stored offset.
                this.Date = pf.Date?.LocalDateTime;

                this.JobCardNo = pf.JobCardNo;
                this.Customer = pf.Customer;
                this.Thickness = pf.Thickness;
                this.PipeSize = pf.PipeSize;
                this.WallSize = pf.WallSize;
                this.Grade = pf.Grade;
                this.Manufacture = pf.Manufacture;
                this.ProductType = pf.ProductType;
                // The record's PipeNumber is loaded into PipeNo, which is the property Save writes
                // back.
                this.PipeNo = pf.PipeNumber;
                this.RHPrecent = pf.RHPercent;
                this.DewPoint = pf.DewPoint;
                this.CoatingType = pf.CoatingType;
                this.Plant3FBEMillageMin = pf.Plant3FBEMillageMin;
                this.Plant3FBEMillageMax = pf.Plant3FBEMillageMax;
                this.SurfaceAbarsion = pf.SurfaceAbarsion;
                this.Holidays = pf.Holidays;
                this.HolidayVoltage = pf.HolidayVoltage;
                this.TypeOfRepairs = pf.TypeOfRepairs;
                this.AnchorProfile = pf.AnchorProfile;
                this.BlastAnchorProfilePicture = pf.BlastAnchorProfilePicture;
                // Fetches the photo by its stored id so the first slot shows the saved image.
                if (pf.BlastAnchorProfilePicture != null)
                {
                    var t = pf.BlastAnchorProfilePicture.Value.ToString();
                    ProfilePhoto1 = await DataStore.GetInboundPhotoAsync(t);
                }
                this.AnchorProfileOther = pf.AnchorProfileOther;
                this.BlastAnchorProfilePictureOther = pf.BlastAnchorProfilePictureOther;
                // The same lookup for the second anchor-profile photo slot.
                if (pf.BlastAnchorProfilePictureOther != null)
                {
                    var t = pf.BlastAnchorProfilePictureOther.Value.ToString();
                    ProfilePhoto2 = await DataStore.GetInboundPhotoAsync(t);
                }
                this.PassVisual = pf.PassVisual;
                this.FBEMillageAfterMin = pf.FBEMillageAfterMin;
                this.FBEMillageAfterMax = pf.FBEMillageAfterMax;
                this.StatusOfPipe = pf.StatusOfPipe;
                this.ResinBatchNo = pf.ResinBatchNo;
                this.ResinDayTankTemp = pf.ResinDayTankTemp;
                this.ResinDayTankWeightBeforeInjection = pf.ResinDayTankWeightBeforeInjection;
                this.ResinDayTankWeightAfterInjection = pf.ResinDayTankWeightAfterInjection;
                this.CatalystBatchNo = pf.CatalystBatchNo;
                this.CatalystDayTankTemp = pf.CatalystDayTankTemp;
                this.CatalystDayTankWeightBeforeInjection = pf.CatalystDayTankWeightBeforeInjection;
                this.CatalystDayTankWeightAfterInjection = pf.CatalystDayTankWeightAfterInjection;
                this.MixingRatioResin = pf.MixingRatioResin;
                this.MixingRatioCatalyst = pf.MixingRatioCatalyst;
                this.TimeInMold = pf.TimeInMold?.DateTime;
                this.PipeTempInjectionEnd = pf.PipeTempInjectionEnd;
                this.MoldTempInjectionEnd = pf.MoldTempInjectionEnd;
                this.PipeTempNonInjectionEnd = pf.PipeTempNonInjectionEnd;
                this.MoldTempNonInjectionEnd = pf.MoldTempNonInjectionEnd;
                this.InjectionStartTime = pf.InjectionStartTime?.LocalDateTime;


                // Splits total seconds into whole minutes and a remainder. For 135, Floor(135 /
                // 60) gives 2 and 135 % 60 gives 15. Convert.ToInt32 rounds rather than truncates,
                // so a fractional total is rounded before the modulo.
                if (pf.TimetoInject != null)
                {
                    this.TimeToInjectMin = Math.Floor((decimal)(pf.TimetoInject / min));
                    this.TimeToInjectSec = Convert.ToInt32(pf.TimetoInject) % min;
                }
                this.TimePipeoutofMold = pf.TimePipeoutofMold;

                // Same split for the exotherm time. For 90, this gives 1 minute and 30 seconds.
                if (pf.PrismPeakExothermTime != null)
                {
                    this.PrismPeakExothermTimeMin = Math.Floor((decimal)(pf.PrismPeakExothermTime / min));
                    this.PrismPeakExothermTimeSec = Convert.ToInt32(pf.PrismPeakExothermTime) % min;
                }
                this.PrismPeakExothermTemperature = pf.PrismPeakExothermTemperature;
                this.DamagetoInsulation = pf.DamagetoInsulation;
                this.MoldClean = pf.MoldClean;
                this.MoldReleaseUsed = pf.MoldReleaseUsed;
                this.InjectionEndTemp = pf.InjectionEndTemp;
                this.NonInjectionEndTemp = pf.NonInjectionEndTemp;
                this.ODThickness1 = pf.ODThickness1;
                this.ODThickness2 = pf.ODThickness2;
                this.ODThickness3 = pf.ODThickness3;
                this.ODThickness4 = pf.ODThickness4;
                this.ODThickness5 = pf.ODThickness5;
                this.EccentricityLocationInjectionEnd12 = pf.EccentricityLocationInjectionEnd12;
                this.EccentricityLocationInjectionEnd3 = pf.EccentricityLocationInjectionEnd3;
                this.EccentricityLocationInjectionEnd6 = pf.EccentricityLocationInjectionEnd6;
                this.EccentricityLocationInjectionEnd9 = pf.EccentricityLocationInjectionEnd9;
                this.EccentricityLocation6NonInjectionEnd12 = pf.EccentricityLocation6NonInjectionEnd12;
                this.EccentricityLocation6NonInjectionEnd3 = pf.EccentricityLocation6NonInjectionEnd3;
                this.EccentricityLocation6NonInjectionEnd6 = pf.EccentricityLocation6NonInjectionEnd6;
                this.EccentricityLocation6NonInjectionEnd9 = pf.EccentricityLocation6NonInjectionEnd9;
                this.PipeinMoldMeasurement = pf.PipeinMoldMeasurement;
                this.EmptyMoldMeasurement = pf.EmptyMoldMeasurement;
                this.FilledMoldMeasurement = pf.FilledMoldMeasurement;
                this.ChamferAngleInjectionEnd = pf.ChamferAngleInjectionEnd;
                this.ChamferAngleNonInjectionEnd = pf.ChamferAngleNonInjectionEnd;
                this.InsulCutbackInjectionEnd = pf.InsulCutbackInjectionEnd;
                this.InsulCutbackNonInjectionEnd = pf.InsulCutbackNonInjectionEnd;
                this.ShoreD5Locations = pf.ShoreD5Locations;
                this.CoatingVisualInspection = pf.CoatingVisualInspection;
                this.RepairStatus = pf.RepairStatus;
                this.LocationofRepairs1 = pf.LocationofRepairs1;
                this.LocationofRepairs2 = pf.LocationofRepairs2;
                this.Accepted = pf.Accepted;
                this.ProfilometerReadingInjectionEnd = pf.ProfilometerReadingInjectionEnd;
                this.ProfilometerReadingNonInjectionEnd = pf.ProfilometerReadingNonInjectionEnd;
                this.Comments = pf.Comments;


            }

            var pic = await DataStore.GetInboundPhotosAsync(this.RptId ?? "", "RptAnchor");
        }

        /// <summary>
        /// Fire-and-forget load of the mold tally. Nothing waits for selectedMold to be set.
        /// </summary>
        public async void LoadSelectedMold(string val)
        {
            selectedMold = await DataStore.GetMoldItemAsync(val);
        }
        /// <summary>
        /// Fire-and-forget load of the pipe that Save later reads through selectedPipe.
        /// </summary>
        public async void LoadSelectedPipe(string val)
        {
            selectedPipe = await DataStore.GetPipeAsync(val);
        }

        /// <summary>
        /// Walks shift, then line item, then job card, each lookup using the previous result. If
        /// any step fails, for example because the shift is not found, the exception is swallowed
        /// and every later field stays unset.
        /// </summary>
        public async void loadShiftData(string shiftId)
        {
            try
            {
                Shift = await DataStore.GetShiftAsync(shiftId);
                var line = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                // These assign backing fields directly, so LineItemId and JobCardId raise no
                // PropertyChanged here. ODId, WTId and ColorBand go through setters that also
                // refresh Description.
                lineItemId = line.Id.ToString();
                jobCardId = line.JobCardId.ToString();
                ODId = line.PipeODId;
                WTId = line.PipeWTId;
                ColorBand = line.Color;
                var jbc = await DataStore.GetJobcardAsync(jobCardId);
                JobcardNo = jbc.JobCardNo;
                Customer = jbc.Customer;
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Also raises Description, which is composed from this value.
        /// </summary>
        public string ODId
        {
            get => oDId;
            set
            {
                SetProperty(ref oDId, value);
                OnPropertyChanged("Description");
            }
        }
        public string WTId
        {
            get => wTId;
            set
            {
                SetProperty(ref wTId, value);
                OnPropertyChanged("Description");
            }
        }
        public string ColorBand
        {
            get => colorBand;
            set
            {
                SetProperty(ref colorBand, value);
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Computed on read. ODId "12", WTId "0.5" and ColorBand "Red" give "12 OD x 0.5
        /// Colorband: Red", and a null part is rendered as an empty string.
        /// </summary>
        public string Description
        {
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

        /// <summary>
        /// Every assignment sends updateUI through MessagingCenter, even when the value does not
        /// change, so subscribers can rebuild the visible section.
        /// </summary>
        public string Mode
        {
            get => mode;
            set
            {
                SetProperty(ref mode, value);
                MessagingCenter.Send<Object>(this, "updateUI");
            }
        }

        public string Customer
        {
            get => customer;
            set
            {
                SetProperty(ref customer, value);
            }
        }

        public RPTProcessingQC ili { get; set; }
        public Shift Shift { get; set; }

        public string PipeNo
        {
            get => pipeNo;
            set
            {
                SetProperty(ref pipeNo, value);
            }
        }
        /// <summary>
        /// Parses the value straight into a GUID to load the stored report. A null value throws
        /// ArgumentNullException, and a non-GUID string throws FormatException inside the setter.
        /// </summary>
        public string RptId
        {
            get => rptId;
            set
            {
                SetProperty(ref rptId, value);
                LoadItemId(new Guid(value));
            }
        }

        /// <summary>
        /// Loads the selected pipe. LoadPhotoAsync and Save both parse this value as a GUID.
        /// </summary>
        public string PipeId
        {
            get => pipeId;
            set
            {
                SetProperty(ref pipeId, value);
                LoadSelectedPipe(value);
            }
        }
        /// <summary>
        /// Starts loadShiftData, which fills the line item, job card, size, color band, job card
        /// number and customer.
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
        /// <summary>
        /// Save parses this as a GUID, so it must hold a valid id before any save.
        /// </summary>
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

        public InboundPhoto InboundPhoto
        {
            get => inboundPhoto;
            set
            {
                SetProperty(ref inboundPhoto, value);
            }
        }



        public Command SaveCommand { get; }
        public Command SaveRepairCommand { get; }
        public Command SaveCompleteCommand { get; }
        public Command CancelCommand { get; }
        public Command TakePhoto1Command { get; set; }
        public Command TakePhoto2Command { get; set; }
        public Command IncreaseHolidayCommand { get; set; }
        public Command DecreaseHolidayCommand { get; set; }
        public Command TakeRepairPhotoCommand { get; set; }

        public Command<InboundPhoto> EditPhotoCommand { get; set; }

        /// <summary>
        /// TakePhoto is async void, so this returns at once and the capture runs on its own.
        /// </summary>
        public async void TakeProfilePhoto1()
        {
            TakePhoto(1);
        }

        public async void TakeProfilePhoto2()
        {
            TakePhoto(2);
        }


        /// <summary>
        /// Profile 1 fills the first photo slot and any other value fills the second. A cancelled
        /// capture yields null, which LoadPhotoAsync handles. Unsupported-feature and permission
        /// errors are silently ignored, and any other error is only logged.
        /// </summary>
        public async void TakePhoto(int profile)
        {
            try
            {
                var photo = await MediaPicker.CapturePhotoAsync();
                await LoadPhotoAsync(photo, profile);
                Console.WriteLine($"CapturePhotoAsync COMPLETED: {PhotoPath}");
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature is not supported on the device
            }
            catch (PermissionException pEx)
            {
                // Permissions not granted
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
            }
        }

        /// <summary>
        /// Buffers the whole stream in memory, then passes the bytes through the platform's
        /// IImageResizerService, resizing first and compressing the result. The service comes from
        /// DependencyService, so each platform must register an implementation.
        /// </summary>
        protected byte[] CompressImage(Stream stream)
        {

            byte[] bytes;

            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }

            var service = DependencyService.Get<IImageResizerService>();

            var resized = service.ResizeImage(
                    bytes, 0.5f);
            return service.CompressImage(
                    resized, 50);

        }
        /// <summary>
        /// Persists a captured image and turns it into the photo record for one slot. A null photo
        /// means the user cancelled, so the path is cleared and nothing is stored.
        /// </summary>
        async Task LoadPhotoAsync(FileResult photo, int profile)
        {

            // canceled
            if (photo == null)
            {
                PhotoPath = null;
                return;
            }
            // save the file into local storage
            var newFile = Path.Combine(FileSystem.AppDataDirectory, photo.FileName);

            using (var stream = await photo.OpenReadAsync())
            {
                var bytes = CompressImage(stream);
                File.WriteAllBytes(newFile, bytes);
            }

            PhotoPath = newFile;

            // Parsing PipeId and MoldTallyId throws if either is missing or malformed. The photo
            // is tied to the mold tally through RecordId and to this report through RPTId, and its
            // Remarks carries the slot number, for example "Anchor (Report) 2".
            var ph = new InboundPhoto
            {
                Id = Guid.NewGuid(),
                isDirty = true,
                CreatedBy = App.UserId,
                UpdatedBy = App.UserId,
                CreatedOn = DateTime.Now,
                UpdatedOn = DateTime.Now,
                localPath = newFile,
                PipeId = new Guid(PipeId),
                RecordId = new Guid(MoldTallyId),
                RPTId = this.Id,
                Remarks = "Anchor (Report) " + profile.ToString(),
                PhotoType = "RptAnchor"
            };
            // Only profile 1 targets the first slot; every other value lands in the second.
            if (profile == 1)
            {
                ProfilePhoto1 = ph;
                BlastAnchorProfilePicture = ph.Id;
            }
            else
            {
                ProfilePhoto2 = ph;
                BlastAnchorProfilePictureOther = ph.Id;
            }
            // The photo is stored, then the whole report is saved so the new picture id reaches
            // the record at once. Save stores both photos again with RPTId set.
            await DataStore.AddInboundPhotoAsync(ph);
            await this.Save();
        }

        /// <summary>
        /// Offers the comma-separated "PhotoList" setting as action-sheet buttons, so "Front,Back"
        /// shows two choices. A choice other than "Cancel" is written to the bound photo and to a
        /// freshly read stored copy.
        /// </summary>
        public async Task EditPhotoDescription(InboundPhoto bindingContext)
        {
            var list = await DataStore.GetStringSV("PhotoList");
            var action =
            await Shell.Current.DisplayActionSheet(
                    "Photo Type?", "Cancel",
                     null, list.Split(','));
            if (action != "Cancel")
            {
                bindingContext.Remarks = action;
                var ph = await DataStore.GetInboundPhotoAsync(bindingContext.Id.ToString() ?? "");
                ph.Remarks = action;
                await DataStore.AddInboundPhotoAsync(ph);
                // A photo whose Id matches slot 1 replaces ProfilePhoto1; any other photo replaces
                // ProfilePhoto2.
                if (bindingContext.Id == ProfilePhoto1.Id)
                    ProfilePhoto1 = ph;
                else
                    ProfilePhoto2 = ph;
            }
        }

        /// <summary>
        /// Leaves without saving; any unsaved edits on the form are dropped.
        /// </summary>
        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Always saves locally first. Posting photos, syncing, pinging the hub and the review
        /// prompt happen only while the hub is connected.
        /// </summary>
        private async void OnSave()
        {

            await Save();
            if (connection.State == HubConnectionState.Connected)
            {
                await App.DC.PostPhotos();
                await App.DC.Sync2();
                // Calls the hub's Send method. Hub messages reaching this view model as
                // ReceiveMessage start a Sync2.
                await connection.InvokeAsync("Send", "hi");
                if (await Shell.Current.DisplayAlert("Done?", "Are you ready to review and sign the report", "Yes", "No"))
                {
                    // Passes this report's Id and a fixed report type to the review-and-sign page.
                    var nextPage = $"ReviewAndSignQCReport?RPTId={this.Id}&RPTType=QC Pipe Processing Report";
                    await Shell.Current.GoToAsync(nextPage);
                }
            }
        }

        /// <summary>
        /// Maps every editable property onto the stored record, or onto a new one when no record
        /// matches RptId, then stores it as dirty. It needs valid GUID strings for all five ids and
        /// a loaded selectedPipe, and it throws before storing anything if any of them is missing.
        /// </summary>
        private async Task Save()
        {
            var min = 60;
            var pf = await DataStore.GetRPTProcessingQC(RptId ?? "");
            if (pf == null)
                pf = new RPTProcessingQC();

            // Forcing the key to this.Id keeps a new record's id the same as the one already given
            // to its photos.
            pf.Id = this.Id;

            pf.JobCardId = new Guid(this.JobCardId);
            pf.JobCardLineItemId = new Guid(this.LineItemId);
            pf.ShiftId = new Guid(this.ShiftId);
            pf.MoldTallyId = new Guid(this.MoldTallyId);
            pf.PipeId = new Guid(pipeId);

            // Falls back to the time of this save when no date was loaded.
            pf.Date = this.Date ?? System.DateTime.Now;
            pf.JobCardNo = this.JobcardNo;
            pf.Customer = this.Customer;
            // Combines the pipe's coating range into one string. A minimum of 12 and a maximum of
            // 20 give "12-20".
            pf.Thickness = selectedPipe.MinCoatingThickness.ToString() + "-" + selectedPipe.MaxCoatingThickness.ToString();
            pf.PipeSize = ODId;
            pf.WallSize = WTId;
            pf.Grade = selectedPipe.PipeGradeId;
            // Manufacture and ProductType are written as empty strings on every save, whatever was
            // loaded.
            pf.Manufacture = "";
            pf.ProductType = "";
            pf.PipeNumber = PipeNo;
            pf.RHPercent = RHPrecent;
            pf.DewPoint = DewPoint;
            pf.CoatingType = CoatingType;
            pf.Plant3FBEMillageMin = Plant3FBEMillageMin;
            pf.Plant3FBEMillageMax = Plant3FBEMillageMax;
            pf.SurfaceAbarsion = SurfaceAbarsion;
            pf.Holidays = Holidays;
            pf.HolidayVoltage = HolidayVoltage;
            pf.TypeOfRepairs = TypeOfRepairs;
            pf.AnchorProfile = AnchorProfile;
            // When a photo slot is filled, the record takes its id, and the photo is re-stored as
            // dirty with RPTId pointing at this report. With an empty slot, the record keeps
            // whatever picture id it already had.
            if (this.ProfilePhoto1 != null)
            {
                pf.BlastAnchorProfilePicture = ProfilePhoto1.Id;

                ProfilePhoto1.RPTId = Id;
                ProfilePhoto1.isDirty = true;
                await DataStore.AddInboundPhotoAsync(ProfilePhoto1);
            }
            pf.AnchorProfileOther = AnchorProfileOther;
            if (this.ProfilePhoto2 != null)
            {

                pf.BlastAnchorProfilePictureOther = ProfilePhoto2.Id;
                ProfilePhoto2.RPTId = Id;
                ProfilePhoto2.isDirty = true;
                await DataStore.AddInboundPhotoAsync(ProfilePhoto2);
            }
            pf.PassVisual = PassVisual;
            pf.FBEMillageAfterMin = FBEMillageAfterMin;
            pf.FBEMillageAfterMax = FBEMillageAfterMax;
            pf.StatusOfPipe = StatusOfPipe;
            pf.ResinBatchNo = ResinBatchNo;
            pf.ResinDayTankTemp = ResinDayTankTemp;
            pf.ResinDayTankWeightBeforeInjection = ResinDayTankWeightBeforeInjection;
            pf.ResinDayTankWeightAfterInjection = ResinDayTankWeightAfterInjection;
            pf.CatalystBatchNo = CatalystBatchNo;
            pf.CatalystDayTankTemp = CatalystDayTankTemp;
            pf.CatalystDayTankWeightBeforeInjection = CatalystDayTankWeightBeforeInjection;
            pf.CatalystDayTankWeightAfterInjection = CatalystDayTankWeightAfterInjection;
            pf.MixingRatioResin = MixingRatioResin;
            pf.MixingRatioCatalyst = MixingRatioCatalyst;
            pf.TimeInMold = TimeInMold;
            pf.PipeTempInjectionEnd = PipeTempInjectionEnd;
            pf.MoldTempInjectionEnd = MoldTempInjectionEnd;
            pf.PipeTempNonInjectionEnd = PipeTempNonInjectionEnd;
            pf.MoldTempNonInjectionEnd = MoldTempNonInjectionEnd;
            pf.InjectionStartTime = InjectionStartTime;
            // Recombines minutes and seconds into total seconds, so 2 and 15 give 135. If either
            // part is null, the lifted arithmetic leaves the total null. Seconds are not clamped,
            // so 1 minute and 90 seconds give 150.
            pf.TimetoInject = TimeToInjectMin * min + TimeToInjectSec;
            pf.TimePipeoutofMold = TimePipeoutofMold;
            pf.PrismPeakExothermTime = PrismPeakExothermTimeMin * min + PrismPeakExothermTimeSec;
            pf.PrismPeakExothermTemperature = PrismPeakExothermTemperature;
            pf.DamagetoInsulation = DamagetoInsulation;
            pf.MoldClean = MoldClean;
            pf.MoldReleaseUsed = MoldReleaseUsed;
            pf.InjectionEndTemp = InjectionEndTemp;
            pf.NonInjectionEndTemp = NonInjectionEndTemp;
            pf.ODThickness1 = ODThickness1;
            pf.ODThickness2 = ODThickness2;
            pf.ODThickness3 = ODThickness3;
            pf.ODThickness4 = ODThickness4;
            pf.ODThickness5 = ODThickness5;
            pf.EccentricityLocationInjectionEnd12 = EccentricityLocationInjectionEnd12;
            pf.EccentricityLocationInjectionEnd3 = EccentricityLocationInjectionEnd3;
            pf.EccentricityLocationInjectionEnd6 = EccentricityLocationInjectionEnd6;
            pf.EccentricityLocationInjectionEnd9 = EccentricityLocationInjectionEnd9;
            pf.EccentricityLocation6NonInjectionEnd12 = EccentricityLocation6NonInjectionEnd12;
            pf.EccentricityLocation6NonInjectionEnd3 = EccentricityLocation6NonInjectionEnd3;
            pf.EccentricityLocation6NonInjectionEnd6 = EccentricityLocation6NonInjectionEnd6;
            pf.EccentricityLocation6NonInjectionEnd9 = EccentricityLocation6NonInjectionEnd9;
            pf.ChamferAngleInjectionEnd = ChamferAngleInjectionEnd;
            pf.ChamferAngleNonInjectionEnd = ChamferAngleNonInjectionEnd;
            pf.InsulCutbackInjectionEnd = InsulCutbackInjectionEnd;
            pf.InsulCutbackNonInjectionEnd = InsulCutbackNonInjectionEnd;
            pf.ShoreD5Locations = ShoreD5Locations;
            pf.CoatingVisualInspection = CoatingVisualInspection;
            pf.RepairStatus = RepairStatus;
            pf.LocationofRepairs1 = LocationofRepairs1;
            pf.LocationofRepairs2 = LocationofRepairs2;
            pf.Accepted = Accepted;
            pf.ProfilometerReadingInjectionEnd = ProfilometerReadingInjectionEnd;
            pf.ProfilometerReadingNonInjectionEnd = ProfilometerReadingNonInjectionEnd;
            pf.Comments = Comments;
            // CreatedOn and CreatedBy are overwritten with the current time and user on every
            // save, just like the Updated fields.
            pf.CreatedOn = DateTime.Now;
            pf.CreatedBy = App.UserId;
            pf.UpdatedOn = DateTime.Now;
            pf.UpdatedBy = App.UserId;
            pf.PipeinMoldMeasurement = PipeinMoldMeasurement;
            pf.EmptyMoldMeasurement = EmptyMoldMeasurement;
            pf.FilledMoldMeasurement = FilledMoldMeasurement;
            // Marked dirty like the photos, and then stored through the same add call used for new
            // and existing records.
            pf.isDirty = true;

            await DataStore.AddRPTProcessingQCAsync(pf);
        }
        /// <summary>
        /// Always true, so SaveCommand is never disabled.
        /// </summary>
        private bool ValidateSave()
        {
            return true;
        }

        /// <summary>
        /// Saves, then re-reads the record by Id, which Save set, and stores it dirty once more.
        /// Syncing happens only when the hub is connected, but the switch to the "Status" mode
        /// happens either way.
        /// </summary>
        private async void OnSaveRepair()
        {
            await Save();
            var pf = await DataStore.GetRPTProcessingQC(Id.ToString());
            pf.isDirty = true;
            await DataStore.AddRPTProcessingQCAsync(pf);
            if (connection.State == HubConnectionState.Connected)
            {
                await App.DC.PostPhotos();
                await App.DC.Sync2();
                await connection.InvokeAsync("Send", "hi");
            }
            // The Mode setter already sends updateUI, so the explicit send below makes subscribers
            // receive it twice.
            Mode = "Status";
            MessagingCenter.Send<Object>(this, "updateUI");
        }
        private bool ValidateSaveRepair()
        {
            return true;
        }
        /// <summary>
        /// Same save and optional sync as OnSaveRepair, then always returns to the previous page,
        /// whether or not the sync ran.
        /// </summary>
        private async void OnSaveComplete()
        {
            await Save();
            var pf = await DataStore.GetRPTProcessingQC(Id.ToString());
            pf.isDirty = true;
            await DataStore.AddRPTProcessingQCAsync(pf);
            if (connection.State == HubConnectionState.Connected)
            {
                await App.DC.PostPhotos();
                await App.DC.Sync2();
                await connection.InvokeAsync("Send", "hi");
            }
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }
        /// <summary>
        /// Always true, so the complete command is never disabled.
        /// </summary>
        private bool ValidateSaveComplete()
        {
            return true;
        }

        /// <summary>
        /// Opens the photo editor for the given photo by passing its Id as the PhotoId query value.
        /// Navigation errors are only logged.
        /// </summary>
        public async void EditPhoto(InboundPhoto photo)
        {
            try
            {
                await Shell.Current.GoToAsync($"{nameof(PhotoEditPage)}?PhotoId={photo.Id}");
            }
            catch (System.Exception e)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {e.Message}");
            }
        }
        /// <summary>
        /// Loads the mold tally. LoadPhotoAsync and Save parse this value as a GUID.
        /// </summary>
        public string MoldTallyId
        {
            get => moldTallyId;
            set
            {
                SetProperty(ref moldTallyId, value);
                LoadSelectedMold(value);
            }
        }

        /// <summary>
        /// Nullable so a new report can leave it empty until Save stamps the current time.
        /// </summary>
        public DateTime? Date
        {
            get => date;
            set
            {
                SetProperty(ref date, value);
            }
        }

        /// <summary>
        /// Filled only by LoadItemId. Save writes JobcardNo, the value loaded from the shift's job
        /// card, instead.
        /// </summary>
        public string JobCardNo
        {
            get => jobCardNo;
            set
            {
                SetProperty(ref jobCardNo, value);
            }
        }

        public string Thickness
        {
            get => thickness;
            set
            {
                SetProperty(ref thickness, value);
            }
        }

        public string PipeSize
        {
            get => pipeSize;
            set
            {
                SetProperty(ref pipeSize, value);
            }
        }

        public string WallSize
        {
            get => wallSize;
            set
            {
                SetProperty(ref wallSize, value);
            }
        }

        public string Grade
        {
            get => grade;
            set
            {
                SetProperty(ref grade, value);
            }
        }

        public string Manufacture
        {
            get => manufacture;
            set
            {
                SetProperty(ref manufacture, value);
            }
        }

        public string ProductType
        {
            get => productType;
            set
            {
                SetProperty(ref productType, value);
            }
        }

        public string PipeNumber
        {
            get => pipeNumber;
            set
            {
                SetProperty(ref pipeNumber, value);
            }
        }

        /// <summary>
        /// Mapped to and from the record's RHPercent in LoadItemId and Save.
        /// </summary>
        public decimal? RHPrecent
        {
            get => rHPercent;
            set
            {
                SetProperty(ref rHPercent, value);
            }
        }

        public decimal? DewPoint
        {
            get => dewPoint;
            set
            {
                SetProperty(ref dewPoint, value);
            }
        }

        public string CoatingType
        {
            get => coatingType;
            set
            {
                SetProperty(ref coatingType, value);
            }
        }

        public decimal? Plant3FBEMillageMin
        {
            get => plant3FBEMillageMin;
            set
            {
                SetProperty(ref plant3FBEMillageMin, value);
            }
        }

        public decimal? Plant3FBEMillageMax
        {
            get => plant3FBEMillageMax;
            set
            {
                SetProperty(ref plant3FBEMillageMax, value);
            }
        }

        public bool? SurfaceAbarsion
        {
            get => surfaceAbarsion;
            set
            {
                SetProperty(ref surfaceAbarsion, value);
            }
        }

        public decimal? HolidayVoltage
        {
            get => holidayVoltage;
            set
            {
                SetProperty(ref holidayVoltage, value);
            }
        }

        public decimal? Holidays
        {
            get => holidays;
            set
            {
                SetProperty(ref holidays, value);
            }
        }

        public string TypeOfRepairs
        {
            get => typeOfRepairs;
            set
            {
                SetProperty(ref typeOfRepairs, value);
            }
        }

        public decimal? AnchorProfile
        {
            get => anchorProfile;
            set
            {
                SetProperty(ref anchorProfile, value);
            }
        }

        /// <summary>
        /// Set when a slot-1 photo is captured or a report is loaded. Save takes the record's value
        /// from ProfilePhoto1 rather than from this property.
        /// </summary>
        public Guid? BlastAnchorProfilePicture
        {
            get => blastAnchorProfilePicture;
            set
            {
                SetProperty(ref blastAnchorProfilePicture, value);
            }
        }

        public decimal? AnchorProfileOther
        {
            get => anchorProfileOther;
            set
            {
                SetProperty(ref anchorProfileOther, value);
            }
        }

        /// <summary>
        /// Paired with ProfilePhoto2 in the same way as the first picture id is paired with slot 1.
        /// </summary>
        public Guid? BlastAnchorProfilePictureOther
        {
            get => blastAnchorProfilePictureOther;
            set
            {
                SetProperty(ref blastAnchorProfilePictureOther, value);
            }
        }

        public bool? PassVisual
        {
            get => passVisual;
            set
            {
                SetProperty(ref passVisual, value);
            }
        }

        public decimal? FBEMillageAfterMin
        {
            get => fBEMillageAfterMin;
            set
            {
                SetProperty(ref fBEMillageAfterMin, value);
            }
        }

        public decimal? FBEMillageAfterMax
        {
            get => fBEMillageAfterMax;
            set
            {
                SetProperty(ref fBEMillageAfterMax, value);
            }
        }

        public bool? StatusOfPipe
        {
            get => statusOfPipe;
            set
            {
                SetProperty(ref statusOfPipe, value);
            }
        }

        public string ResinBatchNo
        {
            get => resinBatchNo;
            set
            {
                SetProperty(ref resinBatchNo, value);
            }
        }

        public decimal? ResinDayTankTemp
        {
            get => resinDayTankTemp;
            set
            {
                SetProperty(ref resinDayTankTemp, value);
            }
        }

        public decimal? ResinDayTankWeightBeforeInjection
        {
            get => resinDayTankWeightBeforeInjection;
            set
            {
                SetProperty(ref resinDayTankWeightBeforeInjection, value);
            }
        }

        public decimal? ResinDayTankWeightAfterInjection
        {
            get => resinDayTankWeightAfterInjection;
            set
            {
                SetProperty(ref resinDayTankWeightAfterInjection, value);
            }
        }

        public string CatalystBatchNo
        {
            get => catalystBatchNo;
            set
            {
                SetProperty(ref catalystBatchNo, value);
            }
        }

        public decimal? CatalystDayTankTemp
        {
            get => catalystDayTankTemp;
            set
            {
                SetProperty(ref catalystDayTankTemp, value);
            }
        }

        public decimal? CatalystDayTankWeightBeforeInjection
        {
            get => catalystDayTankWeightBeforeInjection;
            set
            {
                SetProperty(ref catalystDayTankWeightBeforeInjection, value);
            }
        }

        public decimal? CatalystDayTankWeightAfterInjection
        {
            get => catalystDayTankWeightAfterInjection;
            set
            {
                SetProperty(ref catalystDayTankWeightAfterInjection, value);
            }
        }

        public decimal? MixingRatioResin
        {
            get => mixingRatioResin;
            set
            {
                SetProperty(ref mixingRatioResin, value);
            }
        }

        public decimal? MixingRatioCatalyst
        {
            get => mixingRatioCatalyst;
            set
            {
                SetProperty(ref mixingRatioCatalyst, value);
            }
        }

        /// <summary>
        /// Saved through implicit conversion to the record's offset type and read back with
        /// .DateTime, unlike Date and InjectionStartTime, which are read back as local time.
        /// </summary>
        public DateTime? TimeInMold
        {
            get => timeInMold;
            set
            {
                SetProperty(ref timeInMold, value);
            }
        }

        public decimal? PipeTempInjectionEnd
        {
            get => pipeTempInjectionEnd;
            set
            {
                SetProperty(ref pipeTempInjectionEnd, value);
            }
        }

        public decimal? MoldTempInjectionEnd
        {
            get => moldTempInjectionEnd;
            set
            {
                SetProperty(ref moldTempInjectionEnd, value);
            }
        }

        public decimal? PipeTempNonInjectionEnd
        {
            get => pipeTempNonInjectionEnd;
            set
            {
                SetProperty(ref pipeTempNonInjectionEnd, value);
            }
        }

        public decimal? MoldTempNonInjectionEnd
        {
            get => moldTempNonInjectionEnd;
            set
            {
                SetProperty(ref moldTempNonInjectionEnd, value);
            }
        }

        /// <summary>
        /// Read back from the record as local time and saved as entered.
        /// </summary>
        public DateTime? InjectionStartTime
        {
            get => injectionStartTime;
            set
            {
                SetProperty(ref injectionStartTime, value);
            }
        }

        /// <summary>
        /// Whole minutes of the injection time. Load fills it with the floor of total seconds
        /// divided by 60.
        /// </summary>
        public decimal? TimeToInjectMin
        {
            get => timetoInjectMin;
            set
            {
                SetProperty(ref timetoInjectMin, value);
            }
        }

        /// <summary>
        /// Remainder seconds. After a load it lies between 0 and 59, but an edited value is added
        /// unchanged at save.
        /// </summary>
        public decimal? TimeToInjectSec
        {
            get => timetoInjectSec;
            set
            {
                SetProperty(ref timetoInjectSec, value);
            }
        }

        public decimal? TimePipeoutofMold
        {
            get => timePipeoutofMold;
            set
            {
                SetProperty(ref timePipeoutofMold, value);
            }
        }

        /// <summary>
        /// Whole minutes of the exotherm time, recombined with the seconds into one total at save.
        /// </summary>
        public decimal? PrismPeakExothermTimeMin
        {
            get => prismPeakExothermTimeMin;
            set
            {
                SetProperty(ref prismPeakExothermTimeMin, value);
            }
        }

        /// <summary>
        /// Remainder seconds of the exotherm time, added to minutes × 60 at save.
        /// </summary>
        public decimal? PrismPeakExothermTimeSec
        {
            get => prismPeakExothermTimeSec;
            set
            {
                SetProperty(ref prismPeakExothermTimeSec, value);
            }
        }

        public decimal? PrismPeakExothermTemperature
        {
            get => prismPeakExothermTemperature;
            set
            {
                SetProperty(ref prismPeakExothermTemperature, value);
            }
        }

        public bool? DamagetoInsulation
        {
            get => damagetoInsulation;
            set
            {
                SetProperty(ref damagetoInsulation, value);
            }
        }

        /// <summary>
        /// Non-nullable, so an unanswered value is saved as false.
        /// </summary>
        public bool MoldClean
        {
            get => moldClean;
            set
            {
                SetProperty(ref moldClean, value);
            }
        }

        public bool? MoldReleaseUsed
        {
            get => moldReleaseUsed;
            set
            {
                SetProperty(ref moldReleaseUsed, value);
            }
        }

        /// <summary>
        /// Non-nullable like NonInjectionEndTemp, so it defaults to 0.
        /// </summary>
        public decimal InjectionEndTemp
        {
            get => injectionEndTemp;
            set
            {
                SetProperty(ref injectionEndTemp, value);
            }
        }

        public decimal NonInjectionEndTemp
        {
            get => nonInjectionEndTemp;
            set
            {
                SetProperty(ref nonInjectionEndTemp, value);
            }
        }

        /// <summary>
        /// The five OD thickness readings are copied one-to-one between the form and the record in
        /// LoadItemId and Save.
        /// </summary>
        public decimal? ODThickness1
        {
            get => oDThickness1;
            set
            {
                SetProperty(ref oDThickness1, value);
            }
        }

        public decimal? ODThickness2
        {
            get => oDThickness2;
            set
            {
                SetProperty(ref oDThickness2, value);
            }
        }

        public decimal? ODThickness3
        {
            get => oDThickness3;
            set
            {
                SetProperty(ref oDThickness3, value);
            }
        }

        public decimal? ODThickness4
        {
            get => oDThickness4;
            set
            {
                SetProperty(ref oDThickness4, value);
            }
        }

        public decimal? ODThickness5
        {
            get => oDThickness5;
            set
            {
                SetProperty(ref oDThickness5, value);
            }
        }

        /// <summary>
        /// The eight eccentricity readings, four for each pipe end, are copied one-to-one in
        /// LoadItemId and Save.
        /// </summary>
        public decimal? EccentricityLocationInjectionEnd12
        {
            get => eccentricityLocationInjectionEnd12;
            set
            {
                SetProperty(ref eccentricityLocationInjectionEnd12, value);
            }
        }

        public decimal? EccentricityLocationInjectionEnd3
        {
            get => eccentricityLocationInjectionEnd3;
            set
            {
                SetProperty(ref eccentricityLocationInjectionEnd3, value);
            }
        }

        public decimal? EccentricityLocationInjectionEnd6
        {
            get => eccentricityLocationInjectionEnd6;
            set
            {
                SetProperty(ref eccentricityLocationInjectionEnd6, value);
            }
        }

        public decimal? EccentricityLocationInjectionEnd9
        {
            get => eccentricityLocationInjectionEnd9;
            set
            {
                SetProperty(ref eccentricityLocationInjectionEnd9, value);
            }
        }

        public decimal? EccentricityLocation6NonInjectionEnd12
        {
            get => eccentricityLocation6NonInjectionEnd12;
            set
            {
                SetProperty(ref eccentricityLocation6NonInjectionEnd12, value);
            }
        }

        public decimal? EccentricityLocation6NonInjectionEnd3
        {
            get => eccentricityLocation6NonInjectionEnd3;
            set
            {
                SetProperty(ref eccentricityLocation6NonInjectionEnd3, value);
            }
        }

        public decimal? EccentricityLocation6NonInjectionEnd6
        {
            get => eccentricityLocation6NonInjectionEnd6;
            set
            {
                SetProperty(ref eccentricityLocation6NonInjectionEnd6, value);
            }
        }

        public decimal? EccentricityLocation6NonInjectionEnd9
        {
            get => eccentricityLocation6NonInjectionEnd9;
            set
            {
                SetProperty(ref eccentricityLocation6NonInjectionEnd9, value);
            }
        }

        public decimal? ChamferAngleInjectionEnd
        {
            get => chamferAngleInjectionEnd;
            set
            {
                SetProperty(ref chamferAngleInjectionEnd, value);
            }
        }

        public decimal? ChamferAngleNonInjectionEnd
        {
            get => chamferAngleNonInjectionEnd;
            set
            {
                SetProperty(ref chamferAngleNonInjectionEnd, value);
            }
        }

        public decimal? InsulCutbackInjectionEnd
        {
            get => insulCutbackInjectionEnd;
            set
            {
                SetProperty(ref insulCutbackInjectionEnd, value);
            }
        }

        public decimal? InsulCutbackNonInjectionEnd
        {
            get => insulCutbackNonInjectionEnd;
            set
            {
                SetProperty(ref insulCutbackNonInjectionEnd, value);
            }
        }

        public string ShoreD5Locations
        {
            get => shoreD5Locations;
            set
            {
                SetProperty(ref shoreD5Locations, value);
            }
        }

        public string CoatingVisualInspection
        {
            get => coatingVisualInspection;
            set
            {
                SetProperty(ref coatingVisualInspection, value);
            }
        }

        public string RepairStatus
        {
            get => repairStatus;
            set
            {
                SetProperty(ref repairStatus, value);
            }
        }

        public string LocationofRepairs1
        {
            get => locationofRepairs1;
            set
            {
                SetProperty(ref locationofRepairs1, value);
            }
        }

        public string LocationofRepairs2
        {
            get => locationofRepairs2;
            set
            {
                SetProperty(ref locationofRepairs2, value);
            }
        }

        /// <summary>
        /// Nullable so the form can stay unanswered; a null value is saved as null.
        /// </summary>
        public bool? Accepted
        {
            get => accepted;
            set
            {
                SetProperty(ref accepted, value);
            }
        }

        public decimal? ProfilometerReadingInjectionEnd
        {
            get => profilometerReadingInjectionEnd;
            set
            {
                SetProperty(ref profilometerReadingInjectionEnd, value);
            }
        }

        public decimal? ProfilometerReadingNonInjectionEnd
        {
            get => profilometerReadingNonInjectionEnd;
            set
            {
                SetProperty(ref profilometerReadingNonInjectionEnd, value);
            }
        }

        /// <summary>
        /// Free text that is saved exactly as entered.
        /// </summary>
        public string Comments
        {
            get => comments;
            set
            {
                SetProperty(ref comments, value);
            }
        }

        public string TechName
        {
            get => techName;
            set
            {
                SetProperty(ref techName, value);
            }
        }

        /// <summary>
        /// The three mold measurements are restored in LoadItemId and written after the audit
        /// fields in Save.
        /// </summary>
        public decimal? EmptyMoldMeasurement
        {
            get => emptyMoldMeasurement;
            set
            {
                SetProperty(ref emptyMoldMeasurement, value);
            }
        }

        public decimal? PipeinMoldMeasurement
        {
            get => pipeinMoldMeasurement;
            set
            {
                SetProperty(ref pipeinMoldMeasurement, value);
            }
        }

        /// <summary>
        /// Copied to the record's FilledMoldMeasurement on every save.
        /// </summary>
        public decimal? FilledMoldMeasurement
        {
            get => filledMoldMeasurement;
            set
            {
                SetProperty(ref filledMoldMeasurement, value);
            }
        }
    }
}
