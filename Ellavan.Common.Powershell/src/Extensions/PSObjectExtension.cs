/*
 * Extension methods that read a named property from a PSObject as a string, a string array, a
 * typed value or a list of converted elements. Each returns null, or default(T), when the object
 * itself is null or has no property of that name. Otherwise the value is cast directly, so a value
 * of the wrong shape raises InvalidCastException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;

namespace Ellavan.Common.Powershell.Extensions
{
    public static class PSObjectExtension
    {
        public static string GetAttribute(this PSObject psObj, string prop)
        {
            if (psObj == null)
                return null;

            var property = psObj.Properties[prop];

            return property?.Value.ToString();
        }

        public static string[] GetArrAttribute(this PSObject psObj, string prop)
        {
            if (psObj == null)
                return null;

            var property = psObj.Properties[prop];

            if (property == null)
                return null;

            // The property value is expected to be a PSObject wrapping an ArrayList; each element
            // is turned into a string with ToString, in index order.
            var val = (ArrayList)(((PSObject) property.Value).BaseObject);

            var res = new string[val.Count];

            for (var i = 0; i < val.Count; i++)
                res[i] = val[i].ToString();

            return res;
        }

        public static T GetAttribute<T>(this PSObject psObj, string prop)
        {
            if (psObj == null)
                return default(T);

            var property = psObj.Properties[prop];

            if (property == null)
                return default(T);

            // This is a plain cast, so a boxed value must match T exactly. For example, an int
            // stored in the property cannot be read as long.
            return (T)property.Value;
        }

        /// <summary>
        /// The same lookup as above, but the value is written into result, and a missing object or
        /// property resets result to default(T).
        /// </summary>
        public static void GetAttribute<T>(this PSObject psObj, string prop, ref T result)
        {
            if (psObj == null)
            {
                result = default(T);
                return;
            }

            var property = psObj.Properties[prop];

            if (property == null)
            {
                result = default(T);
                return;
            }

            result = (T)property.Value;
        }

        public static List<string> GetArrAttribute<TContainer>(this PSObject psObj, string prop) where TContainer : IEnumerable
        {
            // Uses ToString as the converter, so the elements must be non-null.
            return psObj.GetArrAttribute<TContainer>(prop, x => x.ToString());
        }

        /// <summary>
        /// Casts the value to TContainer and applies converter to each element in enumeration
        /// order, returning a new list.
        /// </summary>
        public static List<string> GetArrAttribute<TContainer>(this PSObject psObj, string prop, System.Func<object, string> converter) where TContainer : IEnumerable
        {
            if (psObj == null)
                return null;

            var property = psObj.Properties[prop];

            if (property == null)
                return null;

            var container = (TContainer)property.Value;

            var res = new List<string>();

            foreach (var obj in container)
            {
                res.Add(converter(obj));
            }

            return res;
        }
    }
}
