/*
 * Plain record of a received material lot, mapped by sqlite-net to a table keyed on Id; each
 * public property becomes a column except QtyUsed, which is neither stored nor loaded.
 */
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class MaterialReceived
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public DateTimeOffset? Date { get; set; }
        public string LotNumber { get; set; }
        public DateTime? Expire { get; set; }
        public string ContainerType { get; set; }
        public string MaterialType { get; set; }
        public decimal? Qty { get; set; }
        public bool? ClearedForUse { get; set; }
        public string ClearedBy { get; set; }
        public Guid? JobCardId { get; set; }
        public DateTimeOffset? DateCleared { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Stored flag with no initializer, so new instances start false, unlike MoldTally and
        /// MoldTallyRepair, which start true.
        /// </summary>
        public bool isDirty { get; set; }
        [SQLite.Ignore]
        public decimal QtyUsed { get; set; }
    }
}
