/*
 * Shift row stored in SQLite, holding job-card links, equipment serial numbers and calibration
 * dates, line settings, and audit, active and dirty flags.
 */
using System;
using SQLite;

namespace Ellatia.MoldingModule.App.Models
{
    public class Shift
    {
        /// <summary>
        /// The Guid key is not generated here and must be set before insert.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Action { get; set; }

        public string ShiftDayNight { get; set; }

        /// <summary>
        /// Date is a non-nullable DateTime, so it always has a value, DateTime.MinValue when unset,
        /// while the start and end stamps are nullable DateTimeOffsets.
        /// </summary>
        public DateTime Date { get; set; }

        public DateTimeOffset? DateTimeStart { get; set; }

        public DateTimeOffset? DateTimeEnd { get; set; }

        /// <summary>
        /// Unlike the matching links on RPTProcessingQC, the job-card Guids here are not nullable.
        /// </summary>
        public Guid JobCardId { get; set; }

        public string JobCardNo { get; set; }

        public Guid JobCardLineItemId { get; set; }

        public string ODId { get; set; }

        public string WTId { get; set; }

        public string ColorBand { get; set; }

        public string PlantLocaiton { get; set; }

        public DateTime? LastCalibrationTime { get; set; }

        public decimal? VolatageRequired { get; set; }
        public decimal? SandingGrid { get; set; }
        public decimal? BeltSpeed { get; set; }

        public string JeepSN { get; set; }

        public string IRGunSN { get; set; }

        public DateTime? IRGunCalibrationDate { get; set; }

        public string JeepCalibrationSN { get; set; }

        public DateTime? Jeep1stCalibrationDate { get; set; }

        public DateTime? Jeep2ndCalibrationDate { get; set; }

        public decimal? HolidayVoltageRequired { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTimeOffset? UpdatedOn { get; set; }

        public string UpdatedBy { get; set; }

        /// <summary>
        /// isActive and isDirty both start true for a new instance; values read from the table
        /// replace these defaults.
        /// </summary>
        public bool isActive { get; set; } = true;

        public bool isDirty { get; set; } = true;
        public string Spec { get; set; }
        public int NumberOfMolds { get; set; }
        public string InjectionHeadOperator { get; set; }
        public string MixingMethodRatio { get; set; }
        public bool Centralizer { get; set; } = false;
    }


}
