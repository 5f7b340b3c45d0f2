/*
 * A sqlite-net row holding text and a description, keyed by a string Id.
 */
using SQLite;

namespace Ellatia.MoldingModule.App.Models
{
    public class Item
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
