/*
 * Extension methods that read a named property of a PSObject, returning null or the type's default
 * when the object is null or lacks the property.
 */
using System.Collections;
using System.Management.Automation;

namespace Ellavan.Common.Powershell
{
    static class PSObjectHelper
    {
        internal static string GetAttribute(this PSObject x, string y)
        {
            var psPropertyInfo = x?.Properties[y];
            if (psPropertyInfo == null)
            {
                return null;
            }
            // A property that is present but holds null throws here, since ToString is called
            // directly on the value.
            return psPropertyInfo.Value.ToString();
        }

        internal static string[] GetAttributeArray(this PSObject x, string y)
        {
            var psPropertyInfo = x?.Properties[y];
            if (psPropertyInfo == null)
            {
                return null;
            }
            // The value must be a PSObject wrapping an ArrayList, otherwise the casts throw
            // InvalidCastException.
            var arrayList = (ArrayList)((PSObject)psPropertyInfo.Value).BaseObject;
            var res = new string[arrayList.Count];
            for (int i = 0; i < arrayList.Count; i++)
            {
                res[i] = arrayList[i].ToString();
            }
            return res;
        }

        internal static T GetAttribute<T>(this PSObject x, string y)
        {
            if (x == null) return default(T);

            var psPropertyInfo = x.Properties[y];
            // The cast unboxes, so T must match the stored runtime type exactly: a boxed int read
            // as long throws.
            return psPropertyInfo == null ? default(T) : (T)psPropertyInfo.Value;
        }
    }
}
