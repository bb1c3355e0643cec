/*
 * Prunes the read/write property table of a Modified change element, keeping only properties whose
 * object type and property name pair appears in the shared ProcessModifiedProps list, plus gPLink
 * and wWWHomePage on organizationalUnit objects. Elements of any other change type are left
 * untouched.
 */
using System.Collections;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
    public class DatabaseModifiedPropertiesFilter : IPropertiesFilter
    {
        public void Filter(ADChangeElem elem)
        {
            if (elem.ctChangeType != ChangeType.Modified) return;
            // Filter out disabled props
            string currentProp = null;
            // The keys are copied into an ArrayList first, because removing from the Hashtable
            // while enumerating its live Keys collection would invalidate the enumerator.
            foreach (string prop in new ArrayList(elem.htRWObjProps.Keys))
            {
                currentProp = prop;
                if (!ProcessProps(elem.strObjectType, currentProp,
                                  Singleton<ProcessPropsContainer>.Instance.ProcessModifiedProps))
                {
                    // The object type here must match exactly, including case, while the two
                    // property names match ignoring case.
                    if (string.Compare(elem.strObjectType, "organizationalUnit") == 0 &&
                        (string.Compare(currentProp, "gPLink",true) == 0 || string.Compare(currentProp, "wWWHomePage",true) == 0))
                    {
                        continue;
                    }
                    elem.htRWObjProps.Remove(currentProp);
                }
            }
        }

        private bool ProcessProps(string objectType, string currentProp,
            System.Collections.Generic.List<string[]> ProcessProps)
        {
            string[] arrayProcessedProp = null;
            foreach (string[] vPair in ProcessProps)
            {
                arrayProcessedProp = vPair;
                // Entries with fewer than two items cannot hold a type and name pair and are
                // skipped.
                if (arrayProcessedProp.Length <= 1)
                {
                    continue;
                }
                // Type and property both compare ignoring case; the first matching pair returns
                // true, so duplicate entries in the list change nothing.
                if (string.Compare(objectType, arrayProcessedProp[0], true) == 0 &&
                    string.Compare(currentProp, arrayProcessedProp[1], true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
