/*
 * A Xamarin.Forms view model for one shift's detail screen. Shell hands it a shift id through a
 * query parameter. It then loads the shift, its job card line item and the job card, and fills
 * bindable counts and footage totals for inbound, molding and outbound work from the data store.
 * Navigation commands open related pages, falling back to App.CurrentShift when no shift id has
 * been set. The calculated flag stops loadcounts from running twice for the same load, and every
 * caller clears it before recounting. The work-in-progress list fetched with the totals feeds the
 * WIP command, which moves those items onto this shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Ellatia.MoldingModule.App.Views;
using Ellatia.MoldingModule.App.Models;

using Xamarin.Essentials;
using Microsoft.AspNetCore.SignalR.Client;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// Shell copies the ShiftId query parameter of the route into the ShiftId property, and that
    /// property's setter is what starts loading.
    /// </summary>
    [QueryProperty(nameof(ShiftId), nameof(ShiftId))]
    public class ShiftDetailViewModel : BaseViewModel
    {
        HubConnection connection;
        public ShiftDetailViewModel()
        {
            // Starting with calculated false lets the first loadcounts call actually run.
            calculated = false;
            Wipcnt = 0;
            GoToInboundCommand = new Command(GoToInbound);
            GoToMoldingCommand = new Command(GoToMolding);
            GoToOutboundCommand = new Command(GoToOutbound);
            GoToQCReportCommand = new Command(GoToQCReport);
            GoToProductionSummaryCommand = new Command(GoToProductionSummary);
            GoToDownTimeCommand = new Command(GoToDownTime);
            GoToMaterialsCommand = new Command(GoToMaterial);
            // Refresh goes through loadcountsAgain, so it syncs before recounting rather than only
            // re-reading local totals.
            RefreshCommand = new Command(loadcountsAgain);
            WIPCommand = new Command(MoveWip);
        }
        private bool _isConnected;

        string oDId;
        string wTId;
        string lineItemId;
        /// <summary>
        /// Set by LoadItemId from the line item and reused by GoToMaterial and loadcounts, so those
        /// depend on a load having finished or on the lookup in GoToMaterial.
        /// </summary>
        string jobCardId;

        string colorband;

        string jobcardNo;
        string customer;

        string shiftId;

        Shift shift;

        int inboundCount;
        decimal inboundFootage;
        decimal inboundFootageAccepted;
        decimal inboundFootageRejected;

        int moldingCount;
        decimal moldingFootage;
        decimal moldingSpanAverage;

        int outboundCount;
        decimal outboundFootage;

        decimal inboundAcceptedCount;
        decimal inboundAcceptedFootage;

        int inboundRepairCount;

        int wipcnt;

        /// <summary>
        /// Becomes true as soon as loadcounts starts for the current shift, so further calls do
        /// nothing until LoadItemId, loadcountsAgain or OnAppearing reset it.
        /// </summary>
        bool calculated;
        /// <summary>
        /// Filled by loadcounts with the items GetRealWIP returns for this job card and shift;
        /// MoveWip walks this list.
        /// </summary>
        List<MoldTally> wips;

        public Command GoToInboundCommand { get; }
        public Command GoToMoldingCommand { get; }
        public Command GoToOutboundCommand { get; }

        public Command GoToQCReportCommand { get; }
        public Command GoToDownTimeCommand { get; }

        public Command GoToMaterialsCommand { get; }
        public Command GoToProductionSummaryCommand { get; }
        public Command RefreshCommand { get; }
        public Command WIPCommand { get; }

        /// <summary>
        /// Nothing happens when the list is empty or the user answers no. Otherwise each item is
        /// reassigned to this shift, flagged dirty and saved one at a time, and the totals are then
        /// resynced.
        /// </summary>
        private async void MoveWip(object obj)

        {
            
            if(wips.Count() > 0)
            {
                var response = await Shell.Current.DisplayAlert("WIP", "There are some Pipe in WIP would you like to move them to this Shift", "yes", "no");
                int moved = 0;
                if (response)
                {
                    foreach(var item in wips)
                    {
                        // The shift id string is parsed with new Guid, so ShiftId must hold a GUID
                        // in a format Guid accepts when this runs.
                        item.ShiftId = new Guid(this.ShiftId);
                        item.isDirty = true;
                        await this.DataStore.AddMoldItemAsync(item);
                        moved++;
                    }
                    // Resync and recount so Wipcnt, and with it WipVisible, reflect the moved
                    // items.
                    loadcountsAgain();
                    await Shell.Current.DisplayAlert("WIP", moved.ToString()+"to this shift", "yes", "no");


                }



            }
        }
         
        /// <summary>
        /// When no shift id arrived by query, the current app shift is used. Assigning ShiftId also
        /// starts LoadItemId through the setter, which is not awaited before navigating.
        /// </summary>
        public async void GoToInbound()
        {
            if (ShiftId == null)
            {
                ShiftId = App.CurrentShift.Id.ToString();
                Shift = App.CurrentShift;
            }
            IsBusy = true;
            // The target page receives the shift id as its own ShiftId query parameter, the same
            // way this view model received it.
            await Shell.Current.GoToAsync($"{nameof(InboundDetailPage)}?{nameof(InboundDetailViewModel.ShiftId)}={ShiftId}");
            IsBusy = false;
        }
        public async void GoToMolding()
        {
            if (ShiftId == null)
            {
                ShiftId = App.CurrentShift.Id.ToString();
                Shift = App.CurrentShift;
            }
            IsBusy = true;
            await Shell.Current.GoToAsync($"{nameof(MoldingDetailPage)}?{nameof(MoldingDetailViewModel.ShiftId)}={ShiftId}");
            IsBusy = false;
        }
        public async void GoToOutbound()
        {
            IsBusy = true;
            if (ShiftId == null)
            {
                ShiftId = App.CurrentShift.Id.ToString();
                Shift = App.CurrentShift;
            }
            await Shell.Current.GoToAsync($"{nameof(OutboundDetailPage)}?{nameof(OutboundDetailViewModel.ShiftId)}={ShiftId}");
            IsBusy = false;
        }
        public async void GoToQCReport()
        {
            if (ShiftId == null)
            {
                ShiftId = App.CurrentShift.Id.ToString();
                Shift = App.CurrentShift;
            }
            IsBusy = true;
            await Shell.Current.GoToAsync($"{nameof(ReportDetailPage)}?{nameof(ReportDetailViewModel.ShiftId)}={ShiftId}");
            IsBusy = false;
        }
        public async void GoToMaterial()
        {
            if (ShiftId == null)
            {
                ShiftId = App.CurrentShift.Id.ToString();
                Shift = App.CurrentShift;
            }
            IsBusy = true;
            // The cached job card id is used when present. Otherwise the shift is fetched again
            // and its JobCardId taken, and the result is kept in jobCardId for later calls.
            jobCardId = jobCardId ?? (await DataStore.GetShiftAsync(ShiftId)).JobCardId.ToString();
            await Shell.Current.GoToAsync($"{nameof(MaterialsReceiptPage)}?{nameof(MaterialsReceiptViewModel.JobCardId)}={jobCardId}");
            IsBusy = false;
        }

        public async void GoToProductionSummary()
        {
            if (ShiftId == null)
            {
                ShiftId = App.CurrentShift.Id.ToString();
                Shift = App.CurrentShift;
            }

            IsBusy = true;
            // Unlike the inbound, molding, outbound and report pages, this route passes no shift
            // id, although the fallback above still sets ShiftId.
            await Shell.Current.GoToAsync($"{nameof(AddProductionSummaryPage)}");
            IsBusy = false;
        }

        public async void GoToDownTime()
        {


            if (ShiftId == null)
            {
                ShiftId = App.CurrentShift.Id.ToString();
                Shift = App.CurrentShift;
            }

            IsBusy = true;
            // Like the production summary route, this one passes no query parameter.
            await Shell.Current.GoToAsync($"{nameof(DownTimeEventsPage)}");
            IsBusy = false;
        }

        public Shift Shift
        {
            get => shift;
            set => SetProperty(ref shift, value);
        }

        /// <summary>
        /// WipVisible is computed from wipcnt, so the setter raises its change notice by hand to
        /// keep bindings in step.
        /// </summary>
        public int Wipcnt
        {
            get => wipcnt;
            set
            {
                SetProperty(ref wipcnt, value);
                OnPropertyChanged(nameof(WipVisible));
            }
        }

        public bool WipVisible
        {
            get { return wipcnt > 0; }
        }

        public int InboundCount
        {
            get => inboundCount;
            set => SetProperty(ref inboundCount, value);
        }
        public decimal InboundFootage
        {
            get => inboundFootage;
            set => SetProperty(ref inboundFootage, value);
        }
        public decimal InboundFootageAccepted
        {
            get => inboundFootageAccepted;
            set => SetProperty(ref inboundFootageAccepted, value);
        }
        public decimal InboundFootageRejected
        {
            get => inboundFootageRejected;
            set => SetProperty(ref inboundFootageRejected, value);
        }

        public int OutboundCount
        {
            get => outboundCount;
            set => SetProperty(ref outboundCount, value);
        }
        public decimal OutboundFootage
        {
            get => outboundFootage;
            set => SetProperty(ref outboundFootage, value);
        }

        public int MoldingCount
        {
            get => moldingCount;
            set => SetProperty(ref moldingCount, value);
        }
        public decimal MoldingFootage
        {
            get => moldingFootage;
            set => SetProperty(ref moldingFootage, value);
        }
        public decimal MoldingSpanAverage
        {
            get => moldingSpanAverage;
            set => SetProperty(ref moldingSpanAverage, value);
        }

        /// <summary>
        /// A null value keeps the previous id, but LoadItemId still gets the raw value and ignores
        /// null, so nothing reloads. The setter raises no property change of its own.
        /// </summary>
        public string ShiftId
        {
            get => shiftId;
            set
            {
                shiftId = value ?? shiftId;
                LoadItemId(value);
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
            get => colorband;
            set
            {
                SetProperty(ref colorband, value);
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Computed on each read; the ODId, WTId and ColorBand setters each raise its change
        /// notice. For example, 12, 0.5 and Red give "12 OD x 0.5   Colorband: Red".
        /// </summary>
        public string Description
        {
            get
            {
                return ODId + " OD x " + WTId + "   Colorband: " + ColorBand;
            }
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

        /// <summary>
        /// Loads in a chain: the shift by id, then its line item, then the job card named by the
        /// line item. Any exception along the way is shown to the user as an alert instead of
        /// propagating.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                if (itemId != null)
                {
                    Shift = await DataStore.GetShiftAsync(itemId);
                    var lineItem = await DataStore.GetLineItemAsync(Shift.JobCardLineItemId.ToString());
                    lineItemId = lineItem.Id.ToString();
                    jobCardId = lineItem.JobCardId.ToString();

                    ODId = lineItem.PipeODId;
                    WTId = lineItem.PipeWTId;
                    ColorBand = lineItem.Color;
                    // Shift.JobCardNo is only a first value; it is replaced below when the job
                    // card lookup returns a record.
                    JobcardNo = Shift.JobCardNo;

                    var jc = await DataStore.GetJobcardAsync(jobCardId);
                    if (jc != null)
                    {
                        JobcardNo = jc.JobCardNo;
                        Customer = jc.Customer;
                    }

                    // Cleared so the totals are recomputed for the newly loaded shift even if an
                    // earlier shift was already counted.
                    calculated = false;
                    loadcounts();

                }
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
        }
    }

        /// <summary>
        /// Sync2 is awaited before the flag is cleared, so the recount reads data after the sync
        /// has finished.
        /// </summary>
        private async void loadcountsAgain()
        {
            await App.DC.Sync2();
            calculated = false;
            loadcounts();
           }
        /// <summary>
        /// Runs the per-shift queries one after another and writes each result to its bindable
        /// property as it arrives. The flag is set before the first await, so a second call during
        /// those awaits returns at once.
        /// </summary>
        private async void loadcounts()
        {
            if (ShiftId != null && !calculated)
            {
                calculated = true;
                // Capturing the id keeps every query on the same shift even if ShiftId changes
                // while the awaits are in progress.
                var itemId = ShiftId;
                IsBusy = true;
                InboundCount = await DataStore.GetInboundCountPerShift(itemId);
                InboundFootage = await DataStore.GetInboundFootagePerShift(itemId);
                InboundFootageAccepted = await DataStore.GetInboundFootageAcceptedPerShift(itemId);
                InboundFootageRejected = await DataStore.GetInboundFootageRejectedPerShift(itemId);
                MoldingCount = await DataStore.GetMoldingCountPerShift(itemId);
                MoldingFootage = await DataStore.GetMoldingFootagePerShift(itemId);
                MoldingSpanAverage = await DataStore.GetMoldingSpanAverage(itemId);
                OutboundCount = await DataStore.GetOutboundCountPerShift(itemId);
                OutboundFootage = await DataStore.GetOutboundFootagePerShift(itemId);
                await DataStore.GetPrevShift(jobCardId, Shift);
                wips = await DataStore.GetRealWIP(jobCardId, ShiftId);
                // The count drives WipVisible, which shows the WIP option only when at least one
                // item is waiting.
                Wipcnt = wips.Count();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Recounts only when the loaded Shift matches ShiftId, that is, once LoadItemId has
        /// finished for the current id. Before that, LoadItemId does the counting itself.
        /// </summary>
        public async void OnAppearing()
        {
            if (ShiftId != null && Shift?.Id.ToString() == ShiftId)
            {
                calculated = false;
                loadcounts();
            }
        }


    }
}
