/*
 * Drops changes and details that the domain's omit lists exclude, walking the list from the end so
 * that removals do not skip entries. A change is removed when its object type is the GPO type or
 * an omitted type, or when its old or new path is an omitted path. Modified changes that survive
 * lose each detail whose object type and property name are listed, and are removed once no details
 * remain.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangesProcessors
{
    public class InitialChangeProcessor : INativeChangeProcessor
    {
        private IOmitContainer m_objectContainer;
        private IOmitContainer m_propertyContainer;
        private IOmitContainer m_objectPathContainer;

        public InitialChangeProcessor(string domainName)
        {
            ListContainersLoader loader = new ListContainersLoader(domainName);
            this.m_objectContainer = loader.OmitObjectContainer();
            this.m_propertyContainer = loader.DirSyncOmitPropertyContainer();
            this.m_objectPathContainer = loader.OmitPathContainer();
        }

        static object _lock = new object();
        public void ProcessChanges(IList<ADChangeElem> changes)
        {
            FilterChanges(changes);
        }

        public void FilterChanges(IList<ADChangeElem> changes)
        {
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                var change = changes[i];

                if (!string.IsNullOrEmpty(change.strObjectType))
                {
                    if (change.strObjectType.Equals(WellKnownStrings.GpoObjectType, StringComparison.OrdinalIgnoreCase) || m_objectContainer.Contains(change.strObjectType))
                    {
                        changes.RemoveAt(i);
                        continue;
                    }
                }

                if (Ignored(change.strObjectPath) || Ignored(change.strObjectPath_New))
                {
                    changes.RemoveAt(i);
                    continue;
                }

                // Other change types that passed the checks above are kept with their details
                // untouched.
                if (change.ctChangeType != ChangeType.Modified)
                {
                    continue;
                }

                for (int j = change.arrDetails.Count - 1; j >= 0; j--)
                {
                    var detail = (ADChangeDetails) change.arrDetails[j];

                    // The key has the form type/property, for example "user/description"; a null
                    // object type yields "/description".
                    string value = string.Format("{0}/{1}", change.strObjectType, detail.strPropName);
                    
                    if (m_propertyContainer.Contains(value))
                    {
                        change.arrDetails.RemoveAt(j);
                    }
                }
                
                // A Modified change that arrived with no details is removed here as well.
                if (change.arrDetails.Count == 0)
                {
                    changes.RemoveAt(i);
                }
            }
        }

        private bool Ignored(string path)
        {
            // A null or empty path is never treated as omitted.
            return !string.IsNullOrEmpty(path) && this.m_objectPathContainer.Contains(path);
        }
    }
}
