/*
 * Table row holding a sync version number and its entry date, keyed by an int.
 */
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class SyncVersion
    {
        [PrimaryKey]
        public int Id { get; set; }
        public Int64 VersionNumber { get; set; }
        public DateTime DateEntered { get; set; }
    }
}
