/*
 * Describes a single pipe as a SQLite row keyed by Id. It holds pipe identifiers, string reference
 * ids for OD, wall, grade, type and length type, and manifest values beside current values for
 * length and weight.
 */
using System;

namespace Ellatia.MoldingModule.App.Models
{
   public class Pipe
    {
        /// <summary>
        /// The attribute still applies to Id despite the blank line, because attributes attach to
        /// the next declaration.
        /// </summary>
        [SQLite.PrimaryKey]

        public Guid Id { get; set; }
        public int? SerialNo { get; set; }
        public string PipeNo { get; set; }
        public string PipeNo2 { get; set; }
        public string Heat { get; set; }
        public string Piece { get; set; }
        public string Plate { get; set; }
        public string PipeODId { get; set; }
        public string PipeWTId { get; set; }
         public string PipeGradeId { get; set; }
        public string PipeTypeId { get; set; }
        public string PipeLengthTypeId { get; set; }
        public string Specificaiton { get; set; }
        public decimal ManifestLength { get; set; }
        public decimal CurrentLength { get; set; }
        /// <summary>
        /// Weights are nullable, unlike the lengths, so a missing weight is stored as NULL rather
        /// than 0.
        /// </summary>
        public decimal? ManifestWeight { get; set; }
        public decimal? CurrentWeight { get; set; }
        public string ColorBand { get; set; }
        public decimal? AvgCoatingThickness { get; set; }
        public decimal? MinCoatingThickness { get; set; }
        public decimal? MaxCoatingThickness { get; set; }
        public string TBCNumber { get; set; }
        
        /// <summary>
        /// Nullable, so a pipe that is not tied to a job card stores NULL rather than an empty
        /// Guid.
        /// </summary>
        public Guid? JobCardId { get; set; }
    }
}
