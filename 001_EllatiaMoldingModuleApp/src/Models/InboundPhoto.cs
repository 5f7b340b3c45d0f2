/*
 * A photo row stored through sqlite-net and serialized with Newtonsoft.Json, always tied to a pipe
 * and optionally to a record, an RPT or a repair.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class InboundPhoto
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string PhotoType { get; set; }

        public Guid? RecordId { get; set; }
        public Guid? RPTId { get; set; }
        public Guid? RepairId { get; set; }
        public Guid PipeId { get; set; }
        public string localPath { get; set; }
        /// <summary>
        /// Returns localPath when it has text; when it is null or empty, builds a remote address
        /// from Id instead, and JSON output leaves it out.
        /// </summary>
        [JsonIgnore]
        public string Path
        {
            get
            {
                if (!String.IsNullOrEmpty(localPath))
                {
                    return localPath;
                }
                return $"https://photos.example/PhotosManagement/Get/{Id}";
            }
        }
        public string Remarks { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public string UpdatedBy { get; set; }

        /// <summary>
        /// Ignored by sqlite-net, so the bytes live only in memory; starts null.
        /// </summary>
        [Ignore]
        public byte[] Data { get; set; } = null;

        /// <summary>
        /// Unlike DeletedId and DownTimeEvent, this flag defaults to false.
        /// </summary>
        public bool isDirty { get; set; }
    }
}
