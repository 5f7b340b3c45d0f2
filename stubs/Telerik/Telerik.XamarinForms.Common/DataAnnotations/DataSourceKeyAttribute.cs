// Stand-in for Telerik's DataSourceKey attribute: the key RadDataForm passes to its
// PropertyDataSourceProvider to get a property's picker items.
using System;

namespace Telerik.XamarinForms.Common.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataSourceKeyAttribute : Attribute
    {
        public DataSourceKeyAttribute(object key)
        {
            Key = key;
        }

        public object Key { get; }
    }
}
