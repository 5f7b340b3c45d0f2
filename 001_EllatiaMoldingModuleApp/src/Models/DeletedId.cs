/*
 * A sqlite-net table row recording which entity was deleted, by whom and when.
 */
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class DeletedId
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid EntityId { get; set; }
        public string Entity { get; set; }
        public string DeletedBy { get; set; }
        public DateTimeOffset? DeletedOn { get; set; }

        /// <summary>
        /// Every new instance starts with this flag set.
        /// </summary>
        public bool isDirty { get; set; } = true;
    }
}
