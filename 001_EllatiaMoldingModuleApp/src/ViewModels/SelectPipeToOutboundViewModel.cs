/*
 * Lets an operator assign the pipes of a shift to numbered molds and records a new mold tally for
 * each assigned pipe. Setting ShiftId through Shell navigation loads the shift, line item and job
 * card for the header, and fills MoldablePipes with OutboundPipe rows. A tap gives a pipe the
 * lowest free mold number and a double tap clears it, and both recompute Selected. Start builds
 * one MoldTally per assigned pipe with a shared session id, stores each one, and then navigates to
 * the add-mold-item page.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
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


    public class SelectPipeToOutboundViewModel : BaseViewModel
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
        private double numberOfMolds;

        public ObservableCollection<OutboundPipe> MoldablePipes { get; }
        public Command LoadItemsCommand { get; }
        public Command StartCommand { get; }
        public Command<OutboundPipe> ItemTapped { get; }
        public Command<OutboundPipe> ItemDoubleTapped { get; }
        public SelectPipeToOutboundViewModel()
        {
            Title = "Select Pipe To Be Processed";
            cnt = 0;

            MoldablePipes = new ObservableCollection<OutboundPipe>();
            // The list is filled by loadShiftData when ShiftId is set; this command only sets
            // IsBusy around its work.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            ItemTapped = new Command<OutboundPipe>(OnItemSelected);
            ItemDoubleTapped = new Command<OutboundPipe>(OnItemDeSelected);

            StartCommand = new Command(Start);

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
                IsBusy = false;
            }
        }




        /// <summary>
        /// Sets IsBusy when the page appears. In this class it is cleared only when the load
        /// command or Start finishes.
        /// </summary>
        public void OnAppearing()
        {
            IsBusy = true;
        }

        public bool Selected { get => selected; set => SetProperty(ref selected, value); }

        /// <summary>
        /// Shell sets ShiftId from the query string. The setter starts loadShiftData without
        /// awaiting it, so it returns before data arrives.
        /// </summary>
        public string ShiftId { get => shiftId; set { SetProperty(ref shiftId, value); loadShiftData(value); } }
        /// <summary>
        /// A double compared against int counters, so a value such as 2.5 makes the loops cover
        /// molds 1 and 2 only.
        /// </summary>
        public double NumberOfMolds { get => numberOfMolds; set => SetProperty(ref numberOfMolds, value); }
        /// <summary>
        /// True only when each mold from 1 to NumberOfMolds holds at least one pipe. Two pipes on
        /// mold 1 with NumberOfMolds 2 leave mold 2 empty and give false.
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
        /// Tallies are written only when every mold is covered; the navigation at the end runs in
        /// both cases.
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
            // One session Guid shared by all tallies written in this run.
            var pourSession = Guid.NewGuid();
            if (allMoldsFilled)
            {
                foreach (var pipe in MoldablePipes.Where(en => en.Mold.HasValue).OrderBy(en => en.Mold))
                {
                    // Each tally gets a fresh Id and is stamped with the current user and time.
                    // new Guid(...) needs JobCardId, LineItemId and ShiftId to hold GUID text and
                    // throws when any of them is null or not a GUID string. ProdSeriesNo is fixed
                    // at 1.
                    var item = new MoldTally()
                    {
                        Id = Guid.NewGuid(),
                        isDirty=true,
                        CreatedBy = App.UserId,
                        UpdatedBy = App.UserId,
                        CreatedOn = DateTime.Now,
                        UpdatedOn = DateTime.Now,
                        JobCardId = new Guid(JobCardId),
                        JobCardLineItemId = new Guid(LineItemId),
                        Mold = pipe.Mold,
                        Session = pourSession,
                        ShiftId = new Guid(ShiftId),
                        PipeId = pipe.PipeId,
                        PipeNo = pipe.PipeNo,
                        ProdNo = pipe.ProductionNumber,
                        ProdSeriesNo = 1,

                    };

                    await DataStore.AddMoldItemAsync(item);
                }
            }
            IsBusy = false;

            // Relative ../ route, so Shell leaves this page and shows AddMoldItemPage with the
            // shift, job card and pipe description values.
            await Shell.Current.GoToAsync($"../AddMoldItemPage?ShiftId={ShiftId}&LineItemId={lineItemId}&JobCardId={jobCardId}&ODId={oDId}&WTId={wTId}&ColorBand={ColorBand}");
        }

        /// <summary>
        /// Gives the tapped pipe the lowest mold number no pipe holds: with mold 1 taken and
        /// NumberOfMolds 2, it gets 2. When all numbers are taken it keeps its current value.
        /// </summary>
        private async void OnItemSelected(OutboundPipe item)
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
            OnPropertyChanged("MoldablePipes");

            IsSelectedComplete();

        }

        /// <summary>
        /// Clears the mold and recomputes Selected. Removing a pipe from a fully covered set turns
        /// Selected false unless another pipe shares that mold.
        /// </summary>
        private async void OnItemDeSelected(OutboundPipe item)
        {
            if (item == null)
                return;

            item.Mold = null;
            OnPropertyChanged("MoldablePipes");
            IsSelectedComplete();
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
        /// E.g. ODId "10", WTId "0.5" and ColorBand "Blue" give "10 OD x 0.5   Colorband: Blue";
        /// each of the three setters re-raises it.
        /// </summary>
        public string Description { get => ODId + " OD x " + WTId + "   Colorband: " + ColorBand; }

        public string JobcardNo { get => jobcardNo; set => SetProperty(ref jobcardNo, value); }
        public string Customer { get => customer; set => SetProperty(ref customer, value); }




        public Shift Shift { get; set; }

        /// <summary>
        /// Same chain as on the molding screen: shift, then line item by JobCardLineItemId, then
        /// job card. The ids go straight into fields, while the description parts use notifying
        /// setters.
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
                // Read without a null check, so a missing job card throws here and the catch below
                // reports it before any pipe rows are added.
                JobcardNo = jc.JobCardNo;
                Customer = jc.Customer;



                foreach (var moldItem in (await DataStore.GetMoldablePipes(shiftId)))
                {
                    // Rows copy the pipe id, number and production number only, because Start
                    // creates new tallies rather than updating stored items.
                    MoldablePipes.Add(new OutboundPipe()
                    {
                        PipeId = moldItem.PipeId,
                        PipeNo = moldItem.PipeNo,
                        ProductionNumber = moldItem.ProdNo,
                    });

                }




            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }

    }
    /// <summary>
    /// Row model for one pipe. Mold raises only its own change notice.
    /// </summary>
    public class OutboundPipe : BaseViewModel
    {
        private int? mold;

        public Guid PipeId { get; set; }
        public string ProductionNumber { get; set; }
        public string PipeNo { get; set; }

        public int? Mold
        {
            get => mold;
            set
            {
                SetProperty(ref mold, value);
            }
        }


        public Guid? Session { get; set; }

        public string HiThere { get; set; }

    }
}
