/*
 * Drives a pipe outbound inspection screen: it receives identifiers as Shell query parameters,
 * loads the pipe's tally record and shift details from the data store, lets the user edit
 * measurements, maintenance data and photos, and writes them back through Save. Setting InboundId
 * or ShiftId starts loading at once, so those two values shape the whole screen. Measurement and
 * photo actions clear Saved, and LoadItemId and Save set it again. Accept, reject and on-hold
 * choices go through OnSave, which leaves no accept or reject decision in place unless both
 * required outbound photos exist, then syncs and sends a hub message when connected. A SignalR
 * connection started from OnAppearing retries after closing and starts a background sync whenever
 * ReceiveMessage arrives.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using System.Collections.ObjectModel;
using System.IO;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Each attribute maps a Shell navigation query parameter of the same name onto the property.
    /// The InboundId and ShiftId setters start asynchronous loads as soon as Shell assigns them, so
    /// the query values alone are enough to fill the page.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    [QueryProperty(nameof(LineItemId), nameof(LineItemId))]
    [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
    [QueryProperty(nameof(ODId), nameof(ODId))]
    [QueryProperty(nameof(WTId), nameof(WTId))]
    [QueryProperty(nameof(ColorBand), nameof(ColorBand))]
    [QueryProperty(nameof(InboundId), nameof(InboundId))]
    [QueryProperty(nameof(PipeId), nameof(PipeId))]

    [QueryProperty(nameof(PipeNo), nameof(PipeNo))]
    public class UpdatePipeOutboundViewModel : BaseViewModel
    {

        #region SignalR
        /// <summary>
        /// Hub connection used for the sync hub; it is created in the constructor but only started
        /// by connect, which OnAppearing calls.
        /// </summary>
        HubConnection connection;
        private string selectedMaintenanceType;
        private string otherMaintenanceType;

        public ObservableCollection<StatusOfPipe> StatusOfPipeList { get; set; }
        public ObservableCollection<String> MaintenanceTypes { get; set; }

        public ObservableCollection<InboundPhoto> OutboundPhotos { get; }
        public ObservableCollection<InboundPhoto> OutboundRepairPhotos { get; }
        /// <summary>
        /// Backing field for Saved. It is false while edits exist that Save has not yet written.
        /// </summary>
        private bool saved;
        public Command<InboundPhoto> EditPhotoCommand { get; set; }
        #region SignalR
        private bool _isConnected;
        public bool IsConnected
        {
            set => SetProperty(ref _isConnected, value);
            get => _isConnected;
        }
        #endregion


        
        #endregion
        /// <summary>
        /// Builds the picker lists, commands and hub connection. Every step sits inside one try
        /// whose catch does nothing, so a failure part-way leaves later members unset.
        /// </summary>
        public UpdatePipeOutboundViewModel()
        {
            jobcardNo = "";
            coatingODAverage = 0;
            try
            {
                Saved = true;
                IsBusy = false;
                OutboundPhotos = new ObservableCollection<InboundPhoto>();
                OutboundRepairPhotos = new ObservableCollection<InboundPhoto>();

                MaintenanceTypes = new ObservableCollection<String>();
                MaintenanceTypes.Add("Air Void");
                MaintenanceTypes.Add("Chamber Repair");
                MaintenanceTypes.Add("OD Repair");
                MaintenanceTypes.Add("Other");
                // Selects "Air Void" by default. LoadItemId later overwrites this with the stored
                // maintenance type, which may be null.
                SelectedMaintenanceType = MaintenanceTypes[0];

                StatusOfPipeList = new ObservableCollection<StatusOfPipe>();




                SaveCommand = new Command<String>(OnSave);
                CancelCommand = new Command(OnCancel);
                ContinueCommand = new Command(OnContinue);
                TakeOutboundPhotoCommand = new Command(TakeOutboundPhoto);
                TakeOutboundPhotoCommand1 = new Command(TakeOutboundPhoto1);
                TakeOutboundPhotoCommand2 = new Command(TakeOutboundPhoto2);
                TakeRepairPhotoCommand = new Command(TakeRepairPhoto);
                EditPhotoCommand = new Command<InboundPhoto>(EditPhoto);
                // Any property change makes bound controls re-query SaveCommand.CanExecute.
                this.PropertyChanged +=
                        (_, __) => SaveCommand.ChangeCanExecute();


                #region SignalR
                // The hub URL is DataConnection.host followed by "/hubs/sync". Automatic reconnect
                // covers dropped connections, and the Closed handler below handles connections
                // that end.
                connection = new HubConnectionBuilder().WithUrl(DataConnection.host + "/hubs/sync").WithAutomaticReconnect().Build();

                // After an automatic reconnect, IsConnected is refreshed from the real connection
                // state instead of being assumed true.
                connection.Reconnected += async (connectionId) => { IsConnected = connection.State == HubConnectionState.Connected; };
                connection.Closed += async (error) =>
                {

                    if (connection.State == HubConnectionState.Connected)
                    {
                        IsConnected = true;
                    }
                    // Random.Next(0, 5) yields 0 to 4, so the wait before restarting is 0, 1, 2, 3
                    // or 4 seconds. For example, a draw of 3 waits 3000 ms, which spreads out
                    // restarts from many devices.
                    await Task.Delay(new Random().Next(0, 5) * 1000);
                    await connection.StartAsync();
                    IsConnected = connection.State == HubConnectionState.Connected;
                };
                // Both the MoldTally and the message payload are ignored. Any broadcast starts
                // App.DC.Sync2 on the thread pool without awaiting it, so the hub callback returns
                // immediately.
                connection.On<MoldTally, string>("ReceiveMessage", async (ili, message) =>
                {
                    Task.Run(async () => { await App.DC.Sync2(); });
                });
                #endregion
                // These assignments run the index setters. IsMaintenanceRequiredIndex's setter
                // clears Saved unconditionally, so the instance leaves the constructor with Saved
                // false even though it was set true above.
                IsMaintenanceRequiredIndex = 0;
                IsRepairedIndex = 0;
            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Writes the current values and then broadcasts "changeOutboundTab" through
        /// MessagingCenter so a listener can switch tabs. If Save throws, the message is not sent
        /// and the error is shown instead.
        /// </summary>
        private async void OnContinue()
        {
            IsBusy = true;
            try
            {
                await Save();

                MessagingCenter.Send<object>(this, "changeOutboundTab");
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }

            IsBusy = false;
        }
        #region SignalR
        /// <summary>
        /// Starts the hub only from the Disconnected state, so calling it again while connecting,
        /// reconnecting or connected does nothing. Being async void, its caller does not wait for
        /// the connection to finish.
        /// </summary>
        async void connect()
        {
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
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }

        }
        #endregion

        #region Properties
        /// <summary>
        /// Changes are published through SetProperty so bindings can reflect whether unsaved edits
        /// exist.
        /// </summary>
        public Boolean Saved
        {
            get => saved;
            set
            {
                SetProperty(ref saved, value);

            }
        }

        private string oDId;
        /// <summary>
        /// Description is built from ODId, WTId and ColorBand, so each of those setters also raises
        /// a change for Description.
        /// </summary>
        public String ODId
        {
            get => oDId;
            set
            {
                SetProperty(ref oDId, value);
                OnPropertyChanged("Description");
            }
        }
        private string wTId;

        public String WTId
        {
            get => wTId;
            set
            {
                SetProperty(ref wTId, value);

                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Null means no accept or reject decision yet. The setter refreshes RejectEnabled and
        /// AcceptEnabled, which are derived from this value.
        /// </summary>
        private Boolean? isAccepted;
        public Boolean? IsAccepted
        {
            get => isAccepted;
            set
            {
                SetProperty(ref isAccepted, value);
                OnPropertyChanged("RejectEnabled");
                OnPropertyChanged("AcceptEnabled");
            }
        }
        /// <summary>
        /// OnHold also feeds OnHoldEnabled, so its setter refreshes all three enabled flags.
        /// </summary>
        private Boolean? onHold;
        public Boolean? OnHold
        {
            get => onHold;
            set
            {
                SetProperty(ref onHold, value);
                OnPropertyChanged("RejectEnabled");
                OnPropertyChanged("AcceptEnabled");
                OnPropertyChanged("OnHoldEnabled");
            }
        }


        private string defectLocation;
        public String DefectLocation
        {
            get => defectLocation;
            set
            {
                SetProperty(ref defectLocation, value);

            }
        }
        private decimal? defectDepth;
        public decimal? DefectDepth
        {
            get => defectDepth;
            set
            {
                SetProperty(ref defectDepth, value);
            }
        }
        private decimal? defectWidth;
        public decimal? DefectWidth
        {
            get => defectWidth;
            set
            {
                SetProperty(ref defectWidth, value);

            }
        }

        private string actionTaken;

        public String ActionTaken
        {
            get => actionTaken;
            set
            {
                SetProperty(ref actionTaken, value);

            }
        }
        public String OtherMaintenanceType
        {
            get => otherMaintenanceType;
            set
            {
                SetProperty(ref otherMaintenanceType, value);

            }
        }
        public String SelectedMaintenanceType
        {
            get => selectedMaintenanceType;
            set
            {
                SetProperty(ref selectedMaintenanceType, value);

            }
        }

        private string colorBand;
        public String ColorBand
        {
            get => colorBand;
            set
            {
                SetProperty(ref colorBand, value);
                OnPropertyChanged("Description");
            }
        }
        /// <summary>
        /// Plain concatenation with null parts rendered as empty. For example, ODId "12", WTId
        /// "0.5" and ColorBand "Red" give "12 OD x 0.5   Colorband: Red".
        /// </summary>
        public String Description
        {
            get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand;
        }
        private string jobcardNo;
        public String JobcardNo
        {
            get => jobcardNo;
            set
            {
                SetProperty(ref jobcardNo, value);
            }
        }

        private string customer;
        public String Customer
        {
            get => customer;
            set
            {
                SetProperty(ref customer, value);
            }
        }

        /// <summary>
        /// Holds the record loaded by LoadItemId. Save does not write this instance; it fetches a
        /// fresh copy by InboundId.
        /// </summary>
        public MoldTally li { get; set; }
        public Shift Shift { get; set; }


        private string pipeNo;
        public string PipeNo
        {
            get => pipeNo;
            set => SetProperty(ref pipeNo, value);
        }
        private string inboundId;
        /// <summary>
        /// Assigning InboundId starts LoadItemId, which is async void, so the setter returns before
        /// the record and photos are loaded.
        /// </summary>
        public string InboundId
        {
            get => inboundId;
            set
            {
                SetProperty(ref inboundId, value);
                LoadItemId(value);
            }
        }
        private string pipeId;
        public string PipeId
        {
            get => pipeId;
            set => SetProperty(ref pipeId, value);
        }
        private string shiftId;
        /// <summary>
        /// Assigning ShiftId starts loadShiftData in the same fire-and-forget way.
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

        private string lineItemId;
        public string LineItemId
        {
            get => lineItemId;
            set
            {
                SetProperty(ref lineItemId, value);
            }
        }

        private string jobCardId;
        public string JobCardId
        {
            get => jobCardId;
            set
            {
                SetProperty(ref jobCardId, value);
            }

        }

        private string iRGunSN;
        public String IRGunSN
        {
            get => iRGunSN;
            set
            {
                SetProperty(ref iRGunSN, value);
            }
        }

        private String remarks;


        public String Remarks
        {
            get => remarks;
            set
            {

                SetProperty(ref remarks, value);


            }
        }


        private bool? withInITPSOP;
        /// <summary>
        /// Carried as a bindable value only. Neither LoadItemId nor Save reads or writes it.
        /// </summary>
        public bool? WithInITPSOP { get => withInITPSOP; set => SetProperty(ref withInITPSOP, value); }

        private InboundPhoto inboundPhoto;
        public InboundPhoto InboundPhoto
        {
            get => inboundPhoto;
            set => SetProperty(ref inboundPhoto, value);
        }

        /// <summary>
        /// Path of the last photo written to app storage, or null after a cancelled capture. It is
        /// only echoed to the console log.
        /// </summary>
        private String PhotoPath;

        /// <summary>
        /// Every measurement below follows the same pattern: a nullable backing field exposed as a
        /// non-nullable decimal, so an unset value reads as 0, and a setter that marks the form
        /// unsaved.
        /// </summary>
        private decimal? chamberAngleNorth;
        public decimal ChamberAngleNorth
        {
            get => chamberAngleNorth.GetValueOrDefault();
            set
            {
                SetProperty(ref chamberAngleNorth, value);
                Saved = false;
            }
        }
        private decimal? chamberAngleSouth;
        public decimal ChamberAngleSouth
        {
            get => chamberAngleSouth.GetValueOrDefault();
            set
            {
                SetProperty(ref chamberAngleSouth, value);
                Saved = false;
            }
        }
        private decimal? fBEToeNorth;
        public decimal FBEToeNorth
        {
            get => fBEToeNorth.GetValueOrDefault();
            set
            {
                SetProperty(ref fBEToeNorth, value);
                Saved = false;
            }
        }
        private decimal? fBEToeSouth;
        public decimal FBEToeSouth
        {
            get => fBEToeSouth.GetValueOrDefault();
            set
            {
                SetProperty(ref fBEToeSouth, value);
                Saved = false;
            }
        }
        private decimal? insulationCutbackNorth;
        public decimal InsulationCutbackNorth
        {
            get => insulationCutbackNorth.GetValueOrDefault();
            set
            {
                SetProperty(ref insulationCutbackNorth, value);
                Saved = false;
            }
        }
        private decimal? insulationCutbackSouth;
        public decimal InsulationCutbackSouth
        {
            get => insulationCutbackSouth.GetValueOrDefault();
            set
            {
                SetProperty(ref insulationCutbackSouth, value);
                Saved = false;
            }
        }

        private decimal? eccentricityNorth1;
        public decimal EccentricityNorth1
        {
            get => eccentricityNorth1.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricityNorth1, value);
                Saved = false;
            }
        }
        private decimal? eccentricityNorth2;
        public decimal EccentricityNorth2
        {
            get => eccentricityNorth2.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricityNorth2, value);
                Saved = false;
            }
        }
        private decimal? eccentricityNorth3;
        public decimal EccentricityNorth3
        {
            get => eccentricityNorth3.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricityNorth3, value);
                Saved = false;
            }
        }
        private decimal? eccentricityNorth4;
        public decimal EccentricityNorth4
        {
            get => eccentricityNorth4.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricityNorth4, value);
                Saved = false;
            }
        }
        private decimal? eccentricityNorth5;
        public decimal EccentricityNorth5
        {
            get => eccentricityNorth5.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricityNorth5, value);
                Saved = false;
            }
        }
        private decimal? eccentricitySouth1;
        public decimal EccentricitySouth1
        {
            get => eccentricitySouth1.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricitySouth1, value);
                Saved = false;
            }
        }
        private decimal? eccentricitySouth2;
        public decimal EccentricitySouth2
        {
            get => eccentricitySouth2.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricitySouth2, value);
                Saved = false;
            }
        }
        private decimal? eccentricitySouth3;
        public decimal EccentricitySouth3
        {
            get => eccentricitySouth3.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricitySouth3, value);
                Saved = false;
            }
        }
        private decimal? eccentricitySouth4;
        public decimal EccentricitySouth4
        {
            get => eccentricitySouth4.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricitySouth4, value);
                Saved = false;
            }
        }
        private decimal? eccentricitySouth5;
        public decimal EccentricitySouth5
        {
            get => eccentricitySouth5.GetValueOrDefault();
            set
            {
                SetProperty(ref eccentricitySouth5, value);
                Saved = false;
            }
        }

        private decimal? coatingODAverage;
        /// <summary>
        /// Unset readings count as 0, and the divisor is always 5. For example, readings 10, 10,
        /// 10, 10 with the fifth unset give 40 / 5 = 8. Each CoatingOD setter raises this property
        /// so the displayed average follows edits.
        /// </summary>
        public decimal CoatingODAverage
        {
            get => (this.CoatingOD1 + CoatingOD2 + CoatingOD3 + CoatingOD4 + CoatingOD5) / 5;
        }

        private decimal? coatingOD1;

        public decimal CoatingOD1
        {
            get => coatingOD1.GetValueOrDefault();
            set
            {
                SetProperty(ref coatingOD1, value);
                Saved = false;
                OnPropertyChanged("CoatingODAverage");
            }
        }
        private decimal? coatingOD2;

        public decimal CoatingOD2
        {
            get => coatingOD2.GetValueOrDefault();
            set
            {
                SetProperty(ref coatingOD2, value);
                Saved = false;
                OnPropertyChanged("CoatingODAverage");
            }
        }
        private decimal? coatingOD3;

        public decimal CoatingOD3
        {
            get => coatingOD3.GetValueOrDefault();
            set
            {
                SetProperty(ref coatingOD3, value);
                Saved = false;
                OnPropertyChanged("CoatingODAverage");
            }
        }

        private decimal? coatingOD4;

        public decimal CoatingOD4
        {
            get => coatingOD4.GetValueOrDefault();
            set
            {
                SetProperty(ref coatingOD4, value);
                Saved = false;
                OnPropertyChanged("CoatingODAverage");
            }
        }
        private decimal? coatingOD5;

        public decimal CoatingOD5
        {
            get => coatingOD5.GetValueOrDefault();
            set
            {
                SetProperty(ref coatingOD5, value);
                Saved = false;
                OnPropertyChanged("CoatingODAverage");
            }
        }



        private bool? isMaintenanceRequired;

        private string outboundRemarks;
        public string OutboundRemarks
        {
            get => outboundRemarks;
            set
            {
                SetProperty(ref outboundRemarks, value);
                Saved = false;
            }
        }

        private int isMaintenanceRequiredIndex;
        /// <summary>
        /// Picker index for the maintenance question, with 1 meaning true when LoadItemId sets it.
        /// The setter only announces a change of IsMaintenanceRequired and does not change that
        /// value itself.
        /// </summary>
        public int IsMaintenanceRequiredIndex
        {
            get => isMaintenanceRequiredIndex;
            set
            {
                SetProperty(ref isMaintenanceRequiredIndex, value);
                Saved = false;
                OnPropertyChanged("IsMaintenanceRequired");
            }
        }

        public Boolean? IsMaintenanceRequired
        {
            get => isMaintenanceRequired;
            set
            {
                SetProperty(ref isMaintenanceRequired, value);
                Saved = false;
            }
        }
        
        private int isRepairedIndex;
        /// <summary>
        /// Unlike most setters in this class, this one neither clears Saved nor notifies
        /// IsRepaired.
        /// </summary>
        public int IsRepairedIndex { get => isRepairedIndex; set => SetProperty(ref isRepairedIndex, value); }
        private bool? isRepaired;
        public Boolean? IsRepaired
        {
            get => isRepaired;
            set
            {
                SetProperty(ref isRepaired, value);
                Saved = false;

            }
        }
        #endregion

        
        /// <summary>
        /// Starts the hub connection without waiting for it, then loads the pipe status list.
        /// Errors from Load are shown in an alert.
        /// </summary>
        public async void OnAppearing()
        {
            try
            {
                connect();
                await Load();
            }
            catch (Exception ex)

            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public async Task Load()
        {

            // An item is added only when no entry with the same Id exists, so repeated appearances
            // of the page do not duplicate entries.
            foreach (StatusOfPipe item in await DataStore.GetStatusOfPipesAsync())

                if (StatusOfPipeList.Count(en => en.Id == item.Id) == 0)
                {
                    StatusOfPipeList.Add(item);
                }

        }
        /// <summary>
        /// Fills the form from the stored record identified by itemid. It runs when InboundId is
        /// assigned and is not awaited by anyone, so exceptions here are not caught by any caller
        /// in this class.
        /// </summary>
        public async void LoadItemId(string itemid)
        {
            li = await DataStore.GetMoldLineItemAsync(itemid);
            // Fallback source for empty measurements: the shift's first outbound record, or this
            // record itself when the store returns null.
            MoldTally firstOutbound = await DataStore.GetFirstOutbound(li.ShiftId.ToString()) ?? li;
            // Each value takes the record's own reading, then the first outbound's reading, then
            // 0. For example, a null ChamberAngleNorth here with 45 on the first outbound loads
            // 45, which Save later writes into this record.
            ChamberAngleNorth = li.ChamberAngleNorth ?? firstOutbound.ChamberAngleNorth ?? 0;
            ChamberAngleSouth = li.ChamberAngleSouth ?? firstOutbound.ChamberAngleSouth ?? 0;
            FBEToeNorth = li.FBEToeNorth ?? firstOutbound.FBEToeNorth ?? 0;
            FBEToeSouth = li.FBEToeSouth ?? firstOutbound.FBEToeSouth ?? 0;
            InsulationCutbackNorth = li.InsulationCutbackNorth ?? firstOutbound.InsulationCutbackNorth ?? 0;
            InsulationCutbackSouth = li.InsulationCutbackSouth ?? firstOutbound.InsulationCutbackSouth ?? 0;
            EccentricityNorth1 = li.EccentricityNorth1 ?? firstOutbound.EccentricityNorth1 ?? 0;
            EccentricityNorth2 = li.EccentricityNorth2 ?? firstOutbound.EccentricityNorth2 ?? 0;
            EccentricityNorth3 = li.EccentricityNorth3 ?? firstOutbound.EccentricityNorth3 ?? 0;
            EccentricityNorth4 = li.EccentricityNorth4 ?? firstOutbound.EccentricityNorth4 ?? 0;
            EccentricityNorth5 = li.EccentricityNorth5 ?? firstOutbound.EccentricityNorth5 ?? 0;
            EccentricitySouth1 = li.EccentricitySouth1 ?? firstOutbound.EccentricitySouth1 ?? 0;
            EccentricitySouth2 = li.EccentricitySouth2 ?? firstOutbound.EccentricitySouth2 ?? 0;
            EccentricitySouth3 = li.EccentricitySouth3 ?? firstOutbound.EccentricitySouth3 ?? 0;
            EccentricitySouth4 = li.EccentricitySouth4 ?? firstOutbound.EccentricitySouth4 ?? 0;
            EccentricitySouth5 = li.EccentricitySouth5 ?? firstOutbound.EccentricitySouth5 ?? 0;
            CoatingOD1 = li.CoatingOD1 ?? firstOutbound.CoatingOD1 ?? 0;
            CoatingOD2 = li.CoatingOD2 ?? firstOutbound.CoatingOD2 ?? 0;
            CoatingOD3 = li.CoatingOD3 ?? firstOutbound.CoatingOD3 ?? 0;
            CoatingOD4 = li.CoatingOD4 ?? firstOutbound.CoatingOD4 ?? 0;
            CoatingOD5 = li.CoatingOD5 ?? firstOutbound.CoatingOD5 ?? 0;

            // Null flags load as false, so the question reads as answered "no".
            IsMaintenanceRequired = li.IsMaintenanceRequired ?? false;
            OutboundRemarks = li.OutboundRemarks;
            IsRepaired = li.IsRepaired ?? false;
            DefectLocation = li.DefectLocation;
            DefectWidth = li.DefectWidth;
            DefectDepth = li.DefectDepth;
            SelectedMaintenanceType = li.MaintenaceType;
            ActionTaken = li.ActionTaken;
            OtherMaintenanceType = li.OtherMaintenance;
            IsAccepted = li.IsAccepted;
            OnHold = li.OnHold;
            // Only a true flag moves the index to 1. Otherwise the index keeps its current value,
            // which the constructor set to 0.
            if (IsMaintenanceRequired == true)
                IsMaintenanceRequiredIndex = 1;
            if (IsRepaired == true)
                IsRepairedIndex = 1;
            // Photos are looked up by InboundId and photo type. A null InboundId is passed as an
            // empty string.
            IEnumerable<InboundPhoto> inPhotos = await DataStore.GetInboundPhotosAsync(InboundId ?? "", "Outbound");
            IEnumerable<InboundPhoto> rPhotos = await DataStore.GetInboundPhotosAsync(InboundId ?? "", "OutboundRepair");
            var inOrdered = inPhotos.ToList().OrderBy(en => en.CreatedOn);
            foreach (var inPhoto in inOrdered)
            {
                // An already listed photo with the same Id is removed and the stored copy is
                // appended. Reloading therefore refreshes entries without duplicating them, in
                // CreatedOn order for the fetched photos.
                InboundPhoto dupItem = OutboundPhotos.FirstOrDefault(en => en.Id == inPhoto.Id);
                if (dupItem != null)
                {
                    OutboundPhotos.Remove(dupItem);
                }
                OutboundPhotos.Add(inPhoto);
            }
            var rOrdered = rPhotos.ToList().OrderBy(en => en.CreatedOn);
            foreach (var rPhoto in rOrdered)
            {
                InboundPhoto dupItem = OutboundRepairPhotos.FirstOrDefault(en => en.Id == rPhoto.Id);
                if (dupItem != null)
                {
                    OutboundRepairPhotos.Remove(dupItem);
                }
                OutboundRepairPhotos.Add(rPhoto);
            }
            // Every setter above cleared Saved, so Saved is restored only after they have run. It
            // stays false when no outbound save has happened yet, because OutboundCreatedOn is
            // still null.
            Saved = true;
            if (li.OutboundCreatedOn == null)
                Saved = false;
            IsBusy = false;
        }


        /// <summary>
        /// Resolves the chain shift, then job card line item, then job card, to fill the header
        /// fields. Any failure is caught silently and leaves the fields assigned before it in
        /// place.
        /// </summary>
        public async void loadShiftData(string shiftId)
        {
            try
            {
                Shift = await DataStore.GetShiftAsync(shiftId);
                JobcardLineItem item = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                // These two backing fields are assigned directly, so no change notification is
                // raised for LineItemId or JobCardId.
                lineItemId = item.Id.ToString();
                jobCardId = item.JobCardId.ToString();
                ODId = item.PipeODId;
                WTId = item.PipeWTId;
                ColorBand = item.Color;

                Jobcard jobCard = await DataStore.GetJobcardAsync(jobCardId);
                JobcardNo = jobCard.JobCardNo;
                Customer = jobCard.Customer;



            }
            catch (Exception ex)
            {

            }
        }

        #region Camera
        /// <summary>
        /// Each photo command marks the form unsaved and starts TakePhoto without awaiting it. The
        /// caption chooses the photo's remark and the flag chooses its collection.
        /// </summary>
        public async void TakeOutboundPhoto()
        {
            Saved = false;
            TakePhoto(false, "Outbound");
        }

        public async void TakeOutboundPhoto1()
        {
            Saved = false;
            TakePhoto(false, "Pipe Outbound Photo");
        }
        public async void TakeOutboundPhoto2()
        {
            Saved = false;
            TakePhoto(false, "Pipe Stencil Photo");
        }
        public async void TakeRepairPhoto()
        {
            Saved = false;
            TakePhoto(true, "OutboundRepair");
        }
        /// <summary>
        /// Saves the form, opens the camera and stores the result. Unsupported-camera and
        /// permission exceptions are swallowed without a message, while other errors are logged and
        /// shown in an alert.
        /// </summary>
        public async void TakePhoto(Boolean isRepair, String caption)
        {
            IsBusy = true;
            try
            {
                // Saving first writes the current values before capture, and any failure in Save
                // aborts the capture and reaches the catch below.
                await Save();
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                await LoadPhotoAsync(photo, isRepair, caption);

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
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
            IsBusy = false;
        }

        /// <summary>
        /// A null result means the user cancelled the capture, and nothing is stored.
        /// </summary>
        async Task LoadPhotoAsync(FileResult photo, Boolean isRepair, String caption)
        {
            // canceled
            if (photo == null)
            {
                PhotoPath = null;
                return;
            }
            // save the file into local storage
            var newFile = Path.Combine(FileSystem.AppDataDirectory, photo.FileName);
            // The image is resized and compressed before being written under the picked file name
            // in the app data directory. An existing file with the same name is overwritten.
            using (var stream = await photo.OpenReadAsync())
            {
                // Save the file into local storage
                byte[] data = CompressImage(stream);
                File.WriteAllBytes(newFile, data);
            }
            this.PhotoPath = newFile;
            // PipeId and InboundId must be GUID strings, because Guid.Parse throws on anything
            // else. Only captions starting with "Pipe" become the remark, so "Pipe Outbound Photo"
            // and "Pipe Stencil Photo" are kept, while "Outbound" and "OutboundRepair" give an
            // empty remark.
            InboundPhoto photoToCreate = new InboundPhoto()
            {
                Id = Guid.NewGuid(),
                isDirty = true,
                CreatedBy = App.UserId,
                UpdatedBy = App.UserId,
                CreatedOn = DateTime.Now,
                UpdatedOn = DateTime.Now,
                localPath = newFile,
                PipeId = Guid.Parse(PipeId),
                RecordId = Guid.Parse(InboundId),
                Remarks = caption.StartsWith("Pipe") ? caption : "",
                PhotoType = (isRepair == true) ? "OutboundRepair" : "Outbound"
            };
            // The photo shows in its list before the store call completes. If AddInboundPhotoAsync
            // throws, the entry stays on screen.
            if (isRepair == false)
            {
                OutboundPhotos.Add(photoToCreate);
            }
            else
            {
                OutboundRepairPhotos.Add(photoToCreate);
            }
            await DataStore.AddInboundPhotoAsync(photoToCreate);
        }
        /// <summary>
        /// Buffers the whole stream, then passes the bytes through the platform
        /// IImageResizerService: first ResizeImage with 0.5, then CompressImage with 50.
        /// </summary>
        protected byte[] CompressImage(Stream stream)
        {
            byte[] pixels;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                pixels = ms.ToArray();
            }
            IImageResizerService resizerService = DependencyService.Get<IImageResizerService>();
            byte[] data = resizerService.ResizeImage(pixels, 0.5f);
            return resizerService.CompressImage(data, 50);
        }
        #endregion



        public Command<String> SaveCommand { get; }
        public Command CancelCommand { get; }
        public Command ContinueCommand { get; }
        public Command TakeOutboundPhotoCommand { get; set; }
        public Command TakeOutboundPhotoCommand1 { get; set; }
        public Command TakeOutboundPhotoCommand2 { get; set; }
        public Command TakeRepairPhotoCommand { get; set; }
        private async void OnCancel()
        {

            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");

        }

        // Is there anything wrong with this item?
        bool ValidateSave()
        {
            return true;
        }

        bool ValidateSaveRepair()
        {
            return true;
        }

        /// <summary>
        /// The command parameter chooses the action: "Yes" accepts, "No" rejects and "OnHold"
        /// holds. Any other value only saves the current state and stays on the page. Putting a
        /// pipe on hold requires a non-empty OutboundRemarks; without one, nothing is saved.
        /// </summary>
        private async void OnSave(String accepted)
        {
            IsBusy = true;
            if (accepted == "OnHold" && string.IsNullOrEmpty(OutboundRemarks))
            {
                await Shell.Current.DisplayAlert("On Hold", "You must enter a remark to put pipe on hold, please enter a remark to save", "OK");

            }
            else
            {
                try
                {

                    // Accepting or rejecting clears an existing hold, while holding clears the
                    // decision. This keeps at most one of IsAccepted and OnHold set.
                    if (accepted == "Yes")
                    {
                        IsAccepted = true;
                        if (OnHold == true) OnHold = false;
                    }
                    else if (accepted == "No")
                    {
                        IsAccepted = false;
                        if (OnHold == true) OnHold = false;
                    }
                    else if (accepted == "OnHold")
                    {
                        IsAccepted = null;
                        OnHold = true;
                    }
                    await Save();
                    // Save may have reset IsAccepted to null because a required photo is missing.
                    // In that case neither branch runs and the user stays on the page. For
                    // example, "Yes" without a stencil photo saves the measurements but does not
                    // navigate back.
                    if (IsAccepted == null && OnHold == true)
                    {
                        // Syncing and the "Send" broadcast happen only when the hub is connected.
                        // The page is left either way.
                        if (connection.State == HubConnectionState.Connected)
                        {
                           await App.DC.Sync2();
                           await connection.InvokeAsync("Send", "hi");
                        }
                        await Shell.Current.GoToAsync("..");
                    }
                    else if (IsAccepted != null)
                    {
                        if (connection.State == HubConnectionState.Connected)
                        {
                            await App.DC.Sync2();
                            await connection.InvokeAsync("Send", "hi");
                        }
                        await Shell.Current.GoToAsync("..");
                    }
                }
                catch (Exception ex)
                {
                    await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
                }
            }
                IsBusy = false;

        }
        /// <summary>
        /// True while no hold decision exists, otherwise the hold value itself.
        /// </summary>
        public Boolean OnHoldEnabled { get
            {
                if (OnHold == null) return true;
                return (Boolean)OnHold;
            }
        }
        /// <summary>
        /// Enabled unless the pipe is accepted. Null gives true, false gives true and true gives
        /// false.
        /// </summary>
        public Boolean RejectEnabled
        {
            get {
                if (IsAccepted == null) return true;
                return !(Boolean)IsAccepted;
            }
        }
        /// <summary>
        /// Enabled unless the pipe is rejected. Null gives true, true gives true and false gives
        /// false.
        /// </summary>
        public Boolean AcceptEnabled
        {
            get
            {
                if (IsAccepted == null) return true;
                return (Boolean)IsAccepted;
            }
        }
        /// <summary>
        /// Writes the form into the stored record and marks it dirty for syncing. OnContinue,
        /// TakePhoto and OnSave all call it. Exceptions are rethrown so each caller shows its own
        /// alert.
        /// </summary>
        public async Task Save()
        {
            try
            {
                // The record is re-read from the store by InboundId, with null passed as an empty
                // string, and all form values are copied onto that copy.
                MoldTally item = await DataStore.GetMoldLineItemAsync(InboundId ?? "");

                item.ChamberAngleNorth = ChamberAngleNorth;
                item.ChamberAngleSouth = ChamberAngleSouth;
                item.FBEToeNorth = FBEToeNorth;
                item.FBEToeSouth = FBEToeSouth;
                item.InsulationCutbackNorth = InsulationCutbackNorth;
                item.InsulationCutbackSouth = InsulationCutbackSouth;
                item.EccentricityNorth1 = EccentricityNorth1;
                item.EccentricityNorth2 = EccentricityNorth2;
                item.EccentricityNorth3 = EccentricityNorth3;
                item.EccentricityNorth4 = EccentricityNorth4;
                item.EccentricityNorth5 = EccentricityNorth5;
                item.EccentricitySouth1 = EccentricitySouth1;
                item.EccentricitySouth2 = EccentricitySouth2;
                item.EccentricitySouth3 = EccentricitySouth3;
                item.EccentricitySouth4 = EccentricitySouth4;
                item.EccentricitySouth5 = EccentricitySouth5;
                item.CoatingOD1 = CoatingOD1;
                item.CoatingOD2 = CoatingOD2;
                item.CoatingOD3 = CoatingOD3;
                item.CoatingOD4 = CoatingOD4;
                item.CoatingOD5 = CoatingOD5;

                item.IsMaintenanceRequired = IsMaintenanceRequired;
                item.IsRepaired = IsRepaired;
                item.DefectLocation = DefectLocation;
                item.DefectDepth = DefectDepth;
                item.DefectWidth = DefectWidth;
                item.OtherMaintenance = OtherMaintenanceType;
                item.ActionTaken = ActionTaken;
                item.MaintenaceType = SelectedMaintenanceType;
                item.OutboundRemarks = OutboundRemarks;

                // Outbound creation time and user are set only on the first save and then kept,
                // while the updated fields change on every save.
                item.OutboundCreatedOn = item.OutboundCreatedOn ?? DateTime.Now;
                item.OutboundCreatedBy = item.OutboundCreatedBy ?? App.UserId;
                item.OutboundUpdatedOn = DateTime.Now;
                item.OutboundUpdatedBy = App.UserId;

                item.IsAccepted = isAccepted;
                item.OnHold = OnHold;
                // Decision and hold stamps are set the first time the flag is non-null and are
                // kept afterwards.
                if (item.IsAccepted != null)
                {
                    item.AcceptedCreatedOn = item.AcceptedCreatedOn ?? DateTimeOffset.Now;
                    item.AcceptedCreatedBy = item.AcceptedCreatedBy ?? App.UserId;
                }
                if (item.OnHold != null)
                {
                    item.OnHoldCreatedOn = item.OnHoldCreatedOn ?? DateTimeOffset.Now;
                    item.OnHoldCreatedBy = item.OnHoldCreatedBy ?? App.UserId;
                }
                item.isDirty = true;
                // A decision, whether accepted or rejected, needs at least one outbound photo
                // whose remark is "Pipe Outbound Photo" and one whose remark is "Pipe Stencil
                // Photo". Repair photos do not count. If either is missing, the decision and its
                // stamps are cleared in both the form and the record, the user is alerted, and the
                // rest is still saved.
                if (IsAccepted != null)
                {
                    if (OutboundPhotos.Count(en => en.Remarks == "Pipe Outbound Photo") == 0 || OutboundPhotos.Count(en => en.Remarks == "Pipe Stencil Photo") == 0 )
                    {
                        IsAccepted = null;
                        item.IsAccepted = null;
                        item.AcceptedCreatedOn = null;
                        item.AcceptedCreatedBy = null;
                        await Shell.Current.DisplayAlert("Take Photos", "Pipe Outbound Photo and Pipe Stencil Photo are rquired", "OK");
                    }
                }
                // The store call runs after the photo check, so a refused decision is never
                // persisted and Saved only becomes true once the write succeeds.
                await DataStore.AddMoldItemAsync(item);
                Saved = true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }



        /// <summary>
        /// Navigates to the photo edit page with the photo's Id in the query. Navigation errors are
        /// only written to the console.
        /// </summary>
        public async void EditPhoto(InboundPhoto photo)
        {
            try
            {
                await Shell.Current.GoToAsync($"{nameof(PhotoEditPage)}?PhotoId={photo.Id}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CapturePhotoAsync THREW: {ex.Message}");
            }
        }
        /// <summary>
        /// The two required photo remarks are locked because Save looks for them to allow a
        /// decision. Changing them would block accept and reject.
        /// </summary>
        public async Task EditPhotoDescription(InboundPhoto bindingContext)
        {
            if (bindingContext.Remarks == "Pipe Stencil Photo" || bindingContext.Remarks == "Pipe Outbound Photo" )
            {
                await Shell.Current.DisplayAlert("Not Allowed", "You cannot change the remarks on these photos", "OK");

            }
            else
            {

                // The choices come from the comma-separated stored value "PhotoList". For example,
                // "Damage,Label,Other" offers three buttons alongside Cancel.
                String cats = await DataStore.GetStringSV("PhotoList");
                var action = await Shell.Current.DisplayActionSheet("Photo Type?", "Cancel", null, cats.Split(','));
                if (action != "Cancel")
                {
                    // The bound object is updated for the screen, and the store copy is fetched
                    // and rewritten separately so both carry the new remark.
                    bindingContext.Remarks = action;
                    InboundPhoto item = await DataStore.GetInboundPhotoAsync(bindingContext.Id.ToString());
                    item.Remarks = action;
                    await DataStore.AddInboundPhotoAsync(item);
                    // Both photo lists are then refreshed from the store in the same way as
                    // LoadItemId, replacing entries by Id.
                    IEnumerable<InboundPhoto> inPhotos = await DataStore.GetInboundPhotosAsync(InboundId ?? "", "Outbound");
                    IEnumerable<InboundPhoto> rPhotos = await DataStore.GetInboundPhotosAsync(InboundId ?? "", "OutboundRepair");
                    var inOrdered = inPhotos.ToList().OrderBy(en => en.CreatedOn);
                    foreach (var inPhoto in inOrdered)
                    {
                        InboundPhoto dupItem = OutboundPhotos.FirstOrDefault(en => en.Id == inPhoto.Id);
                        if (dupItem != null)
                        {
                            OutboundPhotos.Remove(dupItem);
                        }
                        OutboundPhotos.Add(inPhoto);
                    }

                    var rOrdered = rPhotos.ToList().OrderBy(en => en.CreatedOn);
                    foreach (var rPhoto in rOrdered)
                    {
                        InboundPhoto dupItem = OutboundRepairPhotos.FirstOrDefault(en => en.Id == rPhoto.Id);
                        if (dupItem != null)
                        {
                            OutboundRepairPhotos.Remove(dupItem);
                        }
                        OutboundRepairPhotos.Add(rPhoto);
                    }
                }
            }
        }
    }
}
