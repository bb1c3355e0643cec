// Added: the comparing half of ADChangeBuilder, written from its caller (026's
// SnapshotDataProviderHelper.CompareSnapshots): two snapshot files (one object a line, as
// SnapshotObjectReader reads them) are compared object by object, matched by GUID, with
// ADObject.CompareTo for an object in both; the new snapshot's objects go to the counter, and the
// properties filter is applied to every change.
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Licensing;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Common
{
    public partial class ADChangeBuilder
    {
        private readonly IAdObjectCounter adObjectCounter;
        private readonly ICancellationToken cancellationToken;

        public ADChangeBuilder(string domainName, IAdObjectCounter adObjectCounter, ICancellationToken cancellationToken) : this(domainName)
        {
            this.adObjectCounter = adObjectCounter;
            this.cancellationToken = cancellationToken;
        }

        public IPropertiesFilter PropertiesFilter { get; set; }

        public ADChanges Compare2(string previousSnapshot, string currentSnapshot)
        {
            var changes = new ADChanges();
            Dictionary<string, ADObject> previous = ReadObjects(previousSnapshot, false);
            foreach (ADObject current in ReadObjects(currentSnapshot, true).Values)
            {
                ADObject old;
                if (previous.TryGetValue(current.m_guid, out old))
                {
                    previous.Remove(current.m_guid);
                    old.CompareTo(current, changes, this);
                }
                else
                {
                    changes.Add(ObjectChange(current, ChangeType.Created));
                }
            }
            foreach (ADObject removed in previous.Values)
                changes.Add(ObjectChange(removed, ChangeType.Removed));

            if (PropertiesFilter != null)
            {
                foreach (ADChangeElem change in (IList<ADChangeElem>)changes)
                    PropertiesFilter.Filter(change);
            }
            return changes;
        }

        private ADChangeElem ObjectChange(ADObject adObject, ChangeType changeType)
        {
            var change = new ADChangeElem();
            change.m_RepHeader = m_RepHeader2;
            change.ctChangeType = changeType;
            change.strObjectPath = adObject.m_strObjectPath;
            change.strObjectPath_New = adObject.m_strObjectPath;
            change.strObjectType = adObject.m_strObjectType;
            change.strObjectGuid = adObject.m_guid;
            change.ObjectSid = adObject.GetSid();
            AddObjProps(change, adObject);
            return change;
        }

        private Dictionary<string, ADObject> ReadObjects(string snapshotPath, bool count)
        {
            var objects = new Dictionary<string, ADObject>();
            using (StreamReader reader = new CompressedFile(snapshotPath).BeginUsingStreamReader())
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    if (cancellationToken != null)
                        cancellationToken.ThrowIfCancellationRequested();
                    var adObject = new ADObject(line, domainName);
                    adObject.FillFields();
                    if (count && adObjectCounter != null)
                        adObjectCounter.Process(adObject);
                    if (adObject.m_guid != null)
                        objects[adObject.m_guid] = adObject;
                }
            }
            return objects;
        }
    }
}
