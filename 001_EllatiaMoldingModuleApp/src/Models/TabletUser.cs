/*
 * Tablet user row with name, email, PIN and audit fields; it carries no [PrimaryKey] attribute,
 * and isDirty defaults to false, unlike on Shift and RPTProcessingQC.
 */
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    public class TabletUser
    {
        public Guid Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Pin { get; set; }

        public DateTimeOffset? CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTimeOffset? UpdatedOn { get; set; }

        public string UpdatedBy { get; set; }

        public bool Enabled { get; set; }
        public bool isDirty { get; set; }
        
    }

}
