/*
 * Lists an object's public properties as "Name=value " pairs, leaving out names in the excluded
 * list, which are compared case-insensitively. Unlike ClassTraceHelper, a throwing getter or a
 * null object throws to the caller, and a null value appends nothing after "=".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ellavan.ADA.Common.Tracing
{
    public static class ObjectTraceHelper
    {
        public static String TraceProperties(object classObject)
        {
            return TraceProperties(classObject, new List<String>());
        }

        public static String TraceProperties(object classObject, IEnumerable<String> excluded)
        {

            var properties = classObject.GetType().GetProperties().Where(a => excluded.FirstOrDefault(s => s.Equals(a.Name, StringComparison.OrdinalIgnoreCase)) == null);
            var sb = new StringBuilder();
            foreach (PropertyInfo property in properties)
            {
                sb.Append(property.Name);
                sb.Append('=');
                sb.Append(property.GetValue(classObject, null));
                sb.Append(" ");
            }

            return sb.ToString();
        }

    }
}
