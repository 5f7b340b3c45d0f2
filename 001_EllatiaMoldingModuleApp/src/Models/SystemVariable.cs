/*
 * Internal setting row keyed by a string Id; its value is always stored as text in strValue,
 * alongside a value type, lookup-table column names, a category and timestamps.
 */
using SQLite;
using System;

namespace Ellatia.MoldingModule.App.Models
{
    class SystemVariable
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string strValue { get; set; }

        public string Description { get; set; }

        public string ValueType { get; set; }

        public string LookUpTable { get; set; }

        public string LookUpColumnId { get; set; }

        public string LookUpColumnValue { get; set; }
        public DateTime DateEntered { get; set; }

        public DateTime DateModified { get; set; }
        public string Category { get; set; }
    }
}
