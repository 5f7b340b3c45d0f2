/*
 * Stores the head count and actual hours for one labor type as a SQLite row, linked to a summary
 * through ProductionCardSummaryId.
 */
using Newtonsoft.Json;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class ProductionSummaryLaborUsage
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid ProductionCardSummaryId { get; set; }
        public string LaborType { get; set; }
        public decimal? LaborCnt { get; set; }
        public decimal? LaborActualHrs { get; set; }


        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// JsonIgnore keeps this local change flag out of Newtonsoft JSON, while SQLite still
        /// stores it as a column.
        /// </summary>
        [JsonIgnore]
        public bool isDirty { get; set; }

      

    }
}
