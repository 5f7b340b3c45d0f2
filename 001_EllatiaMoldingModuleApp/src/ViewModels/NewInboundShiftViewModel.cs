/*
 * Backs the form that creates a new shift for one job card line item. Shell sets
 * JobCardLineItemId, whose setter fills the pipe description, job card id, job card number and
 * customer from the store; setting JobCardId then loads that job card's WIP tallies. OnSave
 * refuses a shift that matches an existing one on action, day or night, date, job card and line
 * item. Otherwise it stores a new shift with computed start and end times, syncs and calls the hub
 * when connected, and returns to the active shifts page. A SignalR connection, started on
 * appearing, runs a background sync on each "ReceiveMessage".
 */
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.AspNetCore.SignalR.Client;

namespace Ellatia.MoldingModule.App.ViewModels
{
    [QueryProperty(nameof(JobCardLineItemId), nameof(JobCardLineItemId))]
    public class NewInboundShiftViewModel : BaseViewModel
    {
        HubConnection connection;
        /// <summary>
        /// Starts empty and is replaced by getWIP whenever JobCardId is set to a non-null value.
        /// </summary>
        public List<MoldTally> moldTallies;
        string action;
        string shiftDayNight;
        DateTime date;
        string jobCardId;
        string jobCardLineItemId;
        string oDId;
        string wTId;
        string colorBand;
        string plantLocaiton;
        TimeSpan lastCalibrationTime;
        decimal? volatageRequired;
        decimal? sandingGrid;
        decimal? beltSpeed;
        string jeepSN;
        string jobCardNo;
        string customer;
        private bool _isConnected;

        /// <summary>
        /// Action defaults to "Inbound" and Date to today at local midnight.
        /// </summary>
        public NewInboundShiftViewModel()
        {
            moldTallies = new List<MoldTally>();

            Action = "Inbound";
            Date = DateTime.Today;
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Any property change makes SaveCommand query ValidateSave again.
            this.PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
            // Built without automatic reconnect; the Closed handler below restarts it after a
            // random delay of 0 to 4 whole seconds (Random.Next(0, 5) excludes 5) and does not
            // update IsConnected.
            connection = new HubConnectionBuilder()
                .WithUrl($"{DataConnection.host}/hubs/sync")
                .Build();
            connection.Closed += async (error) =>
            {
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await connection.StartAsync();
            };
            // Both arguments are ignored, and the first is read as a MoldTally. Sync2 runs in a
            // thread-pool task, so the hub callback returns at once.
            connection.On<MoldTally, string>("ReceiveMessage", (ili, message) =>
            {
                Task.Run(async () => {
                    await App.DC.Sync2();
                });
            });
        }

        public void OnAppearing()
        {
            connect();
        }
        /// <summary>
        /// Starts only from Disconnected, and a StartAsync failure is caught. IsConnected is set
        /// only here and in OnSave.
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

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        private bool ValidateSave()
        {
            return true;
        }
        public string Action
        {
            get => action;
            set => SetProperty(ref action, value);
        }

        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }

        public string ShiftDayNight
        {
            get => shiftDayNight;
            set => SetProperty(ref shiftDayNight, value);
        }

        /// <summary>
        /// The setter starts getWIP without awaiting it, so moldTallies can hold the previous list
        /// until the fetch returns.
        /// </summary>
        public string JobCardId
        {
            get => jobCardId;
            set
            {
                SetProperty(ref jobCardId, value);
                getWIP();
            }
        }

        /// <summary>
        /// A null JobCardId leaves the current list in place.
        /// </summary>
        async Task getWIP()
        {
            if (JobCardId != null)
            {
                moldTallies = await DataStore.GetRealWIP(JobCardId);
            }
        }

        public string Description
        {
            get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand;
        }

        /// <summary>
        /// PopulateData is async void and runs without being awaited.
        /// </summary>
        public string JobCardLineItemId
        {
            get => jobCardLineItemId;
            set
            {
                SetProperty(ref jobCardLineItemId, value);
                PopulateData(value);
            }
        }
        public string JobCardNo
        {
            get => jobCardNo;
            set => SetProperty(ref jobCardNo, value);
        }
        public string Customer
        {
            get => customer;
            set => SetProperty(ref customer, value);
        }

        /// <summary>
        /// Loads the line item, then its job card. JobCardId is set from the line item's Guid
        /// before the job card lookup, so afterwards it holds Guid text that OnSave can parse.
        /// Setting it also starts getWIP.
        /// </summary>
        private async void PopulateData(string value)
        {
            var lineitem = await DataStore.GetLineItemAsync(value);
            ODId = lineitem.PipeODId;
            WTId = lineitem.PipeWTId;
            ColorBand = lineitem.Color;
            JobCardId = lineitem.JobCardId.ToString();

            var jobCard = await DataStore.GetJobcardAsync(JobCardId);
            JobCardNo = jobCard.JobCardNo;
            Customer = jobCard.Customer;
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



        public string PlantLocaiton
        {
            get => plantLocaiton;
            set => SetProperty(ref plantLocaiton, value);
        }

        public TimeSpan LastCalibrationTime
        {
            get => lastCalibrationTime;
            set => SetProperty(ref lastCalibrationTime, value);
        }

        public decimal? VolatageRequired
        {
            get => volatageRequired;
            set => SetProperty(ref volatageRequired, value);
        }

        public decimal? SandingGrid
        {
            get => sandingGrid;
            set => SetProperty(ref sandingGrid, value);
        }

        public decimal? BeltSpeed
        {
            get => beltSpeed;
            set => SetProperty(ref beltSpeed, value);
        }

        public string JeepSN
        {
            get => jeepSN;
            set => SetProperty(ref jeepSN, value);
        }

        public Command SaveCommand { get; }
        public Command CancelCommand { get; }

        private async void OnCancel()
        {
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Looks for an existing shift with the same Action, ShiftDayNight, Date, JobCardId and
        /// JobCardLineItemId, and creates one only when none is found. IsBusy is cleared on both
        /// paths before navigating or showing the alert.
        /// </summary>
        private async void OnSave()
        {
            IsBusy = true;
            var dupShifts = await DataStore.FindShiftsAsync(Action, ShiftDayNight, Date, JobCardId, JobCardLineItemId);
            if (dupShifts.Count() == 0)
            {
                // Times are Date relabelled as UTC plus an hour offset; SpecifyKind changes only
                // the Kind, not the clock value. "Day" runs 06:00 to 18:00. Any other value, null
                // included, counts as night: 18:00 to 30 hours, which is 06:00 the next day. new
                // Guid throws FormatException for text that is not a GUID.
                var shift = new Shift
                {
                    Id = Guid.NewGuid(),
                    Action = Action,
                    ShiftDayNight = ShiftDayNight,
                    Date = Date,
                    DateTimeStart = ShiftDayNight == "Day" ? DateTime.SpecifyKind(Date, DateTimeKind.Utc).AddHours(6) : DateTime.SpecifyKind(Date, DateTimeKind.Utc).AddHours(18),
                    DateTimeEnd = ShiftDayNight == "Day" ? DateTime.SpecifyKind(Date, DateTimeKind.Utc).AddHours(18) : DateTime.SpecifyKind(Date, DateTimeKind.Utc).AddHours(30),
                    JobCardId = new Guid(JobCardId),
                    JobCardNo = JobCardNo,
                    JobCardLineItemId = new Guid(JobCardLineItemId),
                    ODId = ODId,
                    WTId = WTId,
                    ColorBand = ColorBand,
                    PlantLocaiton = PlantLocaiton,
                    CreatedBy = App.UserId,
                    CreatedOn = DateTime.Now,
                    UpdatedBy = App.UserId,
                    UpdatedOn = DateTime.Now,
                    isDirty = true
                };
                await DataStore.AddShiftAsync(shift);
                // When the hub is connected, the new shift is synced and "Send" is invoked on the
                // hub. Otherwise the shift is stored but no sync or hub call is made, and
                // IsConnected is set false.
                if (connection.State == HubConnectionState.Connected)
                {
                    IsConnected = true;
                    await App.DC.Sync2();
                    await connection.InvokeAsync("Send", "hi");
                }
                else
                {
                    IsConnected = false;
                }

                IsBusy = false;
                // An absolute route, so Shell goes straight to the active shifts page instead of
                // going back one level as OnCancel does.
                await Shell.Current.GoToAsync("//ActiveShiftsPage");
            }
            else
            {
                IsBusy = false;
                await Shell.Current.DisplayAlert("Shift", "this shift already exists", "OK");
            }
        }


    }
}
