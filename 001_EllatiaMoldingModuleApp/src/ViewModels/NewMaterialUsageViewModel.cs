/*
 * Drives the form that records usage of a received material lot against a job card. Shell supplies
 * MrId and JobCardId as query parameters. Save builds a MaterialUsage from them and the bound date
 * and quantity, stores it through DataStore and runs a sync. It then either calls the SignalR sync
 * hub or starts the connection, and navigates back. The hub connection is built in the constructor
 * and is not stopped in this class.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell assigns matching query parameters to MrId and JobCardId; OnSave needs both as GUID
    /// text to build the record.
    /// </summary>
    [QueryProperty(nameof(MrId), nameof(MrId))]
    [QueryProperty(nameof(JobCardId), nameof(JobCardId))]
    public class NewMaterialUsageViewModel : BaseViewModel
    {
        #region Backing Fields

        private Guid id;
        private string mrId;
        private string jobCardId;

        private DateTime date;



        private decimal? qty;
        private HubConnection connection;

        private bool _isConnected;
        #endregion



        #region Bindable Properties


        public string MrId
        {
            get => mrId;
            set => SetProperty(ref mrId, value);
        }

        public string JobCardId
        {
            get => jobCardId;
            set => SetProperty(ref jobCardId, value);
        }

        public Guid Id
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }

        public decimal? Qty
        {
            get => qty;
            set => SetProperty(ref qty, value);
        }
        #endregion


        public NewMaterialUsageViewModel()
        {
            Date = DateTime.Now;

            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();

            connection = new HubConnectionBuilder()
                             .WithUrl(DataConnection.host + "/hubs/sync")
                                              .WithAutomaticReconnect()
                                               .Build();

            connection.Reconnected += async (connectionId) => {
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            // Every close, whether stopped or faulted, waits 0 to 4 whole seconds and then starts
            // the connection again.
            connection.Closed += async (error) =>
            {
                IsConnected = connection.State == HubConnectionState.Connected;
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
                IsConnected = connection.State == HubConnectionState.Connected;
            };

            RefreshRemoteDataCommand = new Command(RefreshRemoteData);
        }







        #region Sync commands  

        /// <summary>  
        /// Gets the refresh remote data command.  
        /// </summary>  
        /// <value>The refresh remote data command.</value>  
        public Command RefreshRemoteDataCommand { get; }


        public Boolean IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
        #endregion

        /// <summary>
        /// Adds a ReceiveMessage handler that runs RefreshRemoteData on the thread pool, then
        /// starts the connection only from the Disconnected state; a failed start leaves
        /// IsConnected as it was.
        /// </summary>
        private async void connect()
        {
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
            {
            }

        }
        public async Task RefreshLocalData()
        {



        }

        /// <summary>
        /// Runs Sync2 and then RefreshLocalData; because it is async void, the hub handler and the
        /// command start it without awaiting it.
        /// </summary>
        public async void RefreshRemoteData()
        {


            await App.DC.Sync2();


            await RefreshLocalData();




        }


        public DateTime ToDay
        {
            get
            {
                return DateTime.Now;

            }
        }

        public async Task OnAppearing()
        {

        }


        /// <summary>
        /// Save is always enabled; OnSave checks MrId instead.
        /// </summary>
        private bool ValidateSave()
        {
            return true;
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSave()
        {
            // With no MrId nothing is saved and the page stays open.
            if (!string.IsNullOrEmpty(MrId))
            {
                if (MrId != Guid.NewGuid().ToString())
                {
                    // new Guid throws FormatException unless MrId is GUID text, and Guid.Parse
                    // does the same for JobCardId. UsedBy and the audit fields all take the
                    // current user.
                    MaterialUsage newItem = new MaterialUsage()
                    {
                        Id = Guid.NewGuid(),
                        Date = DateTime.SpecifyKind(Date, DateTimeKind.Local),
                        MaterialReceived = new Guid(MrId),
                        Qty=Qty,
                        UsedBy=App.UserId,
                        JobCardId=Guid.Parse(JobCardId),

                        CreatedBy = App.UserId,
                        CreatedOn = DateTimeOffset.Now,
                        UpdatedBy = App.UserId,
                        UpdatedOn = DateTimeOffset.Now,
                        isDirty = true,

                    };

                    await DataStore.AddMaterialUsageAsync(newItem);

                    // Unlike the receipt form, the sync here runs before the connection check,
                    // whether or not the hub is connected.
                    await App.DC.Sync2();
                    if (connection.State == HubConnectionState.Connected)
                    {
                        await connection.InvokeAsync("Send", "hi");
                    }
                    else
                    {
                        // connect is async void, so navigation below goes ahead while the
                        // connection is still starting.
                        this.connect();
                    }
                    await Shell.Current.GoToAsync("..");
                }

           
            }
     


        }
    }
}
