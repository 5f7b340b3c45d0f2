/*
 * Backs the production summary form for the app's current shift. The constructor assigns ShiftId,
 * and that setter starts LoadShiftData. LoadShiftData computes footage, joints, coating hours and
 * material use from DataStore, overlays any stored summary for the shift, and builds one labor row
 * per job-card labor. Most numeric and text setters clear Saved, so edits after a load or save
 * show as unsaved. OnSave, OnSave1 (through Continue) and EndShift each copy the properties into a
 * new ProductionSummary, save the labor rows, write the summary to the local database and sync;
 * EndShift also ends the shift remotely and navigates away. A SignalR hub connection runs a remote
 * sync whenever a "ReceiveMessage" arrives.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.ViewModels
{
    /// <summary>
    /// IsBusy, DataStore, SetProperty and OnPropertyChanged used below are inherited from
    /// BaseViewModel rather than declared in this class.
    /// </summary>
    public class AddProductionSummaryViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for Saved; it starts false and is flipped by the many property setters and
        /// by the save methods.
        /// </summary>
        private bool saved = false;
        /// <summary>
        /// Filled only by LoadShiftData, from a stored summary's SignatureUpdatedOn converted to
        /// local time; the save methods do not read it.
        /// </summary>
        public DateTime SignatureDate
        {
            get => signatureDate;
            set => SetProperty(ref signatureDate, value);
        }

        /// <summary>
        /// Stays null until LoadShiftData either takes the stored summary's Id or generates a new
        /// Guid. Each save method casts it with (Guid), so a save that runs before that point
        /// throws InvalidOperationException.
        /// </summary>
        public Guid? ProductionSummaryId { get; set; }

        /// <summary>
        /// Filled by LoadShiftData with one row per job-card labor; OnSave, OnSave1 and EndShift
        /// call Save on every row before they write the summary.
        /// </summary>
        public ObservableCollection<AddProductionLaborTypeViewModel> ProductionLabors { get; set; }

        /// <summary>
        /// Each command is wired in the constructor: Save to OnSave, Continue to OnContinue,
        /// Recalculate to Recalculate, RefreshRemoteData to RefreshRemoteData, and EndShift to
        /// EndShift.
        /// </summary>
        public Command SaveCommand { get; }

        public Command EndShiftCommand { get; set; }
        public Command ContinueCommand { get; }
        public Command RecalculateCommand { get; }
        public Command RefreshRemoteDataCommand { get; }

        /// <summary>
        /// Hub connection built once per view model in the constructor and started by connect; the
        /// Closed and Reconnected handlers keep IsConnected current.
        /// </summary>
        HubConnection? connection;

        private bool _isConnected = false;
        /// <summary>
        /// Raises change notification so the view can show link status; it is refreshed after a
        /// start, a close and a reconnect.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        /// <summary>
        /// ShiftId is assigned last, after the commands, both collections and the hub connection
        /// exist, because its setter starts LoadShiftData, which adds rows to ProductionLabors.
        /// App.CurrentShift must already be set when this view model is created.
        /// </summary>
        public AddProductionSummaryViewModel()
        {
            SaveCommand = new Command(OnSave);
            ContinueCommand = new Command(OnContinue);
            RecalculateCommand = new Command(Recalculate);
            RefreshRemoteDataCommand = new Command(RefreshRemoteData);
            EndShiftCommand = new Command(EndShift);
            ProductionLabors = new ObservableCollection<AddProductionLaborTypeViewModel>();
            Labors = new ObservableCollection<ProductionSummaryLaborUsageViewModel>();

            // WithAutomaticReconnect makes the client retry on its own after a dropped link and
            // raise Reconnected; Closed fires once those retries give up or the connection stops.
            connection = new HubConnectionBuilder().WithUrl($"{DataConnection.host}/hubs/sync").WithAutomaticReconnect().Build();
            connection.Closed += connection_Closed;
            connection.Reconnected += Connection_Reconnected;
            // Neither string argument is read: any "ReceiveMessage" from the hub triggers a full
            // RefreshRemoteData. It runs on a thread-pool task, and the returned task is
            // discarded.
            connection.On<string, string>("ReceiveMessage", (ili, message) =>
            {
                _ = Task.Run(async () =>
                {
                    RefreshRemoteData();
                });

            });

            // This assignment fires the ShiftId setter, which raises PDFURI and starts the
            // asynchronous load of the whole form.
            ShiftId = App.CurrentShift.Id.ToString();
        }

        /// <summary>
        /// Delegates to connect. When the connection is already connected, connecting or
        /// reconnecting, the call does nothing.
        /// </summary>
        public void OnAppearing()
        {
            connect();
        }
        
        /// <summary>
        /// Starts the hub only from the Disconnected state, then records whether the start reached
        /// Connected. Any exception from StartAsync is caught and dropped, so IsConnected keeps its
        /// previous value.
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
            }
        }


        public async Task RefreshLocalData()
        {
        }
        /// <summary>
        /// Runs App.DC.Sync2 and then RefreshLocalData in sequence. Being async void, it cannot be
        /// awaited by the command or the hub handler that call it.
        /// </summary>
        public async void RefreshRemoteData() {
            await App.DC.Sync2();

            await RefreshLocalData();
        }

        /// <summary>
        /// Copies OD, WT, color band and job card id from the line item, then job card number and
        /// customer from that job card. The JobCardLineItemId setter calls it on every assignment.
        /// Because it is async void, its writes land once the awaits finish, not when the setter
        /// returns.
        /// </summary>
        private async void PopulateData(Guid value)
        {
            // Uses GetLineItemAsync, a different DataStore call from the GetJobCardLineItemAsync
            // used by Recalculate and LoadShiftData.
            var ili = await DataStore.GetLineItemAsync(value.ToString());
            ODId = ili.PipeODId;
            WTId = ili.PipeWTId;
            ColorBand = ili.Color;
            JobCardId = ili.JobCardId;
            var jc = await DataStore.GetJobcardAsync(JobCardId.ToString());
            JobCardNo = jc.JobCardNo;
            Customer = jc.Customer;
        }

        /// <summary>
        /// Repeats the computed half of LoadShiftData for the shift in the shiftId field. It uses
        /// the current JobCardLineItemId and neither reads the stored summary nor touches the labor
        /// rows. Every computed property it writes clears Saved.
        /// </summary>
        public async void Recalculate()
        {
            var shift = await DataStore.GetShiftAsync(shiftId);
            var ili = await DataStore.GetJobCardLineItemAsync(shift.JobCardLineItemId.ToString());

            var shiftLines = await DataStore.GetShiftLineItemsAsync(shiftId);

            // Exact, case-sensitive string comparisons with StatusOfPipeId, so stored status ids
            // must match these strings character for character.
            string rejectStatus = "32A285D9-C786-43A3-5F2D-08DA1C8D48EF";
            string acceptStatus = "AE926EB1-4251-4642-5F2B-08DA1C8D48EF";

            // Both filters are lazy LINQ queries, re-run each time they are enumerated.
            var acceptInboundLIs = shiftLines.Where(x => (x.StatusOfPipeId == acceptStatus));
            var rejectInboundLIs = shiftLines.Where(x => (x.StatusOfPipeId == rejectStatus));
            var pipeLines = await DataStore.GetShiftPipesAsync(shiftId);
            // A pipe belongs to a group when any line item in that group has a PipeId equal to the
            // pipe's Id; the match scans the filtered line items once per pipe.
            var acceptedPipes = pipeLines.Where(p => (acceptInboundLIs.Any(i=>i.PipeId==p.Id)));
            var rejectedPipes = pipeLines.Where(p => (rejectInboundLIs.Any(i=>i.PipeId == p.Id)));

            // OrderBy on a nullable key sorts nulls first, so t1 can be a line with no
            // MoldingCreatedOn; the null checks guard that case.
            var t1 = shiftLines.OrderBy(x => x.MoldingCreatedOn).FirstOrDefault();
            var t2 = shiftLines.OrderBy(x => x.MoldingCreatedOn).LastOrDefault();
            if (t2 != null && t2.MoldingCreatedOn != null && t1!= null && t1.MoldingCreatedOn != null)
            {
                var cof = t2.MoldingCreatedOn - t1.MoldingCreatedOn;
            }

            // ip1 is the line with the earliest CreatedOn and ip2 the one with the latest
            // OutboundCreatedOn. Since nulls sort first, a line with no CreatedOn becomes ip1 and
            // leaves the coating time at zero.
            var ip1 = shiftLines.OrderBy(x => x.CreatedOn).FirstOrDefault();
            var ip2 = shiftLines.OrderBy(x => x.OutboundCreatedOn).LastOrDefault();

            // Zero unless both ends exist. Example: first CreatedOn 06:00 and last
            // OutboundCreatedOn 15:30 give a span of 9 h 30 min.
            var coatingTime = new TimeSpan();
            if (ip1 != null && ip1.CreatedOn != null && ip2 != null && ip2.OutboundCreatedOn != null)
            {
                coatingTime = ip2.OutboundCreatedOn.Value.Subtract(ip1.CreatedOn.Value);
            }
            // Each of these six DataStore totals is keyed by shift id, and each assignment goes
            // through a setter that clears Saved.
            ActualCoatedFootage = await DataStore.ActualCoatedFootage(shiftId);
            TotalGoodFootage = await DataStore.TotalGoodFootage(shiftId);
            RejectFootage = await DataStore.RejectedFootage(shiftId);
            WIP = await DataStore.WIPFootage(shiftId);
            GoodJoints = await DataStore.GoodJoints(shiftId);
            RejectJoints = await DataStore.RejectJoints(shiftId);
            // TotalHours converted to decimal; the 9 h 30 min example becomes 9.5. A span with an
            // earlier end would give a negative value.
            CoatingHrs = (decimal)coatingTime.TotalHours;
            // Plant shift hours are fixed at 12, whatever ShiftStart and ShiftEnd hold.
            PlantShiftHrs = (decimal?)12.0;

            // Shared flow total that drives the actual quantity of every material below.
            var totalTheoreticalFlow = await DataStore.GetFlowAmountInShift(shiftId);

            // Keyed by the JobCardLineItemId property, not by the line item fetched through the
            // shift above.
            var materials = await DataStore.GetJobCardLineItemMaterials(JobCardLineItemId.ToString());
            foreach (var material in materials)
            {
                // Contains is case-sensitive, so "resin" in lower case does not match. A
                // description holding two keywords updates both materials, and when several
                // materials match one keyword the last one wins. Actual use is flow × Density ×
                // MultiplicationFactorRatio: flow 100, density 1.1 and ratio 0.5 give 55.
                // Theoretical use is BudgetQty / TotalFootage × ActualCoatedFootage: 500 / 10000 ×
                // 2000 gives 100. A zero TotalFootage throws DivideByZeroException, and a null
                // operand makes the result null.
                if (material.Description.Contains("Resin"))
                {
                    ActualResinUsed = (totalTheoreticalFlow * material.Density) * material.MultiplicationFactorRatio;
                    TheoreticalResinUsed = ((material.BudgetQty / ili.TotalFootage) * ActualCoatedFootage);
                }
                if (material.Description.Contains("Catalyst"))
                {
                    ActualCatalystUsed = (totalTheoreticalFlow * material.Density) * material.MultiplicationFactorRatio;
                    TheoreticalCatalystUsed = ((material.BudgetQty / ili.TotalFootage) * ActualCoatedFootage);
                }
                if (material.Description.Contains("Dye"))
                {
                    ActualDyeUsed = (totalTheoreticalFlow * material.Density) * material.MultiplicationFactorRatio;
                    TheoreticalDyeUsed = ((material.BudgetQty / ili.TotalFootage) * ActualCoatedFootage);
                }
            }
        }

        /// <summary>
        /// Entry point for a shift, started by the ShiftId setter on every assignment. It first
        /// computes the same figures as Recalculate. It then overlays a stored summary when one
        /// exists, or else gives the form a fresh id. Finally it appends one labor row per job-card
        /// labor.
        /// </summary>
        public async void LoadShiftData(string shiftId)
        {
            var shift = await DataStore.GetShiftAsync(shiftId);
            // This assignment also starts PopulateData for the shift's line item.
            JobCardLineItemId = shift.JobCardLineItemId;
            JobCardId = shift.JobCardId;
            var ili = await DataStore.GetJobCardLineItemAsync(shift.JobCardLineItemId.ToString());

            var shiftLines = await DataStore.GetShiftLineItemsAsync(shiftId);
            var pipeLines = await DataStore.GetShiftPipesAsync(shiftId);

            string rejectStatus = "32A285D9-C786-43A3-5F2D-08DA1C8D48EF";
            string acceptStatus = "AE926EB1-4251-4642-5F2B-08DA1C8D48EF";

            var acceptInboundLIs = shiftLines.Where(x => (x.StatusOfPipeId == acceptStatus));
            var rejectInboundLIs = shiftLines.Where(x => (x.StatusOfPipeId == rejectStatus));
            // Materialized with ToList here, unlike the lazy queries in Recalculate.
            var acceptedPipes = pipeLines.Where(p => (acceptInboundLIs.Any(i => i.PipeId == p.Id))).ToList();
            var rejectedPipes = pipeLines.Where(p => (rejectInboundLIs.Any(i => i.PipeId == p.Id))).ToList();

            var t1 = shiftLines.OrderBy(x => x.MoldingCreatedOn).FirstOrDefault();
            var t2 = shiftLines.OrderBy(x => x.MoldingCreatedOn).LastOrDefault();
            if (t2 != null && t2.MoldingCreatedOn != null && t1 != null && t1.MoldingCreatedOn != null)
            {
                var cof = t2.MoldingCreatedOn - t1.MoldingCreatedOn;
            }

            var ip1 = shiftLines.OrderBy(x => x.CreatedOn).FirstOrDefault();
            var ip2 = shiftLines.OrderBy(x => x.OutboundCreatedOn).LastOrDefault();

            var coatingTime = new TimeSpan();
            if (ip1 != null && ip1.CreatedOn != null && ip2 != null && ip2.OutboundCreatedOn != null)
            {
                coatingTime = ip2.OutboundCreatedOn.Value.Subtract(ip1.CreatedOn.Value);
            }
            ActualCoatedFootage = await DataStore.ActualCoatedFootage(shiftId);
            TotalGoodFootage = await DataStore.TotalGoodFootage(shiftId);
            RejectFootage = await DataStore.RejectedFootage(shiftId);
            WIP = await DataStore.WIPFootage(shiftId);
            GoodJoints = await DataStore.GoodJoints(shiftId);
            RejectJoints = await DataStore.RejectJoints(shiftId);
            CoatingHrs = (decimal)coatingTime.TotalHours;
            PlantShiftHrs = (decimal?)12.0;

            var totalTheoreticalFlow = await DataStore.GetFlowAmountInShift(shiftId);

            var materials = await DataStore.GetJobCardLineItemMaterials(JobCardLineItemId.ToString());
            foreach (var material in materials)
            {
                if (material.Description.Contains("Resin"))
                {
                    ActualResinUsed = (totalTheoreticalFlow * material.Density) * material.MultiplicationFactorRatio;
                    TheoreticalResinUsed = ((material.BudgetQty / ili.TotalFootage) * ActualCoatedFootage);
                }
                if (material.Description.Contains("Catalyst"))
                {
                    ActualCatalystUsed = (totalTheoreticalFlow * material.Density) * material.MultiplicationFactorRatio;
                    TheoreticalCatalystUsed = ((material.BudgetQty / ili.TotalFootage) * ActualCoatedFootage);
                }
                if (material.Description.Contains("Dye"))
                {
                    ActualDyeUsed = (totalTheoreticalFlow * material.Density) * material.MultiplicationFactorRatio;
                    TheoreticalDyeUsed = ((material.BudgetQty / ili.TotalFootage) * ActualCoatedFootage);
                }
            }

            // When a summary is already stored for this shift, its values replace the freshly
            // computed ones written above.
            var shiftSummary = await DataStore.GetProductionSummaryAsync(shiftId);

            if (shiftSummary != null)
            {
                // Marks the form as an existing record, so the save methods skip setting CreatedOn
                // and CreatedBy.
                this.isNew = false;
                this.ProductionSummaryId = shiftSummary.Id;
                Action = shiftSummary.Action;
                InboundShiftId = App.CurrentShift.Id;

                ShiftDayNight = shiftSummary.ShiftDayNight;
                Date = shiftSummary.Date;
                ShiftStart = shiftSummary.ShiftStart;
                ShiftEnd = shiftSummary.ShiftEnd;
                JobCardId = shiftSummary.JobCardId;
                // Reassigning the line item id runs PopulateData a second time, now for the stored
                // line item.
                JobCardLineItemId = shiftSummary.JobCardLineItemId;
                ODId = shiftSummary.ODId;
                WTId = shiftSummary.WTId;
                ColorBand = shiftSummary.ColorBand;
                InjectionOperator = shiftSummary.InjectionOperator;
                PlantLocaiton = shiftSummary.PlantLocaiton;

                InboundShiftId = App.CurrentShift.Id;
                MoldingShiftId = App.CurrentShift.Id;
                OutboundShiftId = App.CurrentShift.Id;

                // Stored figures win over the computed ones, so reopening a saved shift shows what
                // was saved rather than a recalculation.
                ActualCoatedFootage = shiftSummary.ActualCoatedFootage;
                TotalGoodFootage = shiftSummary.TotalGoodFootage;
                RejectFootage = shiftSummary.RejectFootage;
                WIP = shiftSummary.WIP;
                GoodJoints = shiftSummary.GoodJoints;
                RejectJoints = shiftSummary.RejectJoints;
                CoatingHrs = shiftSummary.CoatingHrs;
                PlantShiftHrs = shiftSummary.PlantShiftHrs;
                ActualResinUsed = shiftSummary.ActualResinUsed;
                ActualCatalystUsed = shiftSummary.ActualCatalystUsed;
                ActualDyeUsed = shiftSummary.ActualDyeUsed;
                TheoreticalResinUsed = shiftSummary.TheoreticalResinUsed;
                TheoreticalCatalystUsed = shiftSummary.TheoreticalCatalystUsed;
                TheoreticalDyeUsed = shiftSummary.TheoreticalDyeUsed;
                VarianceResinUsed = shiftSummary.VarianceResinUsed;
                VarianceCatalystUsed = shiftSummary.VarianceCatalystUsed;
                VarianceDyeUsed = shiftSummary.VarianceDyeUsed;
                SafetyConcerns = shiftSummary.SafetyConcerns;
                QualityConcerns = shiftSummary.QualityConcerns;
                ExecutionPoints = shiftSummary.ExecutionPoints;
                AnyAreaofSupportNeeded = shiftSummary.AnyAreaofSupportNeeded;
                MgrOnShift = shiftSummary.MgrOnShift;

                if (shiftSummary.SignatureUpdatedOn != null)
                {
                    // The cast assumes SignatureUpdatedOn holds a DateTimeOffset; LocalDateTime
                    // turns it into device-local time.
                    SignatureDate = ((DateTimeOffset)shiftSummary.SignatureUpdatedOn).LocalDateTime;
                }

                // Set after all the property writes, because every setter above cleared Saved.
                Saved = true;
            }
            else
            {
                Saved = false;
                // A new id exists before the labor rows are built, so those rows and a later save
                // share the same ProductionCardSummaryId.
                this.ProductionSummaryId = Guid.NewGuid();
            }

            // Uses JobCardId as it stands now, which is the stored summary's value when one was
            // found.
            var labors = await DataStore.GetJobCardLaborAsync(JobCardId.ToString());

            // ProductionLabors is not cleared first, so each run of this method appends another
            // set of rows.
            foreach (var l in labors)
            {
                // This candidate, with a fresh Id, is used as the lookup key. When a usage is
                // stored, the stored one replaces it, so the fresh Id only survives for labor with
                // no saved usage.
                ProductionSummaryLaborUsage laborUsage = new ProductionSummaryLaborUsage { Id = Guid.NewGuid(), LaborType = l.LaborId, ProductionCardSummaryId = ProductionSummaryId.Value };
                var storedUsage = await DataStore.GetProductionSummaryLaborUsage(laborUsage);
                if (storedUsage != null)
                {
                    laborUsage = storedUsage;
                }
                // Each row gets this view model, the current shift id and the job card id as
                // strings, along with the usage it edits.
                ProductionLabors.Add(new AddProductionLaborTypeViewModel(this,App.CurrentShift.Id.ToString(), JobCardId.ToString(), laborUsage));
            }
            if (shiftSummary != null)
            {
                Saved = true;
            }
        }

        public ObservableCollection<ProductionSummaryLaborUsageViewModel> Labors { get; set; }


        private string action;
        public string Action
        {
            get => action;
            set => SetProperty(ref action, value);
        }
        /// <summary>
        /// Read directly by Recalculate, so that method always uses the last shift assigned here.
        /// </summary>
        private string shiftId;
        public string ShiftId
        {
            get => shiftId;
            // The setter ignores whether SetProperty saw a change, so assigning the same id
            // reloads the form and appends labor rows again.
            set
            {
                SetProperty(ref shiftId, value);
                OnPropertyChanged("PDFURI");
                LoadShiftData(value);
            }
        }

        /// <summary>
        /// Computed on each read from the configured production card URL and the shift id, e.g.
        /// "&lt;base&gt;/&lt;shiftId&gt;"; ShiftId raises its change notification.
        /// </summary>
        public string PDFURI
        {
            get
            {
                return DataConnection.GetProdcutionCardUrl + "/" + ShiftId;
            }
        }

        /// <summary>
        /// Reads a comma-separated list stored under "PlantManagerReviewList" and offers each entry
        /// as a button. The result is the text of the tapped button, "Cancel" included. Entries are
        /// not trimmed, so a space after a comma stays in the label.
        /// </summary>
        public async Task<string?> GetReport()
        {
            var str = await DataStore.GetStringSV("PlantManagerReviewList");
            return await Shell.Current.DisplayActionSheet("Report To View", "Cancel", null , str.Split(','));
        }
      
        private string shiftDayNight;
        public string ShiftDayNight
        {
            get => shiftDayNight;
            set => SetProperty(ref shiftDayNight, value);
        }
        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public int ShiftDayNightIndex { get; set; }

        private DateTime date;
        public DateTime Date
        {
            get => date;
            set => SetProperty(ref date, value);
        }
        private DateTimeOffset shiftStart;
        public DateTimeOffset ShiftStart
        {
            get => shiftStart;
            set => SetProperty(ref shiftStart, value);
        }

        /// <summary>
        /// False after most field edits; true after loading a stored summary or finishing any of
        /// the three save paths.
        /// </summary>
        public bool Saved
        {
            get => saved;
            set => SetProperty(ref saved, value);
        }

        private DateTimeOffset shiftEnd;
        public DateTimeOffset ShiftEnd
        {
            get => shiftEnd;
            set => SetProperty(ref shiftEnd, value);
        }

        private Guid jobCardId;
        public Guid JobCardId
        {
            get => jobCardId;
            set => SetProperty(ref jobCardId, value);
        }

        private Guid jobCardLineItemId;
        public Guid JobCardLineItemId
        {
            get => jobCardLineItemId;
            // Every assignment, even one with an unchanged value, starts PopulateData, which
            // overwrites ODId, WTId, ColorBand, JobCardId, JobCardNo and Customer.
            set
            {
                SetProperty(ref jobCardLineItemId, value);
                PopulateData(value);
            }
        }
        private string? customer;
        public string Customer
        {
            get => customer;
            set => SetProperty(ref customer, value);
        }

        private string? odId;
        public string ODId
        {
            get => odId;
            set => SetProperty(ref odId, value);
        }
        private string? wtId;
        public string WTId
        {
            get => wtId;
            set => SetProperty(ref wtId, value);
        }

        private string? colorBand;
        public string ColorBand
        {
            get => colorBand;
            set => SetProperty(ref colorBand, value);
        }

        private string? jobCardNo;
        public string JobCardNo
        {
            get => jobCardNo;
            set => SetProperty(ref jobCardNo, value);
        }

        private string? injectionOperator;
        public string InjectionOperator
        {
            get => injectionOperator;
            set => SetProperty(ref injectionOperator, value);
        }
        private string? plantLocaiton;
        public string PlantLocaiton
        {
            get => plantLocaiton;
            set => SetProperty(ref plantLocaiton, value);
        }

        /// <summary>
        /// The three save methods set all three shift ids to App.CurrentShift.Id and do not read
        /// these properties.
        /// </summary>
        private Guid? inboundShiftId;
        public Guid? InboundShiftId
        {
            get => inboundShiftId;
            set => SetProperty(ref inboundShiftId, value);
        }
        private Guid? moldingShiftId;
        public Guid? MoldingShiftId
        {
            get => moldingShiftId;
            set => SetProperty(ref moldingShiftId, value);
        }
        private Guid? outboundShiftId;
        public Guid? OutboundShiftId
        {
            get => outboundShiftId;
            set => SetProperty(ref outboundShiftId, value);
        }
        private decimal? actualCoatedFootage;
        /// <summary>
        /// From here down, each setter clears Saved after SetProperty, even when the value is
        /// unchanged, so program writes during a load also mark the form unsaved.
        /// </summary>
        public decimal? ActualCoatedFootage
        {
            get => actualCoatedFootage;
            set
            {
                SetProperty(ref actualCoatedFootage, value);
                Saved = false;
            }
        }
        private decimal? totalGoodFootage;
        public decimal? TotalGoodFootage
        {
            get => totalGoodFootage;
            set
            {
                SetProperty(ref totalGoodFootage, value);
                Saved = false;
            }
        }
        private decimal? rejectFootage;
        public decimal? RejectFootage
        {
            get => rejectFootage;
            set
            {
                SetProperty(ref rejectFootage, value);
                Saved = false;
            }
        }
        private decimal? wIP;
        public decimal? WIP
        {
            get => wIP;
            set
            {
                SetProperty(ref wIP, value);
                Saved = false;
            }
        }
        private int? goodJoints;
        public int? GoodJoints
        {
            get => goodJoints;
            set
            {
                SetProperty(ref goodJoints, value);
                Saved = false;
            }
        }
        private int? rejectJoints;
        public int? RejectJoints
        {
            get => rejectJoints;
            set
            {
                SetProperty(ref rejectJoints, value);
                Saved = false;
            }
        }
        private decimal? coatingHrs;
        public decimal? CoatingHrs
        {
            get => coatingHrs;
            set
            {
                SetProperty(ref coatingHrs, value);
                Saved = false;
            }
        }
        private decimal? plantShiftHrs;
        public decimal? PlantShiftHrs
        {
            get => plantShiftHrs;
            set
            {
                SetProperty(ref plantShiftHrs, value);
                Saved = false;
            }
        }
        private decimal? actualResinUsed;
        public decimal? ActualResinUsed
        {
            get => actualResinUsed;
            set
            {
                SetProperty(ref actualResinUsed, value);
                Saved = false;
            }
        }
        private decimal? actualCatalystUsed;
        public decimal? ActualCatalystUsed
        {
            get => actualCatalystUsed;
            set
            {
                SetProperty(ref actualCatalystUsed, value);
                Saved = false;
            }
        }
        private decimal? actualDyeUsed;
        public decimal? ActualDyeUsed
        {
            get => actualDyeUsed;
            set
            {
                SetProperty(ref actualDyeUsed, value);
                Saved = false;
            }
        }
        private decimal? theoreticalResinUsed;
        public decimal? TheoreticalResinUsed
        {
            get => theoreticalResinUsed;
            set
            {
                SetProperty(ref theoreticalResinUsed, value);
                Saved = false;
            }
        }
        private decimal? theoreticalCatalystUsed;
        public decimal? TheoreticalCatalystUsed
        {
            get => theoreticalCatalystUsed;
            set
            {
                SetProperty(ref theoreticalCatalystUsed, value);
                Saved = false;
            }
        }
        private decimal? theoreticalDyeUsed;
        public decimal? TheoreticalDyeUsed
        {
            get => theoreticalDyeUsed;
            set
            {
                SetProperty(ref theoreticalDyeUsed, value);
                Saved = false;
            }
        }
        private decimal? varianceResinUsed;
        public decimal? VarianceResinUsed
        {
            get => varianceResinUsed;
            set
            {
                SetProperty(ref varianceResinUsed, value);
                Saved = false;
            }
        }
        private decimal? varianceCatalystUsed;
        public decimal? VarianceCatalystUsed
        {
            get => varianceCatalystUsed;
            set
            {
                SetProperty(ref varianceCatalystUsed, value);
                Saved = false;
            }
        }
        private decimal? varianceDyeUsed;
        public decimal? VarianceDyeUsed
        {
            get => varianceDyeUsed;
            set
            {
                SetProperty(ref varianceDyeUsed, value);
                Saved = false;
            }
        }
        private string? safetyConcerns;
        public string SafetyConcerns
        {
            get => safetyConcerns;
            set
            {
                SetProperty(ref safetyConcerns, value);
                Saved = false;
            }
        }
        private string? qualityConcerns;
        public string QualityConcerns
        {
            get => qualityConcerns;
            set
            {
                SetProperty(ref qualityConcerns, value);
                Saved = false;
            }
        }
        private string? executionPoints;
        public string ExecutionPoints
        {
            get => executionPoints;
            set
            {
                SetProperty(ref executionPoints, value);
                Saved = false;
            }
        }
        private string? anyAreaofSupportNeeded;
        public string AnyAreaofSupportNeeded
        {
            get => anyAreaofSupportNeeded;
            set
            {
                SetProperty(ref anyAreaofSupportNeeded, value);
                Saved = false;
            }
        }
        private string? mgrOnShift;
        public string MgrOnShift
        {
            get => mgrOnShift;
            set
            {
                SetProperty(ref mgrOnShift, value);
                Saved = false;
            }
        }
        private byte[]? signature;
        /// <summary>
        /// Only EndShift copies the signature into the saved summary.
        /// </summary>
        public byte[]? Signature
        {
            get => signature;
            set
            {
                SetProperty(ref signature, value);
                Saved = false;
            }
        }
        
        private DateTime signatureDate;


        /// <summary>
        /// Awaits the full save and sync before it sends "changeProdSummaryTab", so the tab switch
        /// happens only after OnSave1 completes.
        /// </summary>
        private async void OnContinue()
        {

            await OnSave1();
            MessagingCenter.Send<object>(this, "changeProdSummaryTab");

        }
        /// <summary>
        /// Returns the current local time on each read and raises no change notification.
        /// </summary>
        public DateTime ToDay
        {
            get => DateTime.Now;
        }
        /// <summary>
        /// When true, the save methods stamp CreatedOn and CreatedBy; LoadShiftData sets it false
        /// when a stored summary exists.
        /// </summary>
        private bool isNew;
        /// <summary>
        /// Same steps as OnSave, but it returns a Task so OnContinue can wait for the write and the
        /// Sync2 to finish; the result is 1.
        /// </summary>
        public async Task<int> OnSave1()
        {
            var productionSummary = new ProductionSummary();
            if (isNew) {
                productionSummary.CreatedOn = DateTime.Now;
                productionSummary.CreatedBy = App.UserId;
            
            }
            productionSummary.Id = (Guid)ProductionSummaryId;
            // The saved Action is fixed to "Molding" and ignores the Action property loaded from a
            // stored summary.
            productionSummary.Action = "Molding";
            productionSummary.InboundShiftId = App.CurrentShift.Id;
            productionSummary.ShiftDayNight = ShiftDayNight;
            productionSummary.Date = Date;
            productionSummary.ShiftStart = ShiftStart;
            productionSummary.ShiftEnd = ShiftEnd;
            productionSummary.JobCardId = JobCardId;
            productionSummary.JobCardLineItemId = JobCardLineItemId;
            productionSummary.ODId = ODId;
            productionSummary.WTId = WTId;
            productionSummary.ColorBand = ColorBand;


            productionSummary.InjectionOperator = InjectionOperator;
            productionSummary.PlantLocaiton = PlantLocaiton;

            // All three shift ids point at the current shift, whatever the loaded summary held.
            productionSummary.InboundShiftId = App.CurrentShift.Id;
            productionSummary.MoldingShiftId = App.CurrentShift.Id;
            productionSummary.OutboundShiftId = App.CurrentShift.Id;

            productionSummary.ActualCoatedFootage = ActualCoatedFootage;
            productionSummary.TotalGoodFootage = TotalGoodFootage;
            productionSummary.RejectFootage = RejectFootage;
            productionSummary.WIP = WIP;
            productionSummary.GoodJoints = GoodJoints;
            productionSummary.RejectJoints = RejectJoints;
            productionSummary.CoatingHrs = CoatingHrs;
            productionSummary.PlantShiftHrs = PlantShiftHrs;
            productionSummary.ActualResinUsed = ActualResinUsed;
            productionSummary.ActualCatalystUsed = ActualCatalystUsed;
            productionSummary.ActualDyeUsed = ActualDyeUsed;
            productionSummary.TheoreticalResinUsed = TheoreticalResinUsed;
            productionSummary.TheoreticalCatalystUsed = TheoreticalCatalystUsed;
            productionSummary.TheoreticalDyeUsed = TheoreticalDyeUsed;
            productionSummary.VarianceResinUsed = VarianceResinUsed;
            productionSummary.VarianceCatalystUsed = VarianceCatalystUsed;
            productionSummary.VarianceDyeUsed = VarianceDyeUsed;
            productionSummary.SafetyConcerns = SafetyConcerns;
            productionSummary.QualityConcerns = QualityConcerns;
            productionSummary.ExecutionPoints = ExecutionPoints;
            productionSummary.AnyAreaofSupportNeeded = AnyAreaofSupportNeeded;
            productionSummary.MgrOnShift = MgrOnShift;

            productionSummary.UpdatedOn = DateTime.Now;
            productionSummary.UpdatedBy = App.UserId;
            

          // Flags the row so the following sync picks it up.
          productionSummary.isDirty=true;
            // Labor rows are saved through their own Save before the summary row is written.
            foreach (var l in ProductionLabors)
            {
                l.Save();
            }
       
                // The row is written from a freshly built object, so columns not set above are
                // stored with whatever a new ProductionSummary holds for them.
                await App.Database.getDatabase().InsertOrReplaceAsync(productionSummary);
             
            // Saved is set before the sync, so the form shows as saved even while Sync2 is still
            // running.
            Saved = true;
            await App.DC.Sync2();
            return 1;
        }
        /// <summary>
        /// Bound to SaveCommand. Its steps match OnSave1, but being async void it cannot be
        /// awaited, so callers cannot tell when the sync finishes.
        /// </summary>
        public async void OnSave()
        {
            var productionSummary = new ProductionSummary();
            if (isNew)
            {
                productionSummary.CreatedOn = DateTime.Now;
                productionSummary.CreatedBy = App.UserId;

            }
            productionSummary.Id = (Guid)ProductionSummaryId;
            productionSummary.Action = "Molding";
            productionSummary.InboundShiftId = App.CurrentShift.Id;
            productionSummary.ShiftDayNight = ShiftDayNight;
            productionSummary.Date = Date;
            productionSummary.ShiftStart = ShiftStart;
            productionSummary.ShiftEnd = ShiftEnd;
            productionSummary.JobCardId = JobCardId;
            productionSummary.JobCardLineItemId = JobCardLineItemId;
            productionSummary.ODId = ODId;
            productionSummary.WTId = WTId;
            productionSummary.ColorBand = ColorBand;


            productionSummary.InjectionOperator = InjectionOperator;
            productionSummary.PlantLocaiton = PlantLocaiton;

            productionSummary.InboundShiftId = App.CurrentShift.Id;
            productionSummary.MoldingShiftId = App.CurrentShift.Id;
            productionSummary.OutboundShiftId = App.CurrentShift.Id;

            productionSummary.ActualCoatedFootage = ActualCoatedFootage;
            productionSummary.TotalGoodFootage = TotalGoodFootage;
            productionSummary.RejectFootage = RejectFootage;
            productionSummary.WIP = WIP;
            productionSummary.GoodJoints = GoodJoints;
            productionSummary.RejectJoints = RejectJoints;
            productionSummary.CoatingHrs = CoatingHrs;
            productionSummary.PlantShiftHrs = PlantShiftHrs;
            productionSummary.ActualResinUsed = ActualResinUsed;
            productionSummary.ActualCatalystUsed = ActualCatalystUsed;
            productionSummary.ActualDyeUsed = ActualDyeUsed;
            productionSummary.TheoreticalResinUsed = TheoreticalResinUsed;
            productionSummary.TheoreticalCatalystUsed = TheoreticalCatalystUsed;
            productionSummary.TheoreticalDyeUsed = TheoreticalDyeUsed;
            productionSummary.VarianceResinUsed = VarianceResinUsed;
            productionSummary.VarianceCatalystUsed = VarianceCatalystUsed;
            productionSummary.VarianceDyeUsed = VarianceDyeUsed;
            productionSummary.SafetyConcerns = SafetyConcerns;
            productionSummary.QualityConcerns = QualityConcerns;
            productionSummary.ExecutionPoints = ExecutionPoints;
            productionSummary.AnyAreaofSupportNeeded = AnyAreaofSupportNeeded;
            productionSummary.MgrOnShift = MgrOnShift;

            productionSummary.UpdatedOn = DateTime.Now;
            productionSummary.UpdatedBy = App.UserId;


            productionSummary.isDirty = true;
            foreach (var l in ProductionLabors)
            {
                l.Save();
            }

            await App.Database.getDatabase().InsertOrReplaceAsync(productionSummary);

            Saved = true;
            await App.DC.Sync2();
        }


        /// <summary>
        /// Final save for the shift. It also stores the signature with the current time, uses
        /// SyncAll instead of Sync2, and then asks the server to end the shift. Whether or not
        /// ending succeeds, the summary is already written locally.
        /// </summary>
        public async void EndShift()
        {
            // The busy flag is cleared only after the sync and the end-shift call have both
            // returned.
            IsBusy = true;
            var productionSummary = new ProductionSummary();

            if (isNew)
            {
                productionSummary.CreatedOn = DateTime.Now;
                productionSummary.CreatedBy = App.UserId;

            }
            productionSummary.Id = (Guid)ProductionSummaryId;
            productionSummary.Action = "Molding";
            productionSummary.InboundShiftId = App.CurrentShift.Id;
            productionSummary.ShiftDayNight = ShiftDayNight;
            productionSummary.Date = Date;
            productionSummary.ShiftStart = ShiftStart;
            productionSummary.ShiftEnd = ShiftEnd;
            productionSummary.JobCardId = JobCardId;
            productionSummary.JobCardLineItemId = JobCardLineItemId;
            productionSummary.ODId = ODId;
            productionSummary.WTId = WTId;
            productionSummary.ColorBand = ColorBand;


            productionSummary.InjectionOperator = InjectionOperator;
            productionSummary.PlantLocaiton = PlantLocaiton;

            productionSummary.InboundShiftId = App.CurrentShift.Id;
            productionSummary.MoldingShiftId = App.CurrentShift.Id;
            productionSummary.OutboundShiftId = App.CurrentShift.Id;

            productionSummary.ActualCoatedFootage = ActualCoatedFootage;
            productionSummary.TotalGoodFootage = TotalGoodFootage;
            productionSummary.RejectFootage = RejectFootage;
            productionSummary.WIP = WIP;
            productionSummary.GoodJoints = GoodJoints;
            productionSummary.RejectJoints = RejectJoints;
            productionSummary.CoatingHrs = CoatingHrs;
            productionSummary.PlantShiftHrs = PlantShiftHrs;
            productionSummary.ActualResinUsed = ActualResinUsed;
            productionSummary.ActualCatalystUsed = ActualCatalystUsed;
            productionSummary.ActualDyeUsed = ActualDyeUsed;
            productionSummary.TheoreticalResinUsed = TheoreticalResinUsed;
            productionSummary.TheoreticalCatalystUsed = TheoreticalCatalystUsed;
            productionSummary.TheoreticalDyeUsed = TheoreticalDyeUsed;
            productionSummary.VarianceResinUsed = VarianceResinUsed;
            productionSummary.VarianceCatalystUsed = VarianceCatalystUsed;
            productionSummary.VarianceDyeUsed = VarianceDyeUsed;
            productionSummary.SafetyConcerns = SafetyConcerns;
            productionSummary.QualityConcerns = QualityConcerns;
            productionSummary.ExecutionPoints = ExecutionPoints;
            productionSummary.AnyAreaofSupportNeeded = AnyAreaofSupportNeeded;
            productionSummary.MgrOnShift = MgrOnShift;
            productionSummary.Signature = Signature;
            productionSummary.SignatureUpdatedOn = DateTime.Now;
            productionSummary.UpdatedOn = DateTime.Now;
            productionSummary.UpdatedBy = App.UserId;


           productionSummary.isDirty = true;
            foreach (var l in ProductionLabors)
            {
                l.Save();
            }

            await App.Database.getDatabase().InsertOrReplaceAsync(productionSummary);

            Saved = true;
            await App.DC.SyncAll();

           // InboundShiftId was set from App.CurrentShift.Id above, so Value is present here.
           var ended = await App.DC.EndShift(productionSummary.InboundShiftId.Value);
            IsBusy = false;
            // On failure the user stays on this page and can run End Shift again; the repeat save
            // replaces the same row.
            if (!ended)
            {
                await Shell.Current.DisplayAlert("Error", "The shift could not be ended. Please try again.", "OK");
                return;
            }

           // The alert is awaited, so navigation waits until the user closes it.
           await Shell.Current.DisplayAlert("Done", "This Shift is complete. you can review your reports in web portal. Thank you for your input", "Go Back to Start");
            // Clears the navigation stack first, then moves to the absolute "//ActiveShiftsPage"
            // route.
            await Shell.Current.Navigation.PopToRootAsync();
            await Shell.Current.GoToAsync("//ActiveShiftsPage");
        }
       
        /// <summary>
        /// Runs when the connection closes. It records the drop, waits a random 0 to 4 whole
        /// seconds (Next(0, 5) excludes 5), then starts again. The random wait spreads reconnects
        /// from many devices.
        /// </summary>
        async Task connection_Closed(Exception arg)
        {
            IsConnected = connection.State == HubConnectionState.Connected;
            await Task.Delay(new Random().Next(0, 5) * 1000);

            await connection.StartAsync();
            IsConnected = connection.State == HubConnectionState.Connected;
        }

        /// <summary>
        /// Only refreshes IsConnected; the automatic reconnect has already restored the link.
        /// </summary>
        async Task Connection_Reconnected(string arg)
        {
            IsConnected = connection.State == HubConnectionState.Connected;
        }


        bool ValidateSave()
        {
            return true;
        }
    }
}
