// Part of the RadDataGrid stand-in: reads and writes the value at a property path such as
// "Pipe.Heat" (a null along the path reads as null).
using System;
using System.Globalization;
using System.Reflection;

namespace Telerik.XamarinForms.DataGrid
{
    internal static class PropertyPath
    {
        public static object GetValue(object item, string path)
        {
            foreach (var name in path.Split('.'))
            {
                if (item == null)
                    return null;
                item = item.GetType().GetRuntimeProperty(name)?.GetValue(item);
            }
            return item;
        }

        // Text is converted to the property's type; text that does not convert is dropped.
        public static void SetValue(object item, string path, object value)
        {
            int dot = path.LastIndexOf('.');
            var owner = dot < 0 ? item : GetValue(item, path.Substring(0, dot));
            var property = owner?.GetType().GetRuntimeProperty(path.Substring(dot + 1));
            if (property == null || !property.CanWrite)
                return;
            var type = property.PropertyType;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (!(value is string text) || target == typeof(string))
            {
                property.SetValue(owner, value);
                return;
            }
            if (text.Length == 0)
            {
                if (target != type || !type.IsValueType)
                    property.SetValue(owner, null);
                return;
            }
            try
            {
                property.SetValue(owner, Convert.ChangeType(text, target, CultureInfo.CurrentCulture));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
            }
        }
    }
}
