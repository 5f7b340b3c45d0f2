/*
 * Pairs a mold tally with its processing QC record for a report and exposes the QC date in local
 * time.
 */
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class RPTMoldTallyViewModel
    {
        public MoldTally MoldTally { get; set; }
        public RPTProcessingQC RPTProcessingQC { get; set; }
        /// <summary>
        /// Returns null when either the QC record or its date is missing. Otherwise it converts the
        /// date to local time, so 10:00 +00:00 becomes 05:00 on a UTC-5 machine.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                if (RPTProcessingQC == null)
                {
                    return null;
                }

                if (!RPTProcessingQC.Date.HasValue)
                {
                    return null;
                }

                return RPTProcessingQC.Date.Value.LocalDateTime;
            }
        }
    }
}
