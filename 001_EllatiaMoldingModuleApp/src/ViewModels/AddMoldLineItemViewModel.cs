/*
 * Backs a molding entry page that collects per-mold entries for one shift and session. Shell
 * navigation fills the query properties. Setting ShiftId loads the shift, its job card line item
 * and its job card, which fill the pipe description and job card fields. Setting Session loads
 * that session's mold tallies and wraps each one in a child AddMoldItemViewModel inside
 * MoldablePipes. Save writes every child and then runs App.DC.Sync2, and OnDisAppearing calls
 * Save; a message from the SignalR sync hub can trigger a remote sync followed by a local refresh.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    [QueryProperty(nameof(ShiftId), "ShiftId")]
    [QueryProperty(nameof(LineItemId), "LineItemId")]
    [QueryProperty(nameof(JobCardId), "JobCardId")]
    [QueryProperty(nameof(ODId), "ODId")]
    [QueryProperty(nameof(WTId), "WTId")]
    [QueryProperty(nameof(ColorBand), "ColorBand")]
    [QueryProperty(nameof(FastGPM), "FastGPM")]
    [QueryProperty(nameof(SlowGPM), "SlowGPM")]
    [QueryProperty(nameof(MixingMethodRatio), "MixingMethodRatio")]
    [QueryProperty(nameof(AmbiantTemp), "AmbiantTemp")]
    [QueryProperty(nameof(InjectionHeadOperator), "InjectionHeadOperator")]
    [QueryProperty(nameof(NumberOfMolds), "NumberOfMolds")]
    [QueryProperty(nameof(Session), "Session")]
    public class AddMoldLineItemViewModel : BaseViewModel
    {
        Guid sendid = new Guid();
        HubConnection connection;
        /// <summary>
        ///To check the connection status to SignalR
        /// </summary>
        private bool _isConnected;

        public Command SaveCommand { get; }
        public AddMoldLineItemViewModel()
        {

            Title = "Molding";

            SaveCommand = new Command(Save);
            MoldablePipes = new ObservableCollection<AddMoldItemViewModel>();

            connection = new HubConnectionBuilder().WithUrl($"{Services.DataConnection.host}/hubs/sync").WithAutomaticReconnect().Build();

            
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
                // Waits a random whole number of seconds before restarting. Next(0, 5) returns 0
                // to 4, so the delay is 0 to 4000 ms, and clients closed at the same moment do not
                // all restart at once.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        private async void connect()
        {
            // Each incoming ReceiveMessage runs on a thread-pool task. A message whose text equals
            // sendid's string form is skipped, and any other message triggers RefreshRemoteData.
            // Each call to connect registers one more handler, so after repeated calls a single
            // message starts several refreshes.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Task.Run(async () =>
                {

                    if (sendid.ToString() != message.ToString())
                    {
                        RefreshRemoteData();
                    }
                });

            });

            try
            {
                // A start is attempted only from Disconnected, so a call while connecting or
                // connected does nothing. A failed start is swallowed and IsConnected keeps its
                // old value.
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
        { }

        /// <summary>
        /// Pulls server changes through App.DC.Sync2 before reloading local data. Because the
        /// method is async void, callers cannot await it or observe its errors.
        /// </summary>
        public async void RefreshRemoteData()
        {
            await App.DC.Sync2();
            await RefreshLocalData();
        }

        public void OnAppearing()
        {
            foreach (AddMoldItemViewModel mp in this.MoldablePipes)
                mp.RefreshLocalData();
        }

        /// <summary>
        /// Leaving the page triggers Save, so an incomplete form shows the Incomplete Form alert
        /// instead of syncing.
        /// </summary>
        public void OnDisAppearing()
        {
            Save();
        }

        public ObservableCollection<AddMoldItemViewModel> MoldablePipes
        {
            get;
            set;

        }

        private decimal fastGPM;
        public decimal FastGPM
        {
            get => fastGPM;
            set => SetProperty(ref fastGPM, value);
        }

        private decimal slowGPM;
        public decimal SlowGPM
        {
            get => slowGPM;
            set => SetProperty(ref slowGPM, value);
        }

        private int numberOfMolds;

        public int NumberOfMolds
        {
            get => numberOfMolds;
            set => SetProperty(ref numberOfMolds, value);
        }

        private string injectionHeadOperator;

        public string InjectionHeadOperator
        {
            get => injectionHeadOperator;
            set => SetProperty(ref injectionHeadOperator, value);
        }

        private string mixingMethodRatio;

        public string MixingMethodRatio
        {
            get => mixingMethodRatio;
            set => SetProperty(ref mixingMethodRatio, value);
        }

        private decimal currentAmbiantTemperature;
        public decimal AmbiantTemp
        {
            get => currentAmbiantTemperature;
            set => SetProperty(ref currentAmbiantTemperature, value);
        }

        private int moldcnt;

        public int MoldCnt
        {
            get => moldcnt;
            set => SetProperty(ref moldcnt, value);
        }

        private string shiftId;
        private string lineItemId;
        private string jobCardId;
        private string oDId;
        private string wTId;
        private string colorBand;
        private string jobcardNo;
        private string customer;

        //necessary for query properties to load the properties
        public string ShiftId
        {
            get => shiftId;
            // Besides storing the id, the setter starts the asynchronous shift load and returns
            // before that load completes.
            set { SetProperty(ref shiftId, value); loadShiftData(value); }
        }
        public string LineItemId
        {
            get => lineItemId;
            set => SetProperty(ref lineItemId, value);
        }
        public string JobCardId
        {
            get => jobCardId;
            set => SetProperty(ref jobCardId, value);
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
            get => colorBand;
            set { SetProperty(ref colorBand, value); OnPropertyChanged("Description"); }
        }


        /// <summary>
        /// Recomputed on every read, and the ODId, WTId and ColorBand setters raise its change
        /// notice. For ODId "12", WTId "0.5" and ColorBand "Red" it reads "12 OD x 0.5   Colorband:
        /// Red".
        /// </summary>
        public string Description
        {
            get => ODId + " OD x " + WTId + "   " + "Colorband: " + ColorBand;
        }

        public string JobcardNo { get => jobcardNo; set => SetProperty(ref jobcardNo, value); }
        public string Customer { get => customer; set => SetProperty(ref customer, value); }

        private string tank;

        public string Tank
        {
            get { return tank; }
            set { SetProperty(ref tank, value); }
        }

        private decimal mainResin;

        public decimal MainResin
        {
            get { return mainResin; }
            set { SetProperty(ref mainResin, value); }
        }

        private decimal catalyst;

        public decimal Catalyst
        {
            get { return catalyst; }
            set { SetProperty(ref catalyst, value); }
        }

        private decimal usageRate = 0;
        public decimal UsageRate
        {
            get { return usageRate; }
            set { SetProperty(ref usageRate, value); }
        }

        private string session;
        public string Session
        {
            get { return session; }
            // SetProperty's result gates the load, so assigning the same session twice does not
            // add its pipes twice.
            set { if (SetProperty(ref session, value)) loadPipeData(value); }
        }

        public Shift Shift { get; set; }
        /// <summary>
        /// Follows shift, then line item, then job card, with each fetch using an id from the
        /// previous result. lineItemId and jobCardId are written straight to the fields, so
        /// LineItemId and JobCardId raise no change notice. Pipe size and color go through their
        /// setters so that Description refreshes. A missing job card leaves JobcardNo and Customer
        /// null through the ?. operators.
        /// </summary>
        public async void loadShiftData(string shiftId)
        {
            try
            {
                Shift result = await DataStore.GetShiftAsync(shiftId);
                this.Shift = result;
                JobcardLineItem li = await DataStore.GetLineItemAsync(this.Shift.JobCardLineItemId.ToString());

                lineItemId = li.Id.ToString();
                jobCardId = li.JobCardId.ToString();
                ODId = li.PipeODId;
                WTId = li.PipeWTId;
                ColorBand = li.Color;
                Jobcard jc = await DataStore.GetJobcardAsync(jobCardId);
                this.JobcardNo = jc?.JobCardNo;
                this.Customer = jc?.Customer;
            }
            catch (Exception ex)
            {
                // The alert is shown only when a shift id was supplied; a failure with a null id
                // passes silently.
                if (shiftId != null)
                    await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Appends one child per mold tally, ordered by Mold ascending, without clearing the list
        /// first. Each child receives ShiftId, LineItemId, the pipe fields, the GPM values and the
        /// temperature as they stand at this moment. Values assigned after Session, or filled in
        /// later by loadShiftData, are not passed on to the children.
        /// </summary>
        public async void loadPipeData(string session)
        {
            try
            {
                var PipeResults = await DataStore.GetMoldPipesPerSession(session);
                foreach (MoldTally mt in PipeResults.OrderBy(en => en.Mold))
                {
                    this.MoldablePipes.Add(new AddMoldItemViewModel(ShiftId, LineItemId, jobCardId, ODId, WTId, ColorBand, mt.Id.ToString(),this.FastGPM,this.SlowGPM,this.AmbiantTemp));
                }
            }
            catch (Exception ex)
            {
                if (session != null)
                    await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        public async void Save()
        {
            // Every child must pass CanSave before any child is saved, so one incomplete entry
            // blocks the whole save. All returns true for an empty list, so with no pipes the
            // method still runs Sync2.
            if (this.MoldablePipes.All(en => en.CanSave()))
            {
                foreach (AddMoldItemViewModel mp in this.MoldablePipes)
                {
                    mp.Save();
                }

                await App.DC.Sync2();
            }
            else
            {
                await Shell.Current.DisplayAlert("Incomplete Form", "Please complete everything and try saving again", "OK");
            }
        }
    }
}
