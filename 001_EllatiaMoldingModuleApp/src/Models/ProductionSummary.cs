/*
 * Holds one shift's production summary for a job card line item as a SQLite row keyed by Id. It
 * covers the shift window, footage and joint counts, hours, actual against theoretical resin,
 * catalyst and dye usage, free-text shift notes and signature bytes. The variance fields are plain
 * stored values, and nothing here computes them from the actual and theoretical columns.
 */
using System;
using Newtonsoft.Json;

namespace Ellatia.MoldingModule.App.Models
{
       public class ProductionSummary
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public string Action { get; set; }
        public string ShiftDayNight { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// ShiftStart and ShiftEnd keep their UTC offset, while Date is a plain DateTime with no
        /// offset.
        /// </summary>
        public DateTimeOffset ShiftStart { get; set; }
        public DateTimeOffset ShiftEnd { get; set; }
        public Guid JobCardId { get; set; }
        public Guid JobCardLineItemId { get; set; }
        public string ODId { get; set; }
        public string WTId { get; set; }
        public string ColorBand { get; set; }
        public string InjectionOperator { get; set; }
        public string PlantLocaiton { get; set; }

        /// <summary>
        /// Optional links to the inbound, molding and outbound shifts, and any of them may be
        /// absent.
        /// </summary>
        public Guid? InboundShiftId { get; set; }
        public Guid? MoldingShiftId { get; set; }
        public Guid? OutboundShiftId { get; set; }

        /// <summary>
        /// Every metric is nullable, so a value that was never entered is stored as NULL and stays
        /// distinct from zero.
        /// </summary>
        public decimal? ActualCoatedFootage { get; set; }
        public decimal? TotalGoodFootage { get; set; }
        public decimal? RejectFootage { get; set; }
        public int? GoodJoints { get; set; }
        public int? RejectJoints { get; set; }
        public decimal? CoatingHrs { get; set; }
        public decimal? WIP { get; set; }
        public decimal? PlantShiftHrs { get; set; }
        public decimal? ActualResinUsed { get; set; }
        public decimal? ActualCatalystUsed { get; set; }
        public decimal? ActualDyeUsed { get; set; }
        public decimal? TheoreticalResinUsed { get; set; }
        public decimal? TheoreticalCatalystUsed { get; set; }
        public decimal? TheoreticalDyeUsed { get; set; }
        public decimal? VarianceResinUsed { get; set; }
        public decimal? VarianceCatalystUsed { get; set; }
        public decimal? VarianceDyeUsed { get; set; }
     
        public string SafetyConcerns { get; set; }
        public string QualityConcerns { get; set; }
        public string ExecutionPoints { get; set; }
        public string AnyAreaofSupportNeeded { get; set; }
        public string MgrOnShift { get; set; }

        /// <summary>
        /// Stored as a blob column, and its change time is tracked in SignatureUpdatedOn, apart
        /// from UpdatedOn.
        /// </summary>
        public byte[] Signature { get; set; }



        public DateTimeOffset? SignatureUpdatedOn { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }

        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// This flag has no JsonIgnore, unlike the one in ProductionSummaryLaborUsage, so
        /// Newtonsoft serialization includes it.
        /// </summary>
        public bool isDirty { get; set; }

       
    }
}
