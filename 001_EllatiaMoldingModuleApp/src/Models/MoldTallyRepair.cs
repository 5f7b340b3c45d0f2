/*
 * sqlite-net record of one repair entry keyed on Id and linked by Guid to a pipe and a tally.
 * StatusOfRepairsText and IsCompleted are not stored, so they come back at their defaults after
 * each read and must be filled by the caller.
 */
using Newtonsoft.Json;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class MoldTallyRepair
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid PipeId { get; set; }
        public Guid MoldTallyId { get; set; }
        public DateTimeOffset? RepairCreatedOn { get; set; }
        public string RepairCreatedBy { get; set; }
        public DateTimeOffset? RepairUpdatedOn { get; set; }
        public string RepairUpdatedBy { get; set; }
        public string RepairMaterialType { get; set; }
        public bool? WithInITPSOP { get; set; }
        public int? LotNo { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public Guid? StatusOfRepairId { get; set; }

        [SQLite.Ignore]
        public string StatusOfRepairsText { get; set; }

        [SQLite.Ignore]
        public bool IsCompleted { get; set; }

        public int? Serial { get; set; }
        public string Text { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Starts true, like MoldTally, so new repair entries count as dirty before they are saved.
        /// </summary>
        public bool isDirty { get; set; } = true;

    }
}
