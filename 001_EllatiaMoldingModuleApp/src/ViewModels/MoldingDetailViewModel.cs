/*
 * Shows one molding shift with its molded tallies and stores the shift's mold count, injection
 * head operator and mix ratio as they are edited. Shell navigation sets ShiftId, and that runs
 * LoadItemId, which fetches the shift, its tallies, the job card line item and the job card.
 * SaveShift writes only after that load has set canSave. A SignalR hub connection retries on its
 * own and reruns Sync on each "ReceiveMessage"; Sync syncs data and rebuilds the tally list.
 * AddMold and tally selection both save the shift first, then navigate on with the shift's context
 * in the query string.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Views;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell assigns the ShiftId query parameter through this property during navigation, and the
    /// assignment starts the load.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    public class MoldingDetailViewModel : BaseViewModel
    {
        Guid sendid = new Guid();
        /// <summary>
        /// Built once per view model in the constructor, where its handlers are registered; connect
        /// starts it.
        /// </summary>
        HubConnection connection;
        private bool _isConnected;
        public ObservableCollection<MoldTally> MoldLineItems { get; }
        public Command SyncCommand { get; }
        public Command AddMoldCommand { get; }
        /// <summary>
        /// Job card context set by LoadItemId and forwarded in navigation query strings; lineItemId
        /// and jobCardId have no public property.
        /// </summary>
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

        string shiftId;

        Shift shift;
        MoldTally selectedItem;
        Guid Id;
        double numberOfMolds;
        string injectionHeadOperator;
        decimal currentAmbiantTemperature;
        decimal fastGPM;
        decimal slowGPM;
        /// <summary>
        /// Stays false until LoadItemId has filled every field, so the setters it calls along the
        /// way do not make SaveShift store a partly filled Shift; if the load throws, it stays
        /// false and edits are not stored.
        /// </summary>
        bool canSave = false;

        /// <summary>
        /// Saves the shift, then opens the pipe selection page with the shift and line item ids,
        /// pipe size, colour band and the page's current GPM, mix ratio, temperature, operator and
        /// mold count as query values. SaveShift is async void, so navigation starts without
        /// waiting for its store write. A failure is written to debug output and IsBusy is still
        /// cleared.
        /// </summary>
        public async void AddMold()
        {
            IsBusy = true;
            try
            {
                SaveShift();

                await Shell.Current.GoToAsync($"{nameof(SelectPipeToMoldPage)}?" +
                    $"{nameof(SelectPipeToMoldViewModel.ShiftId)}={ShiftId}&" +
                $"{nameof(SelectPipeToMoldViewModel.LineItemId)}={lineItemId}&" +
                $"{nameof(SelectPipeToMoldViewModel.JobCardId)}={jobCardId}&" +
                $"{nameof(SelectPipeToMoldViewModel.ODId)}={oDId}&" +
                $"{nameof(SelectPipeToMoldViewModel.WTId)}={wTId}&" +
                $"{nameof(SelectPipeToMoldViewModel.ColorBand)}={colorband}&" +
                $"{nameof(SelectPipeToMoldViewModel.FastGPM)}={FastGPM}&" +
                $"{nameof(SelectPipeToMoldViewModel.SlowGPM)}={SlowGPM}&" +
                $"{nameof(SelectPipeToMoldViewModel.MixingMethodRatio)}={MixingMethodRatio}&" +
                $"{nameof(SelectPipeToMoldViewModel.AmbiantTemp)}={AmbiantTemp}&" +
                $"{nameof(SelectPipeToMoldViewModel.InjectionHeadOperator)}={InjectionHeadOperator}&" +
                $"{nameof(SelectPipeToMoldViewModel.NumberOfMolds)}={NumberOfMolds}");
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Failed to Load OutboundItem");
            }
            IsBusy = false;
        }

        /// <summary>
        /// The NumberOfMolds setter calls SaveShift, which does nothing here because canSave is
        /// still false.
        /// </summary>
        public MoldingDetailViewModel()
        {
            NumberOfMolds = 4;
            MoldLineItems = new ObservableCollection<MoldTally>();
            AddMoldCommand = new Command(AddMold);
            SyncCommand = new Command(Sync);

            // WithAutomaticReconnect lets the client retry by itself after a drop; the Reconnected
            // handler only records the new state.
            connection = new HubConnectionBuilder()
                            .WithUrl($"{DataConnection.host}/hubs/sync")
                            .WithAutomaticReconnect()
                            .Build();

            connection.Reconnected += async connectionId =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // Runs when the connection ends for good, for example after automatic reconnection
            // gives up. It waits a random whole number of seconds, 0 to 4 because Random.Next(0,
            // 5) excludes 5, then starts again and records the state.
            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };
            // Any "ReceiveMessage" broadcast triggers a full Sync, and both arguments are ignored.
            // Sync is sent to the main thread because it rewrites MoldLineItems and other bound
            // properties.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                Device.BeginInvokeOnMainThread(Sync);
            });
        }

        /// <summary>
        /// Pulls remote changes through App.DC.Sync2, then rebuilds MoldLineItems from the store
        /// for the current shift. The rebuild is skipped when ShiftId is null or empty, as it is
        /// before navigation has supplied it.
        /// </summary>
        public async void Sync()
        {
            IsBusy = true;
            await App.DC.Sync2();
            if (!string.IsNullOrEmpty(ShiftId))
            {
                var moldedTallies = await DataStore.GetShiftLineItemsMoldedAsync(ShiftId);
                // Cleared first so the rebuild also drops tallies that no longer exist; the Id
                // check below then removes only repeats within the fetched list.
                MoldLineItems.Clear();
                foreach (var li in moldedTallies)
                {
                    if (MoldLineItems.Count(en => en.Id == li.Id) == 0)
                    {
                        // Each tally that has a GPM value overwrites the page value, so after the
                        // loop the last non-null value in list order wins. For example, FastGPM
                        // values 12, null and 15 leave 15. If all are null, the earlier value
                        // stays.
                        FastGPM = li.FastGPM ?? FastGPM;
                        SlowGPM = li.SlowGPM ?? SlowGPM;
                        MoldLineItems.Add(li);
                    }
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Starts the hub only from the Disconnected state, so calling it while connecting or
        /// connected does nothing. A StartAsync failure is caught and leaves IsConnected unchanged.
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
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// FastGPM, SlowGPM and AmbiantTemp are not written to the Shift; they only travel to the
        /// next page in AddMold's query string.
        /// </summary>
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
        /// <summary>
        /// NumberOfMolds, InjectionHeadOperator and MixingMethodRatio each call SaveShift after a
        /// change, so once canSave is set every edit rewrites the stored shift.
        /// </summary>
        public double NumberOfMolds
        {
            get => numberOfMolds;
            set
            {
                SetProperty(ref numberOfMolds, value);
                SaveShift();
            }
        }

        public string InjectionHeadOperator
        {
            get => injectionHeadOperator;
            set
            {
                SetProperty(ref injectionHeadOperator, value);
                SaveShift();
            }
        }
        string mixingMethodRatio = "";
        public string MixingMethodRatio
        {
            get => mixingMethodRatio;
            set
            {
                SetProperty(ref mixingMethodRatio, value);
                SaveShift();
            }
        }

        public decimal AmbiantTemp
        {
            get => currentAmbiantTemperature;
            set => SetProperty(ref currentAmbiantTemperature, value);
        }

        /// <summary>
        /// Any non-null selection opens that tally's page through UpdateInbound. Setting null, as
        /// OnAppearing does, clears the selection without navigating, so the same tally can be
        /// chosen again.
        /// </summary>
        public MoldTally SelectedItem
        {
            get => selectedItem;
            set
            {
                SetProperty(ref selectedItem, value);
                UpdateInbound(value);
            }
        }

        public Shift Shift
        {
            get => shift;
            set => SetProperty(ref shift, value);
        }

        public bool MenuIsOpen
        {
            get => SelectedItem != null;
        }


        /// <summary>
        /// Assigns the field without raising PropertyChanged, then starts LoadItemId, which is
        /// async void and is not awaited.
        /// </summary>
        public string ShiftId
        {
            get => shiftId;
            set
            {
                shiftId = value;
                LoadItemId(shiftId);
            }
        }

        /// <summary>
        /// ODId, WTId and ColorBand each raise Description's change as well, since Description is
        /// built from all three.
        /// </summary>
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

        /// <summary>
        /// For example, ODId "12", WTId "0.5" and ColorBand "Red" give "12 OD x 0.5   Colorband:
        /// Red"; a null part adds nothing.
        /// </summary>
        public string Description
        {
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

        /// <summary>
        /// Loads the page for one shift id in this order: the shift, its molded tallies, the job
        /// card line item the shift points to, then that line item's job card. Setters called along
        /// the way trigger SaveShift, which waits on canSave being set at the end. An exception,
        /// such as a missing record, is logged and leaves the later fields unset.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            IsBusy = true;
            try
            {
                // Cleared before loading so a new ShiftId does not mix in the previous shift's
                // tallies.
                MoldLineItems.Clear();
                Shift = await DataStore.GetShiftAsync(itemId);
                var moldedTallies = await DataStore.GetShiftLineItemsMoldedAsync(itemId);
                foreach (var li in moldedTallies)
                {
                    if (MoldLineItems.Count(en => en.Id == li.Id) == 0)
                    {
                        FastGPM = li.FastGPM ?? FastGPM;
                        SlowGPM = li.SlowGPM ?? SlowGPM;
                        MoldLineItems.Add(li);
                    }
                }
                var jobcardLineItem = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                lineItemId = jobcardLineItem.Id.ToString();
                jobCardId = jobcardLineItem.JobCardId.ToString();
                ODId = jobcardLineItem.PipeODId;
                WTId = jobcardLineItem.PipeWTId;
                ColorBand = jobcardLineItem.Color;

                var jc = await DataStore.GetJobcardAsync(jobCardId);
                JobcardNo = jc.JobCardNo;
                Customer = jc.Customer;
                // Converted to double for the page; SaveShift turns it back with Convert.ToInt32,
                // which rounds halves to even, so 4.5 becomes 4 and 5.5 becomes 6.
                NumberOfMolds = Convert.ToDouble(Shift.NumberOfMolds);
                // The displayed ratio comes from the stored "MixRatioDisplay" setting, not from
                // the shift record.
                MixingMethodRatio = await DataStore.GetStringSV("MixRatioDisplay");
                InjectionHeadOperator = Shift.InjectionHeadOperator;
                // From here on, edits through the setters are written back to the store.
                canSave = true;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Failed to Load Shift" + e);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Starts the hub if needed and resyncs. Sync is async void: it returns at its first await
        /// and sets IsBusy back to false when it finishes. Clearing SelectedItem lets a tally
        /// chosen on the last visit be chosen again.
        /// </summary>
        public void OnAppearing()
        {
            connect();
            Sync();
            IsBusy = true;
            SelectedItem = null;

        }

        public async void GetInboundTallies()
        {
            await App.DC.GetInboundTally();
            var Inbound = await DataStore.GetShiftLineItemsAsync(Shift.Id.ToString());
            foreach (var li in Inbound)
            {
                if (MoldLineItems.Count(en => en.Id == li.Id) == 0)
                {
                    MoldLineItems.Add(li);
                }
            }
        }
        /// <summary>
        /// Copies the page's mold count and operator, plus the "MixRatioDisplay" setting, onto the
        /// loaded Shift. It stamps the local time and App.UserId, sets isDirty and stores the shift
        /// with AddShiftAsync. It does nothing until LoadItemId has finished, and no caller awaits
        /// it.
        /// </summary>
        public async void SaveShift()
        {
            if (canSave)
            {
                Shift.NumberOfMolds = Convert.ToInt32(NumberOfMolds);
                var ratio = await DataStore.GetStringSV("MixRatioDisplay");
                Shift.MixingMethodRatio = ratio;
                Shift.InjectionHeadOperator = InjectionHeadOperator;
                Shift.UpdatedOn = DateTimeOffset.Now;
                Shift.UpdatedBy = App.UserId;
                Shift.isDirty = true;
                await DataStore.AddShiftAsync(Shift);
            }
        }
        /// <summary>
        /// Runs on every SelectedItem change and ignores null. Otherwise it saves the shift and
        /// pushes the item page relative to the current route. The page gets the tally's own
        /// Session, GPM, mix ratio and ambient temperature, together with the page's shift context,
        /// operator and mold count.
        /// </summary>
        public async void UpdateInbound(MoldTally moldTally)
        {
            if (moldTally != null)
            {
                SaveShift();
                await Shell.Current.GoToAsync($"./{nameof(AddMoldItemPage)}?" +
                $"{nameof(AddMoldItemViewModel.ShiftId)}={ShiftId}&" +
                $"{nameof(AddMoldItemViewModel.LineItemId)}={lineItemId}&" +
                $"{nameof(AddMoldItemViewModel.JobCardId)}={jobCardId}&" +
                $"{nameof(AddMoldItemViewModel.ODId)}={oDId}&" +
                $"{nameof(AddMoldItemViewModel.WTId)}={wTId}&" +
                $"{nameof(AddMoldItemViewModel.ColorBand)}={ColorBand}&" +
                $"{nameof(AddMoldItemViewModel.Session)}={moldTally.Session}&" +
                $"{nameof(AddMoldItemViewModel.FastGPM)}={moldTally.FastGPM}&" +
                $"{nameof(AddMoldItemViewModel.SlowGPM)}={moldTally.SlowGPM}&" +
                $"{nameof(AddMoldItemViewModel.MixingMethodRatio)}={moldTally.MoldMixRatio}&" +
                $"{nameof(AddMoldItemViewModel.AmbiantTemp)}={moldTally.AmbiantTemp}&" +
                $"{nameof(AddMoldItemViewModel.InjectionHeadOperator)}={InjectionHeadOperator}&" +
                $"{nameof(AddMoldItemViewModel.NumberOfMolds)}={NumberOfMolds}");
            }
        }
    }
}
