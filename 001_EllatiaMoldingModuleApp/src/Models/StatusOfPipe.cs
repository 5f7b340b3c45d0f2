/*
 * Lookup row for a pipe status, keyed by Guid, with a sort order and an Accepted flag.
 */
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class StatusOfPipe
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Status { get; set; }
        public int SortOrder { get; set; }
        public bool Accepted { get; set; }
        public string Description { get; set; }
    }
}
