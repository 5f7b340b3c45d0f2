// Stand-in for Telerik's PropertySortDescriptor and SortOrder: sort a RadDataGrid by the value at
// PropertyName (a property path such as "MoldTally.ProdSeriesNo").
namespace Telerik.XamarinForms.Common.Data
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }

    public class PropertySortDescriptor
    {
        public string PropertyName { get; set; }

        public SortOrder SortOrder { get; set; }
    }
}
