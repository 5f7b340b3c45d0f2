/*
 * Batch of a sync version number and lists of each record kind, including pipes, tablet users and
 * inbound photos that SendItems does not have.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;

namespace Ellatia.MoldingModule.App.Models
{
    public class SyncItems
    {
        /// <summary>
        /// No constructor sets these lists, so any list left unassigned is null and must be checked
        /// before use.
        /// </summary>
        public Int64 SyncVersion { get; set; }
        public List<Pipe> Pipes { get; set; }
        public List<MoldTally> MoldTally { get; set; }
        public List<MoldTallyRepair> MoldTallyRepairs { get; set; }
        public List<Shift> Shifts { get; set; }
        public List<TabletUser> Users { get; set; }
        public List<ProductionSummary> ProdSummaries { get; set; }
        public List<DownTimeEvent> DownTimeEvents { get; set; }
        public List<RPTProcessingQC> RPTProcessingQCs { get; set; }
        public List<MaterialReceived> MaterialReceiveds { get; set; }
        public List<DeletedId> DeletedIds { get; set; }
        public List<MaterialUsage> MaterialUsages { get; set; }
        public List<InboundPhoto> Photos { get; set; }
    }
}
