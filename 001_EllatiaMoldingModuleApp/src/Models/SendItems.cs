/*
 * Batch that groups lists of each record kind with a version number and deleted-id entries.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;

namespace Ellatia.MoldingModule.App.Models
{
    public class SendItems
    {
        /// <summary>
        /// The constructor gives every list an empty instance and sets Ver to 0, so callers can add
        /// without null checks; compared with SyncItems, it lacks Pipes, Users and Photos and adds
        /// ProdSummaryLaborUsages.
        /// </summary>
        public SendItems()
        {
            this.MoldTally = new List<MoldTally>();
            MoldTallyRepairs = new List<MoldTallyRepair>();
            Shifts = new List<Shift>();
            ProdSummaries = new List<ProductionSummary>();
            DownTimeEvents = new List<DownTimeEvent>();
            ProdSummaryLaborUsages = new List<ProductionSummaryLaborUsage>();
            RPTProcessingQCs = new List<RPTProcessingQC>();

            MaterialReceiveds = new List<MaterialReceived>();
            MaterialUsages = new List<MaterialUsage>();
            Ver = 0;
            DeletedIds = new List<DeletedId>();
        }

        public long? Ver { get; set; }
        public List<MoldTally> MoldTally { get; set; }
        public List<MoldTallyRepair> MoldTallyRepairs { get; set; }
        public List<Shift> Shifts { get; set; }
        public List<ProductionSummary> ProdSummaries { get; set; }
        public List<DownTimeEvent> DownTimeEvents { get; set; }
        public List<ProductionSummaryLaborUsage> ProdSummaryLaborUsages { get; set; }
        public List<RPTProcessingQC> RPTProcessingQCs { get; set; }
        public List<MaterialReceived> MaterialReceiveds { get; set; }
        public List<MaterialUsage> MaterialUsages { get; set; }
        public List<DeletedId> DeletedIds { get; set; }
    }
}
