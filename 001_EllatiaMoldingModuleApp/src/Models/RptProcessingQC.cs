/*
 * Holds one processing quality-control report as a single SQLite table row, using sqlite-net
 * attributes, and is also carried in the SyncItems and SendItems batches. The row contains link
 * identifiers and job-card text, blasting and coating readings, and resin and catalyst tank data.
 * It also holds mold temperatures and timings, thickness and eccentricity measurements, and
 * signing and audit fields. The type has no logic, so any checking of readings happens outside it.
 */
using System;
using SQLite;

namespace Ellatia.MoldingModule.App.Models
{
    public class RPTProcessingQC
    {
        #region COPRs

        /// <summary>
        /// Nothing here generates the Guid key and it is not auto-incremented, so a new Guid must
        /// be set before insert.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// All the Guid links are nullable, so a report can be stored before its job card, shift,
        /// mold tally or pipe is set; JobCardNo and the descriptive strings are separate columns
        /// that this type does not keep in step with them.
        /// </summary>
        public Guid? JobCardId { get; set; }
        public Guid? JobCardLineItemId { get; set; }
        public Guid? ShiftId { get; set; }
        public Guid? MoldTallyId { get; set; }
        public Guid? PipeId { get; set; }
        public DateTimeOffset? Date { get; set; }
        public string JobCardNo { get; set; }
        public string Customer { get; set; }
        public string Thickness { get; set; }
        public string PipeSize { get; set; }
        public string WallSize { get; set; }
        public string Grade { get; set; }
        public string Manufacture { get; set; }
        public string ProductType { get; set; }
        public string PipeNumber { get; set; }
        public decimal? RHPercent { get; set; }
        public decimal? DewPoint { get; set; }
        public string CoatingType { get; set; }
        public decimal? Plant3FBEMillageMin { get; set; }
        public decimal? Plant3FBEMillageMax { get; set; }
        public bool? SurfaceAbarsion { get; set; }
        public decimal? Holidays { get; set; }
        public decimal? HolidayVoltage { get; set; }
        public string TypeOfRepairs { get; set; }
        public decimal? AnchorProfile { get; set; }
        /// <summary>
        /// The blast profile pictures are stored only as Guid references, not as image data, unlike
        /// TechSignature, whose bytes sit in the row.
        /// </summary>
        public Guid? BlastAnchorProfilePicture { get; set; }
        public decimal? AnchorProfileOther { get; set; }
        public Guid? BlastAnchorProfilePictureOther { get; set; }
        public bool? PassVisual { get; set; }
        public decimal? FBEMillageAfterMin { get; set; }
        public decimal? FBEMillageAfterMax { get; set; }
        public bool? StatusOfPipe { get; set; }
        public string ResinBatchNo { get; set; }
        public decimal? ResinDayTankTemp { get; set; }
        public decimal? ResinDayTankWeightBeforeInjection { get; set; }
        public decimal? ResinDayTankWeightAfterInjection { get; set; }
        public string CatalystBatchNo { get; set; }
        public decimal? CatalystDayTankTemp { get; set; }
        public decimal? CatalystDayTankWeightBeforeInjection { get; set; }
        public decimal? CatalystDayTankWeightAfterInjection { get; set; }
        public decimal? MixingRatioResin { get; set; }
        public decimal? MixingRatioCatalyst { get; set; }
        /// <summary>
        /// TimeInMold and InjectionStartTime are timestamps, but TimetoInject and TimePipeoutofMold
        /// are plain decimals whose unit this type does not fix.
        /// </summary>
        public DateTimeOffset? TimeInMold { get; set; }
        public decimal? PipeTempInjectionEnd { get; set; }
        public decimal? MoldTempInjectionEnd { get; set; }
        public decimal? PipeTempNonInjectionEnd { get; set; }
        public decimal? MoldTempNonInjectionEnd { get; set; }
        public DateTimeOffset? InjectionStartTime { get; set; }
        public decimal? TimetoInject { get; set; }
        public decimal? TimePipeoutofMold { get; set; }
        public decimal? PrismPeakExothermTime { get; set; }
        public decimal? PrismPeakExothermTemperature { get; set; }
        public bool? DamagetoInsulation { get; set; }
        /// <summary>
        /// MoldClean, InjectionEndTemp and NonInjectionEndTemp are not nullable, so an untouched
        /// record reads false and 0 rather than null, and a stored 0 cannot be told apart from a
        /// missing reading.
        /// </summary>
        public bool MoldClean { get; set; }
        public bool? MoldReleaseUsed { get; set; }
        public decimal InjectionEndTemp { get; set; }
        public decimal NonInjectionEndTemp { get; set; }
        public decimal? ODThickness1 { get; set; }
        public decimal? ODThickness2 { get; set; }
        public decimal? ODThickness3 { get; set; }
        public decimal? ODThickness4 { get; set; }
        public decimal? ODThickness5 { get; set; }
        public decimal? EmptyMoldMeasurement { get; set; }
        public decimal? PipeinMoldMeasurement { get; set; }
        public decimal? FilledMoldMeasurement { get; set; }
        /// <summary>
        /// The eccentricity readings form two groups of four, one group per pipe end, suffixed 12,
        /// 3, 6 and 9.
        /// </summary>
        public decimal? EccentricityLocationInjectionEnd12 { get; set; }
        public decimal? EccentricityLocationInjectionEnd3 { get; set; }
        public decimal? EccentricityLocationInjectionEnd6 { get; set; }
        public decimal? EccentricityLocationInjectionEnd9 { get; set; }
        public decimal? EccentricityLocation6NonInjectionEnd12 { get; set; }
        public decimal? EccentricityLocation6NonInjectionEnd3 { get; set; }
        public decimal? EccentricityLocation6NonInjectionEnd6 { get; set; }
        public decimal? EccentricityLocation6NonInjectionEnd9 { get; set; }
        public decimal? ChamferAngleInjectionEnd { get; set; }
        public decimal? ChamferAngleNonInjectionEnd { get; set; }
        public decimal? InsulCutbackInjectionEnd { get; set; }
        public decimal? InsulCutbackNonInjectionEnd { get; set; }
        public string ShoreD5Locations { get; set; }
        public string CoatingVisualInspection { get; set; }
        public string RepairStatus { get; set; }
        public string LocationofRepairs1 { get; set; }
        public string LocationofRepairs2 { get; set; }
        public bool? Accepted { get; set; }
        public decimal? ProfilometerReadingInjectionEnd { get; set; }
        public decimal? ProfilometerReadingNonInjectionEnd { get; set; }
        public string Comments { get; set; }


        #endregion


        public string TechName { get; set; }
        public byte[] TechSignature { get; set; }
        public DateTimeOffset? DateSigned { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// isDirty starts true on each newly constructed report; rows read back from the table take
        /// the stored value instead.
        /// </summary>
        public bool isDirty { get; set; } = true;

    }
}
