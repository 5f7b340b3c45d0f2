// Stand-in for Telerik's DisplayOptions attribute: the header RadDataForm shows for a property.
using System;

namespace Telerik.XamarinForms.Common.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayOptionsAttribute : Attribute
    {
        public string Header { get; set; }
    }
}
