/*
 * Plain sqlite-net record of one material usage entry keyed on Id; MaterialReceived is a
 * non-nullable Guid of the same type as MaterialReceived.Id.
 */
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class MaterialUsage
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid MaterialReceived { get; set; }
        public DateTimeOffset? Date { get; set; }
        public DateTimeOffset? DateEnd { get; set; }
        public decimal? Qty { get; set; }
        public string UsedBy { get; set; }
        public Guid? JobCardId { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// No initializer, so new instances start false, as in MaterialReceived.
        /// </summary>
        public bool isDirty { get; set; }

    }
}
