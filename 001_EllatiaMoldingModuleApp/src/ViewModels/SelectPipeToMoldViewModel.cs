/*
 * Lets an operator assign the pipes of a shift to numbered molds and then start a molding session
 * for them. Setting ShiftId through Shell navigation loads the shift, its job card line item and
 * the job card for the header, and fills MoldablePipes from the store. A tap gives a pipe the
 * lowest free mold number and a double tap clears it, while Selected tracks whether every mold
 * from 1 to NumberOfMolds is taken. Start updates each assigned pipe's stored mold item with a
 * shared session id and the pour settings received as query parameters. It then syncs and sends a
 * hub message when the SignalR connection is up, and navigates to the add-mold-item page carrying
 * the same settings.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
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
    public class SelectPipeToMoldViewModel : BaseViewModel
    {
        private string shiftId;
        private string lineItemId;
        private string jobCardId;
        private string oDId;
        private string wTId;
        private string colorBand;
        private string jobcardNo;
        private string customer;
        int cnt;
        private bool selected;
        /// <summary>
        /// NumberOfMolds is a double compared against int counters in the mold loops, so a value
        /// such as 3.5 lets them run through mold 3 only.
        /// </summary>
        private double numberOfMolds;
        private string injectionHeadOperator;
        private string mixingMethodRatio;
        private decimal currentAmbiantTemperature;
        private decimal fastGPM;
        private decimal slowGPM;

        public decimal FastGPM
        {
            get => fastGPM;
            set => SetProperty(ref fastGPM, value);
        }
        public decimal SlowGPM
        {
            get => slowGPM;
            set => SetProperty(ref slowGPM, value);
        }

        public double NumberOfMolds { get => numberOfMolds; set => SetProperty(ref numberOfMolds, value); }

        public string InjectionHeadOperator { get => injectionHeadOperator; set => SetProperty(ref injectionHeadOperator, value); }
        public string MixingMethodRatio { get => mixingMethodRatio; set => SetProperty(ref mixingMethodRatio, value); }
        public decimal AmbiantTemp { get => currentAmbiantTemperature; set => SetProperty(ref currentAmbiantTemperature, value); }

        private HubConnection connection;
        private bool _isConnected;

        public ObservableCollection<MoldablePipe> MoldablePipes { get; }
        public Command LoadItemsCommand { get; }
        public Command StartCommand { get; }
        public Command<MoldablePipe> ItemTapped { get; }
        public Command<MoldablePipe> ItemDoubleTapped { get; }

        public SelectPipeToMoldViewModel()
        {
            Title = "Select Pipe To Be Molded";
            cnt = 0;

            MoldablePipes = new ObservableCollection<MoldablePipe>();
            // The pipe list is filled by loadShiftData when ShiftId is set, not by this command.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            // A single tap assigns a mold and a double tap removes it; both commands receive the
            // tapped MoldablePipe row.
            ItemTapped = new Command<MoldablePipe>(OnItemSelected);
            ItemDoubleTapped = new Command<MoldablePipe>(OnItemDeSelected);

            StartCommand = new Command(Start);


            // Built once per view model with automatic reconnect. It is not started here, only by
            // connect() when Start finds it not connected.
            connection = new HubConnectionBuilder()
                .WithUrl(DataConnection.host + "/hubs/sync")
                .WithAutomaticReconnect()
                .Build();
            // Reconnected and Closed both recompute IsConnected from the live connection state, so
            // the bound indicator follows the hub.
            connection.Reconnected += async (connectionId) =>
            {
                IsConnected = (connection.State == HubConnectionState.Connected);
            };
            connection.Closed += async (error) =>
            {
                IsConnected = (connection.State == HubConnectionState.Connected);
                // Random.Next(0, 5) yields 0 to 4, so the restart waits 0, 1, 2, 3 or 4 whole
                // seconds after the connection closes.
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = (connection.State == HubConnectionState.Connected);
            };

            RefreshRemoteDataCommand = new Command(RefreshRemoteData);
        }

        public Command RefreshRemoteDataCommand { get; }

        public bool IsConnected
        {

            get => _isConnected;
            set
            {

                SetProperty(ref _isConnected, value);
            }
        }
        /// <summary>
        /// Registers the ReceiveMessage handler first, then calls StartAsync only from the
        /// Disconnected state. In any other state the start is skipped.
        /// </summary>
        private async void connect()
        {

            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                // The refresh is pushed onto a pool task so the hub callback returns without
                // waiting for the sync.
                Task.Run(async () =>
                {
                    RefreshRemoteData();

                });
            });

            try
            {
                if (connection.State == HubConnectionState.Disconnected)
                {
                    await connection.StartAsync();
                    IsConnected = (connection.State == HubConnectionState.Connected);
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
        /// Pulls remote changes with Sync2 before refreshing local data. It is async void, so
        /// callers such as the hub handler cannot await it or observe its errors.
        /// </summary>
        public async void RefreshRemoteData()
        {
            await App.DC.Sync2();
            await RefreshLocalData();
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            try
            {

            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Cleared in finally so the busy indicator stops even when loading throws.
                IsBusy = false;
            }
        }




        public void OnAppearing()
        {

        }

        public bool Selected { get => selected; set => SetProperty(ref selected, value); }

        /// <summary>
        /// Shell sets ShiftId from the query string. The setter starts loadShiftData without
        /// awaiting it, so it returns before the header and pipe list are loaded.
        /// </summary>
        public string ShiftId { get => shiftId; set { SetProperty(ref shiftId, value); loadShiftData(value); } }


        /// <summary>
        /// Checks each mold number from 1 to NumberOfMolds for at least one assigned pipe. With
        /// NumberOfMolds 3 and pipes on molds 1 and 3, mold 2 is empty and Selected becomes false.
        /// With NumberOfMolds 0 the loop does not run and Selected is true.
        /// </summary>
        private async void IsSelectedComplete()
        {
            bool allMoldsFilled = true;
            for (int i = 1; i <= NumberOfMolds; i++)
            {
                if (MoldablePipes.Count(en => en.Mold == i) == 0)
                {
                    allMoldsFilled = false;
                }
            }
            Selected = allMoldsFilled;
        }
        /// <summary>
        /// Repeats the same mold coverage check. When any mold is empty, nothing is written, there
        /// is no navigation, and only IsBusy is reset.
        /// </summary>
        private async void Start(object obj)
        {
            IsBusy = true;

            bool allMoldsFilled = true;
            for (int i = 1; i <= NumberOfMolds; i++)
            {
                if (MoldablePipes.Count(en => en.Mold == i) == 0)
                {
                    allMoldsFilled = false;
                }
            }
            // One session Guid is shared by every item written in this run and is also sent to
            // AddMoldItemPage as Session.
            var session = Guid.NewGuid();
            if (allMoldsFilled)
            {
                // Only pipes with a mold are written, in ascending mold order. LineItem holds the
                // mold item id captured in loadShiftData, which is used to fetch the stored item.
                foreach (var pipe in MoldablePipes.Where(en => en.Mold.HasValue).OrderBy(en => en.Mold))
                {
                    var item = await DataStore.GetMoldItemAsync(pipe.LineItem.ToString());
                    // The stored item is updated in place with user and time stamps, mold, session
                    // and the pour settings; LotNo is fixed at 1.
                    item.isDirty = true;
                    item.MoldingCreatedBy = App.UserId;
                    item.MoldingUpdatedBy = App.UserId;
                    item.MoldingCreatedOn = DateTime.Now;
                    item.MoldingUpdatedOn = DateTime.Now;

                    item.Mold = pipe.Mold;
                    item.Session = session;
                    item.FastGPM = FastGPM;
                    item.SlowGPM = SlowGPM;
                    item.LotNo = 1;
                    item.AmbiantTemp = AmbiantTemp;
                    item.MoldMixRatio = MixingMethodRatio;
                    
                    
                    
                        await DataStore.AddMoldItemAsync(item);

                }
               

                // When connected, local changes are synced first and then Send is invoked on the
                // hub. Otherwise connect() is started without awaiting and no sync runs in this
                // call.
                if(connection.State == HubConnectionState.Connected)
                {

                    await App.DC.Sync2();
                    await connection.InvokeAsync("Send", "hi");
                }
                else
                {
                    connect();
                }

                // Every pour setting and the session id are echoed in the query string of this
                // relative ../ route, so the next page can read the same values from it.
                await Shell.Current.GoToAsync($"../AddMoldItemPage?ShiftId={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&ODId={oDId}&WTId={wTId}&ColorBand={ColorBand}&Session={session}&FastGPM={FastGPM}&SlowGPM={SlowGPM}&MixingMethodRatio={MixingMethodRatio}&AmbiantTemp={AmbiantTemp}&InjectionHeadOperator={InjectionHeadOperator}&NumberOfMolds={NumberOfMolds}");
            }
            IsBusy = false;
        }

        /// <summary>
        /// Scans upward from 1 to the first mold number no pipe holds and gives it to the tapped
        /// pipe: with molds 1 and 2 taken and NumberOfMolds 3, the pipe gets 3. When every number
        /// is taken, i passes NumberOfMolds and the pipe keeps its current value. A pipe that
        /// already has a mold counts as holding it, so tapping it again moves it to the next free
        /// number.
        /// </summary>
        private async void OnItemSelected(MoldablePipe item)
        {
            if (item == null)
                return;
            int i = 1;
            i = 1;
            while (i <= NumberOfMolds && MoldablePipes.Count(en => en.Mold == i) > 0)
            {
                i++;
            }
            if (i <= NumberOfMolds)
                item.Mold = i;
            // Raised for the collection property itself; each row's Mold change already notifies
            // its own HasMold.
            OnPropertyChanged("MoldablePipes");

            IsSelectedComplete();

        }

        /// <summary>
        /// Clears the pipe's mold so that number becomes the lowest free one for the next tap.
        /// </summary>
        private async void OnItemDeSelected(MoldablePipe item)
        {
            if (item == null)
                return;

            item.Mold = null;
            OnPropertyChanged("MoldablePipes");
        }

        public string LineItemId
        {
            get => lineItemId;
            set
            {
                SetProperty(ref lineItemId, value);

            }

        }
        public string JobCardId { get => jobCardId; set => SetProperty(ref jobCardId, value); }
        public string ODId { get => oDId; set { SetProperty(ref oDId, value); OnPropertyChanged("Description"); } }
        public string WTId { get => wTId; set { SetProperty(ref wTId, value); OnPropertyChanged("Description"); } }
        public string ColorBand { get => colorBand; set { SetProperty(ref colorBand, value); OnPropertyChanged("Description"); } }
        /// <summary>
        /// Built from three notified parts, e.g. ODId "10", WTId "0.5" and ColorBand "Blue" give
        /// "10 OD x 0.5   Colorband: Blue".
        /// </summary>
        public string Description { get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand; }

        public string JobcardNo { get => jobcardNo; set => SetProperty(ref jobcardNo, value); }
        public string Customer { get => customer; set => SetProperty(ref customer, value); }




        public Shift Shift { get; set; }

        /// <summary>
        /// Chains three lookups: the shift, then its line item by JobCardLineItemId, then the job
        /// card. lineItemId and jobCardId are written straight to their fields, so no change notice
        /// is raised for them. ODId, WTId and ColorBand go through setters that also refresh
        /// Description.
        /// </summary>
        public async void loadShiftData(string shiftId)
        {
            try
            {
                Shift = await DataStore.GetShiftAsync(shiftId);
                var li = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                lineItemId = li.Id.ToString();
                jobCardId = li.JobCardId.ToString();
                ODId = li.PipeODId;
                WTId = li.PipeWTId;
                ColorBand = li.Color;
                var jc = await DataStore.GetJobcardAsync(jobCardId);
                // Null-conditional reads leave JobcardNo and Customer null when no job card is
                // found.
                JobcardNo = jc?.JobCardNo;
                Customer = jc?.Customer;

                foreach (var moldItem in (await DataStore.GetMoldablePipes(shiftId)))
                {
                    // Each row copies the pipe fields and keeps the mold item's Id as LineItem,
                    // which Start later uses to fetch and update that item.
                    MoldablePipes.Add(new MoldablePipe()
                    {
                        PipeId = moldItem.PipeId,
                        PipeNo = moldItem.PipeNo,
                        ProductionNumber = moldItem.ProdNo,
                        LineItem = moldItem.Id
                    });

                }

            }
            catch (Exception ex)
            {
                // Any failure in the chain ends the load and is reported with the exception
                // message; for example, a missing shift leaves Shift null and the next line
                // throws.
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

    }
    /// <summary>
    /// Row model for one pipe. Setting Mold also raises HasMold, so anything bound to that
    /// visibility updates with it.
    /// </summary>
    public class MoldablePipe : BaseViewModel
    {
        private int? mold;

        public Guid PipeId { get; set; }
        public string ProductionNumber { get; set; }
        public Guid LineItem { get; set; }
        public string PipeNo { get; set; }

        public int? Mold
        {
            get => mold;
            set
            {
                SetProperty(ref mold, value);
                OnPropertyChanged("HasMold");
            }
        }


        /// <summary>
        /// Visible when a mold number is set, Collapsed when Mold is null.
        /// </summary>
        public Visibility HasMold
        {
            get
            {
                if (Mold.HasValue)
                {
                    return Telerik.XamarinForms.Common.Visibility.Visible;
                }
                else
                {
                    return Telerik.XamarinForms.Common.Visibility.Collapsed;
                }


            }
        }


        public Guid? Session { get; set; }

        public string HiThere { get; set; }

    }
}
