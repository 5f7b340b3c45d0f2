/*
 * A sqlite-net row describing one downtime period from Start to End, with reasons, free comments
 * and optional links to a shift and a production summary.
 */
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class DownTimeEvent
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public int EventNumber { get;set; }

        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }

        public string PrimaryReason { get; set; }
        public string SecondaryReason { get; set; }
        public string AddtionalComments { get; set; }

        /// <summary>
        /// Null when the event is tied to no shift; ProducationSummaryId below works the same way.
        /// </summary>
        public Guid? ShiftId { get; set; }

        public Guid? ProducationSummaryId { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }

        /// <summary>
        /// New instances start with isDirty true, as in DeletedId.
        /// </summary>
        public bool isDirty { get; set; } = true;
    }
}
