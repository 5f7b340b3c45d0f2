/*
 * Keeps one outbound record for a pipe as a row in a local SQLite table, keyed by Id and indexed
 * by JobCardId so the rows for one job card can be looked up. Measurements are kept as separate
 * decimal columns: North/South pairs, and five-point series for eccentricity and coating OD.
 */
using System;

namespace Ellatia.MoldingModule.App.Models
{
   public class OutboundLineItem
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public string PipeNo { get; set; }
        public string ProdNo { get; set; }
        /// <summary>
        /// Nullable, so a missing series number is stored as NULL, while the non-nullable
        /// measurement columns default to 0 when unset.
        /// </summary>
        public int? ProdSeriesNo { get; set; }
        public Guid PipeId { get; set; }
         public Guid ShiftId { get; set; }
         public Guid LineItemId { get; set; }
        /// <summary>
        /// The index supports queries that filter on JobCardId.
        /// </summary>
        [SQLite.Indexed]
        public Guid JobCardId { get; set; }
        public int BWINo { get; set; }
        public decimal TallyLength { get; set; }
        public decimal HeatNo { get; set; }
        public decimal ChamberAngleNorth { get; set; }
        public decimal ChamberAngleSouth { get; set; }
        public decimal FBEToeNorth { get; set; }
        public decimal FBEToeSouth { get; set; }
        public decimal InsulationCutbackNorth { get; set; }
        public decimal InsulationCutbackSouth { get; set; }
        public decimal EccentricityNorth1 { get; set; }
        public decimal EccentricityNorth2 { get; set; }
        public decimal EccentricityNorth3 { get; set; }
        public decimal EccentricityNorth4 { get; set; }
        public decimal EccentricityNorth5 { get; set; }
        public decimal EccentricitySouth1 { get; set; }
         public decimal EccentricitySouth2 { get; set; }
        public decimal EccentricitySouth3 { get; set; }
        public decimal EccentricitySouth4 { get; set; }
        public decimal EccentricitySouth5 { get; set; }
        public decimal CoatingOD1 { get; set; }
        public decimal CoatingOD2 { get; set; }
        public decimal CoatingOD3 { get; set; }
       public decimal CoatingOD4 { get; set; }
        public decimal CoatingOD5 { get; set; }
        public bool IsMaintenanceRequired { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }

        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Stored with the audit fields below; nothing in this class sets it, so a new instance
        /// starts as false.
        /// </summary>
        public bool isDirty { get; set; }
    }


}
