/*
 * Flat record of one pipe's pass through the tally, stored by sqlite-net as a single wide row
 * keyed on Id and serialized with Newtonsoft.Json. Stored columns and JSON keys both come from
 * property names, so renaming a property, even a misspelled one, changes the stored column and the
 * JSON key. Several groups of fields carry their own created and updated stamps alongside the
 * row-level ones. Properties marked SQLite.Ignore are not stored; those also marked JsonIgnore are
 * computed on each read from stored values.
 */
using Newtonsoft.Json;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class MoldTally
    {
        /// <summary>
        /// No AutoIncrement attribute, so the key is whatever Guid the caller assigns before
        /// insert.
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// These ids are non-nullable Guids, unlike the optional Guid? fields further down, so a
        /// row always holds a value for each of them.
        /// </summary>
        public Guid ShiftId { get; set; }
        public string Action { get; set; }
        public string ShiftDayNight { get; set; }
        public Guid JobCardId { get; set; }
        public Guid JobCardLineItemId { get; set; }
        public string ProdNo { get; set; }
        public int? ProdSeriesNo { get; set; }
        public string ODId { get; set; }
        public string WTId { get; set; }
        public string ColorBand { get; set; }
        public string PlantLocaiton { get; set; }
        public DateTime? LastCalibrationTime { get; set; }
        public decimal? VolatageRequired { get; set; }
        public decimal? SandingGrid { get; set; }
        public decimal? BeltSpeed { get; set; }
        public string JeepSN { get; set; }
        public string PipeNo { get; set; }
        public Guid PipeId { get; set; }
        public int? NumberOfHolidays { get; set; }
        /// <summary>
        /// Indexed so queries filtering by these status columns need not scan the table. They are
        /// held as strings here, while MoldTallyRepair stores StatusOfRepairId as Guid?, so
        /// matching the two needs a conversion.
        /// </summary>
        [SQLite.Indexed]
        public string StatusOfRepairId { get; set; }
        [SQLite.Indexed]
        public string StatusOfPipeId { get; set; }
        public string Remarks { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }

        /// <summary>
        /// Blast readings, with their own BlastCreated and BlastUpdated stamps kept apart from the
        /// row-level CreatedOn and UpdatedOn.
        /// </summary>
        public string BlastMedia { get; set; }
        public decimal? BlastWheelMedia { get; set; }
        public decimal? BlastWheelHertz { get; set; }
        public decimal? BlastLineSpeed { get; set; }
        public decimal? BlastPipeWashPSI { get; set; }
        public decimal? BlastMillBeforeBlasting { get; set; }
        public decimal? BlastMillAfterBlasting { get; set; }
        /// <summary>
        /// Min and Max values sit next to the measured readings as plain stored numbers; nothing in
        /// this class compares them.
        /// </summary>
        public decimal? MinBlastMillBeforeBlasting { get; set; }
        public decimal? MinBlastMillAfterBlasting { get; set; }
        public decimal? MaxBlastMillBeforeBlasting { get; set; }
        public decimal? MaxBlastMillAfterBlasting { get; set; }
        public decimal? BlastAnchorProfile { get; set; }
        public Guid? BlastAnchorProfilePicture { get; set; }
        public DateTimeOffset? BlastCreatedOn { get; set; }
        public string BlastCreatedBy { get; set; }
        public DateTimeOffset? BlastUpdatedOn { get; set; }
        public string BlastUpdatedBy { get; set; }

        /// <summary>
        /// Temperature readings, stamped by the Temp audit fields that follow.
        /// </summary>
        public decimal? HeatPrecentage { get; set; }
        public decimal? LeftEndTemp { get; set; }
        public decimal? MiddleEndTemp { get; set; }
        public decimal? RightEndTemp { get; set; }
        public DateTimeOffset? TempCreatedOn { get; set; }
        public string TempCreatedBy { get; set; }
        public DateTimeOffset? TempUpdatedOn { get; set; }
        public string TempUpdatedBy { get; set; }

        /// <summary>
        /// Repair and status fields live on this row, while MoldTallyRepair holds the same repair
        /// columns keyed by MoldTallyId; nothing here keeps the two in step.
        /// </summary>
        public DateTimeOffset? RepairCreatedOn { get; set; }
        public string RepairCreatedBy { get; set; }
        public DateTimeOffset? RepairUpdatedOn { get; set; }
        public string RepairUpdatedBy { get; set; }
        public string RepairMaterialType { get; set; }
        public bool? WithInITPSOP { get; set; }
        public int? LotNo { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTimeOffset? StatusCreatedOn { get; set; }
        public string StatusCreatedBy { get; set; }
        public DateTimeOffset? StatusUpdatedOn { get; set; }
        public string StatusUpdatedBy { get; set; }
        public string MoldRemarks { get; set; }

        public int? Mold { get; set; }
        public decimal? AmbiantTemp { get; set; }

        public decimal? NorthMoldTemp { get; set; }
        public decimal? SouthMoldTemp { get; set; }

        public decimal? NorthPipeTemp { get; set; }
        public decimal? SouthPipeTemp { get; set; }

        public decimal? NorthCoatedPipeTemp { get; set; }
        public decimal? SouthCoatedPipeTemp { get; set; }
        /// <summary>
        /// StartInjection, EndInjection and EndPull together drive MoldSpanSeconds, and
        /// StartInjection and EndPull also back the local-time views below.
        /// </summary>
        public DateTimeOffset? StartInjection { get; set; }
        public DateTimeOffset? StartSlowInjection { get; set; }
        public DateTimeOffset? EndInjection { get; set; }
        public DateTimeOffset? EndPull { get; set; }

        public decimal? FastGPM { get; set; }
        public decimal? SlowGPM { get; set; }

        public string Tank { get; set; }
        public string MoldMixRatio { get; set; }
        public Guid? Session { get; set; }
        public decimal? MainResin { get; set; }
        public decimal? Catalyst { get; set; }
        public decimal? UsageRate { get; set; }
        public DateTimeOffset? MoldingCreatedOn { get; set; }
        public string MoldingCreatedBy { get; set; }
        public DateTimeOffset? MoldingUpdatedOn { get; set; }
        public string MoldingUpdatedBy { get; set; }

        public decimal? ChamberAngleNorth { get; set; }
        public decimal? ChamberAngleSouth { get; set; }
        public decimal? FBEToeNorth { get; set; }
        public decimal? FBEToeSouth { get; set; }
        public decimal? InsulationCutbackNorth { get; set; }
        public decimal? InsulationCutbackSouth { get; set; }
        public decimal? EccentricityNorth1 { get; set; }
        public decimal? EccentricityNorth2 { get; set; }
        public decimal? EccentricityNorth3 { get; set; }
        public decimal? EccentricityNorth4 { get; set; }
        public decimal? EccentricityNorth5 { get; set; }
        public decimal? EccentricitySouth1 { get; set; }
        public decimal? EccentricitySouth2 { get; set; }
        public decimal? EccentricitySouth3 { get; set; }
        public decimal? EccentricitySouth4 { get; set; }
        public decimal? EccentricitySouth5 { get; set; }

        public decimal? CoatingOD1 { get; set; }
        public decimal? CoatingOD2 { get; set; }
        public decimal? CoatingOD3 { get; set; }
        public decimal? CoatingOD4 { get; set; }
        public decimal? CoatingOD5 { get; set; }
        public bool? IsMaintenanceRequired { get; set; }
        public bool? IsRepaired { get; set; }
        public string DefectLocation { get; set; }
        public decimal? DefectDepth { get; set; }
        public decimal? DefectWidth { get; set; }
        public string OtherMaintenance { get; set; }
        public string MaintenaceType { get; set; }
        public string ActionTaken { get; set; }
        public string OutboundRemarks { get; set; }
        public DateTimeOffset? OutboundCreatedOn { get; set; }
        public string OutboundCreatedBy { get; set; }
        public DateTimeOffset? OutboundUpdatedOn { get; set; }
        public string OutboundUpdatedBy { get; set; }

        /// <summary>
        /// Acceptance and hold flags are nullable, so an undecided state stays distinct from false;
        /// the Accepted property reads IsAccepted before OnHold.
        /// </summary>
        public bool? IsAccepted { get; set; }
        public DateTimeOffset? AcceptedCreatedOn { get; set; }
        public string AcceptedCreatedBy { get; set; }
        public bool? OnHold { get; set; }
        public DateTimeOffset? OnHoldCreatedOn { get; set; }
        public string OnHoldCreatedBy { get; set; }


        public bool? Stripped { get; set; }
        public string StrippedCreateBy { get; set; }
        public DateTimeOffset? StrippedCreatedOn { get; set; }
        /// <summary>
        /// Starts true, so a newly built tally counts as dirty before it is ever saved; it is
        /// stored as a column like the rest.
        /// </summary>
        public bool isDirty { get; set; } = true;


        /// <summary>
        /// Not stored, so rows read from the database have Pipe null until code assigns it; it
        /// still serializes to JSON.
        /// </summary>
        [SQLite.Ignore]
        public Pipe Pipe { get; set; }

        /// <summary>
        /// Read-only display views: each converts its stamp to the device's local time and passes
        /// null through. They are neither stored nor serialized, so each read reflects the current
        /// underlying field.
        /// </summary>
        [SQLite.Ignore]
        [JsonIgnore]
        public DateTimeOffset? LocalCreatedOn { get { return CreatedOn == null ? (DateTimeOffset?)null : CreatedOn.Value.ToLocalTime(); } }

        [SQLite.Ignore]
        [JsonIgnore]
        public DateTimeOffset? LocalBlastCreatedOn { get { return BlastCreatedOn == null ? (DateTimeOffset?)null : BlastCreatedOn.Value.ToLocalTime(); } }

        [SQLite.Ignore]
        [JsonIgnore]
        public DateTimeOffset? LocalMoldingCreatedOn { get { return MoldingCreatedOn == null ? (DateTimeOffset?)null : MoldingCreatedOn.Value.ToLocalTime(); } }

        [SQLite.Ignore]
        [JsonIgnore]
        public DateTimeOffset? LocalStartInjection { get { return StartInjection == null ? (DateTimeOffset?)null : StartInjection.Value.ToLocalTime(); } }

        /// <summary>
        /// Reads EndPull.
        /// </summary>
        [SQLite.Ignore]
        [JsonIgnore]
        public DateTimeOffset? LocalPull { get { return EndPull == null ? (DateTimeOffset?)null : EndPull.Value.ToLocalTime(); } }

        [SQLite.Ignore]
        [JsonIgnore]
        public DateTimeOffset? LocalOutboundCreated { get { return OutboundCreatedOn == null ? (DateTimeOffset?)null : OutboundCreatedOn.Value.ToLocalTime(); } }

        /// <summary>
        /// Injection span in whole seconds. It is null unless StartInjection, EndInjection and
        /// EndPull are all set, though only the first two enter the result. Example: a start of
        /// 10:00:00 and an end injection of 10:02:30.6 give 150.6 seconds, which Convert.ToInt32
        /// rounds to 151. An exact half rounds to the even neighbour, and an EndInjection earlier
        /// than the start yields a negative count.
        /// </summary>
        [SQLite.Ignore]
        [JsonIgnore]
        public int? MoldSpanSeconds
        {
            get
            {
                if (!StartInjection.HasValue || !EndPull.HasValue || !EndInjection.HasValue)
                    return null;

                return Convert.ToInt32(EndInjection.Value.Subtract(StartInjection.Value).TotalSeconds);
            }
        }

        /// <summary>
        /// Display label: when IsAccepted is set it wins, giving Accepted for true and Rejected for
        /// false even if OnHold is true. Only when IsAccepted is null does OnHold true give On
        /// Hold; any other combination gives a dash.
        /// </summary>
        [SQLite.Ignore]
        [JsonIgnore]
        public string Accepted
        {
            get
            {
                if (!IsAccepted.HasValue)
                {
                    if (!OnHold.HasValue)
                        return "-";

                    if (OnHold.Value)
                        return "On Hold";

                    else
                        return "-";
                }

                if (IsAccepted.Value)
                    return "Accepted";

                if (!IsAccepted.Value)
                    return "Rejected";

                return "";

            }
        }

    }

}
