/*
 * Holds three view models. AddNewDownTimeViewModel edits one downtime event through a Telerik data
 * form bound to a SourceItem. Its query properties load an existing event and the shift, and Add
 * copies the form into a DownTimeEvent, stores it, syncs and messages the hub when connected, then
 * navigates back. DownTimeReasonProvider supplies the choices for the form's two reason fields
 * from a stored system variable. AddProductionLaborTypeViewModel edits one labor usage row for a
 * parent AddProductionSummaryViewModel, deriving hours as quantity times a stored multiplier until
 * the hours are set by hand.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Common.DataAnnotations;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Input.DataForm;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    [QueryProperty(nameof(ShiftId), "ShiftId")]
    [QueryProperty(nameof(EventId), "EventId")]
    [QueryProperty(nameof(EventNumber), nameof(EventNumber))]
    public class AddNewDownTimeViewModel : BaseViewModel
    {
        private HubConnection connection;
        private string shiftId;
        /// <summary>
        ///To check the connection status to SignalR
        /// </summary>
        private bool _isConnected;
        private string eventId;
        private int eventNumber;
        private DownTimeEvent downTimeEvent;

        public int EventNumber
        {
            get { return eventNumber; }
            // Copies the number into the form item so the data form shows it; sItem already exists
            // because the constructor creates it.
            set { SetProperty(ref eventNumber, value); SetEventNumber(); }
        }

        private void SetEventNumber()
        {
            sItem.EventNumber = this.EventNumber;
        }

        public string ShiftId
        {
            get => shiftId;
            set { SetProperty(ref shiftId, value); this.GetShift(shiftId); }
        }

        /// <summary>
        /// Prefills Start and End with the shift date only while no stored event is loaded.
        /// Whichever of this method and GetEvent finishes first, a loaded event's own times end up
        /// in the form: either this method skips because the Id is set, or GetEvent overwrites the
        /// shift date afterwards.
        /// </summary>
        public async void GetShift(string shiftId)
        {
            Shift result = await DataStore.GetShiftAsync(shiftId);
            if (result != null && downTimeEvent.Id == Guid.Empty)
            {
                sItem.Start = result.Date;
                sItem.End = result.Date;
            }
        }

        public string EventId
        {
            get => eventId;
            set { SetProperty(ref eventId, value); this.GetEvent(EventId); }
        }

        /// <summary>
        /// Replaces the working event with the stored one, so Add updates that record and does not
        /// create a new id. Start and End lose their offset through .DateTime. A null result leaves
        /// the form unchanged.
        /// </summary>
        public async void GetEvent(string eId)
        {
            DownTimeEvent result = await DataStore.GetDownTimeEventAsync(eId);
            if (result != null)
            {
                this.downTimeEvent = result;
                sItem.EventNumber = result.EventNumber;
                sItem.AddtionalComments = result.AddtionalComments;
                sItem.Start = result.Start.DateTime;
                sItem.End = result.End.DateTime;
                sItem.PrimaryReason = result.PrimaryReason;
                sItem.SecondaryReason = result.SecondaryReason;
            }
        }
        public AddNewDownTimeViewModel()
        {
            downTimeEvent = new DownTimeEvent();
            this.NavigateBackCommand = new Command(GoBack);
            this.CancelCommand = new Command(GoBack);
            this.AddCommand = new Command(Add);

            this.sItem = new SourceItem();

            this.PropertyDataSourceProvider = new DownTimeReasonProvider();

            Title = "Add Item";
            connection = new HubConnectionBuilder().WithUrl($"{Services.DataConnection.host}/hubs/sync").WithAutomaticReconnect().Build();
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            connection.Closed += async (error) =>
            {
                if (error == null) // stopped when the page disappears
                    return;
                IsConnected = connection.State == HubConnectionState.Connected;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // Every hub message starts a background Sync2, with no filtering by sender.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Task.Run(async () =>
                {

                    await App.DC.Sync2();

                });

            });
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
        public ICommand NavigateBackCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand AddCommand { get; }

        public SourceItem sItem { get; }
        public PropertyDataSourceProvider PropertyDataSourceProvider { get; }

        private async void Add()
        {
            // An empty Id marks a new event, which gets a fresh id and creation stamps once. Later
            // saves of the same event refresh only the update stamps.
            if (downTimeEvent.Id == Guid.Empty)
            {
                this.downTimeEvent.Id = Guid.NewGuid();
                this.downTimeEvent.CreatedOn = System.DateTimeOffset.Now;
                this.downTimeEvent.CreatedBy = App.UserId;
            }

            // ShiftId must hold GUID text; new Guid throws on null or malformed input before
            // anything is stored.
            this.downTimeEvent.ShiftId = new Guid(ShiftId);
            this.downTimeEvent.isDirty = true;
            this.downTimeEvent.UpdatedBy = App.UserId;
            this.downTimeEvent.UpdatedOn = System.DateTimeOffset.Now;

            this.downTimeEvent.EventNumber = sItem.EventNumber;
            this.downTimeEvent.AddtionalComments = sItem.AddtionalComments;
            // SpecifyKind relabels the picked clock time as UTC without converting it, so an entry
            // of 08:00 is stored as 08:00 UTC.
            this.downTimeEvent.Start = System.DateTime.SpecifyKind(sItem.Start, System.DateTimeKind.Utc);
            this.downTimeEvent.End = System.DateTime.SpecifyKind(sItem.End, System.DateTimeKind.Utc);
            this.downTimeEvent.PrimaryReason = sItem.PrimaryReason;
            this.downTimeEvent.SecondaryReason = sItem.SecondaryReason;

            await DataStore.AddDownTimeEventItemAsync(this.downTimeEvent);

            // The state is read again after the store. When connected, the method runs Sync2 and
            // then invokes the hub's Send method. Otherwise it only tries to start the connection
            // and does not sync.
            IsConnected = connection.State == HubConnectionState.Connected;

            if (IsConnected)
            {
                await App.DC.Sync2();
                await connection.InvokeAsync("Send", "hi");
            }
            else
                connect();

            // Navigation back happens whether or not the sync ran.
            await Shell.Current.GoToAsync("..");
        }

        private async void connect()
        {
            try
            {
                // Only a Disconnected connection is started. Start failures are swallowed, leaving
                // IsConnected unchanged.
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = connection.State == HubConnectionState.Connected;
                }
            }
            catch (Exception ex)
            { }

        }

        private async void GoBack()
        {
            await Shell.Current.GoToAsync("..");
        }

        public void OnAppearing()
        {
            connect();
        }

        /// <summary>
        /// Stopping closes the connection with a null error, which the Closed handler ignores, so
        /// no restart follows.
        /// </summary>
        public async void OnDisappearing()
        {
            await connection.StopAsync();
        }
    }

    /// <summary>
    /// Form model for the Telerik data form. Each DisplayOptions header labels an editor, and each
    /// setter raises its own change notice so that both user edits and code writes appear in the
    /// form. Start and End default to the current local time.
    /// </summary>
    public class SourceItem : Telerik.XamarinForms.Common.NotifyPropertyChangedBase
    {
        public SourceItem()
        {
            this.Start = DateTime.Now;
            this.End = DateTime.Now;
        }
        private int eventNumber;
        [DisplayOptions(Header = "Event Number")]
        public int EventNumber
        {
            get { return this.eventNumber; }
            set
            {
                this.eventNumber = value;
                this.OnPropertyChanged(nameof(EventNumber));
            }
        }

        private DateTime start;
        [DisplayOptions(Header = "Start")]
        public DateTime Start
        {
            get { return this.start; }
            set
            {
                this.start = value;
                this.OnPropertyChanged(nameof(Start));
            }
        }

        private DateTime end;
        [DisplayOptions(Header = "End")]
        public DateTime End
        {
            get { return this.end; }
            set
            {
                this.end = value;
                this.OnPropertyChanged(nameof(End));
            }
        }

        private string primaryReason;
        /// <summary>
        /// Both reason fields carry the DownTimeReasons key, which DownTimeReasonProvider resolves
        /// into their list of choices.
        /// </summary>
        [DisplayOptions(Header = "Primary")]
        [DataSourceKey("DownTimeReasons")]
        public string PrimaryReason
        {
            get { return this.primaryReason; }
            set
            {
                this.primaryReason = value;
                this.OnPropertyChanged(nameof(PrimaryReason));
            }
        }

        private string secondaryReason;
        [DisplayOptions(Header = "Secondary")]
        [DataSourceKey("DownTimeReasons")]
        public string SecondaryReason
        {
            get { return this.secondaryReason; }
            set
            {
                this.secondaryReason = value;
                this.OnPropertyChanged(nameof(SecondaryReason));
            }
        }

        private string addtionalComments;
        [DisplayOptions(Header = "Commments")]
        public string AddtionalComments
        {
            get { return this.addtionalComments; }
            set
            {
                this.addtionalComments = value;
                this.OnPropertyChanged(nameof(AddtionalComments));
            }


        }
    }
    public class DownTimeReasonProvider : Telerik.XamarinForms.Input.DataForm.PropertyDataSourceProvider
    {
        /// <summary>
        /// Looks up the SystemVariable keyed DownTimeReasons and splits its strValue on commas, so
        /// "Power,Material,Setup" gives three choices. Spaces after commas are kept in the entries.
        /// .Result blocks the caller until the lookup ends. A missing row returns null, and so does
        /// any other key.
        /// </summary>
        public override System.Collections.IList GetSourceForKey(object key)
        {
            if (key.ToString() == "DownTimeReasons")
            {
                Models.SystemVariable reasonObjects = App.Database.getDatabase().FindAsync<Models.SystemVariable>("DownTimeReasons").Result;
                string[] reasonStrings = reasonObjects?.strValue.Split(',');

                return reasonStrings;
            }

            return null;
        }
    }



    /// <summary>
    /// Edits one ProductionSummaryLaborUsage row and writes back into the same object it was given.
    /// Every Qty or Hrs change sets the parent's Saved flag to false.
    /// </summary>
    public class AddProductionLaborTypeViewModel : BaseViewModel
    {
        AddProductionSummaryViewModel _vm;
        private HubConnection connection;
        /// <summary>
        ///To check the connection status to SignalR
        /// </summary>
        private bool _isConnected;
        private string shiftId;
        private string jobCardId;

        ProductionSummaryLaborUsage ProductionSummaryLaborUsage { get; set; }

        public AddProductionLaborTypeViewModel(AddProductionSummaryViewModel vm, string shiftid, string jobCardId, ProductionSummaryLaborUsage labusage)
        {
            _vm = vm;
            // Hours follow quantity automatically only for a row with no labor count yet. A row
            // that already has a count keeps its stored hours.
            updateHrs = labusage.LaborCnt == null ||labusage.LaborCnt == 0 ; 

            // Setting ShiftId first starts loadShiftData, which fetches LaborMultiplier
            // asynchronously, so the multiplier is 0 until that fetch arrives. Hrs is assigned
            // before Qty, and both setters already clear the parent's Saved flag during
            // construction.
            this.ShiftId = shiftid;
            this.JobCardId = jobCardId;
            this.ProductionSummaryLaborUsage = labusage;
            this.Labor = labusage.LaborType;
            this.Hrs = labusage.LaborActualHrs.GetValueOrDefault();
            this.Qty = labusage.LaborCnt.GetValueOrDefault();

            connection = new HubConnectionBuilder().WithUrl($"{Services.DataConnection.host}/hubs/sync").WithAutomaticReconnect().Build();

            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            this.RefreshRemoteDataCommand = new Command(RefreshRemoteData);
        }

        public Command RefreshRemoteDataCommand { get; }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        private async void connect()
        {
            // Each hub message starts RefreshRemoteData on a thread-pool task.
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
            { }

        }
        public async Task RefreshLocalData()
        {

        }

        public async void RefreshRemoteData()
        {
            await App.DC.Sync2();
            await this.RefreshLocalData();
        }

        public void OnAppearing()
        {
        }


        public string ShiftId
        {
            get => shiftId;
            set { SetProperty(ref shiftId, value); this.loadShiftData(value); }
        }
        public string Labor
        {
            get => labor;
            set => SetProperty(ref labor, value);
        }

        private decimal qty;

        public decimal Qty
        {
            get
            {
                return qty;
            }
            set
            {
                SetProperty(ref qty, value);
                if (updateHrs)
                {
                    // With a loaded multiplier of 8, a Qty of 3 gives Hrs 24. The Hrs setter then
                    // sees 24 equal to 3 × 8 and keeps updateHrs on.
                    this.Hrs = Qty * LaborMultiplier;
                }
                _vm.Saved = false;
            }
        }

        bool updateHrs = false;

        private decimal hrs;

        public decimal Hrs
        {
            get { return hrs; }
            set { SetProperty(ref hrs, value);
                // Any Hrs that differs from Qty × LaborMultiplier turns automatic hours off for
                // good, since nothing here sets updateHrs back to true. Typing 20 with Qty 3 and
                // multiplier 8 stops later Qty changes from touching Hrs. During construction the
                // multiplier is still 0, so stored non-zero hours also turn it off.
                if (this.Hrs != Qty * LaborMultiplier)
                {
                    updateHrs= false;
                }
                _vm.Saved = false; }
        }



        public string JobCardId { get => jobCardId; set => SetProperty(ref jobCardId, value); }

        private string labor;

        public Shift Shift { get; set; }
        public decimal LaborMultiplier { get; set; }
        public async void loadShiftData(string shiftId)
        {
            try
            {

                Shift result = await DataStore.GetShiftAsync(shiftId);
                // LaborMultiplier is reset to 0 and stays 0 when the stored value cannot be read,
                // so automatic hours then come out as 0.
                LaborMultiplier = 0;
                try
                {
                    LaborMultiplier = await DataStore.GetDecimalSV("LaborMultiplier");
                }
                catch (Exception) { }

                this.Shift = result;
                Jobcard j = await DataStore.GetJobcardAsync(this.jobCardId);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Copies the editor values into the row given to the constructor and flags it dirty before
        /// replacing the stored row. Both the created and updated stamps take the current local
        /// time and user on every call.
        /// </summary>
        public async void Save()
        {
            ProductionSummaryLaborUsage.LaborType = Labor;
            ProductionSummaryLaborUsage.LaborActualHrs = Hrs;
            ProductionSummaryLaborUsage.LaborCnt =Qty;
            ProductionSummaryLaborUsage.CreatedOn = DateTime.Now;
            ProductionSummaryLaborUsage.CreatedBy = App.UserId;
            ProductionSummaryLaborUsage.UpdatedOn = DateTime.Now;
            ProductionSummaryLaborUsage.UpdatedBy = App.UserId;
            ProductionSummaryLaborUsage.isDirty = true;
            await DataStore.ReplaceProductionSummaryLaborUsage(ProductionSummaryLaborUsage);
        }
    }
}
