// Stand-in for Telerik's PropertyDataSourceProvider: RadDataForm asks it for the items of a
// property's picker by the property's DataSourceKey.
using System.Collections;

namespace Telerik.XamarinForms.Input.DataForm
{
    public class PropertyDataSourceProvider
    {
        public virtual IList GetSourceForKey(object key)
        {
            return null;
        }
    }
}
