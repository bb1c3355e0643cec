/*
 * Merges one audit-log property change into the change elements a container holds for the same
 * object. The detail is folded into the first Modify change. When no Modify change exists and the
 * constructor flag is set, a new change is created instead, either from an earlier change or
 * through the searcher. The analyzer keeps object GUIDs across calls, and a GUID it has recorded
 * is skipped when dir-sync details for one resource-named property are stripped.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventAnalysis;

internal sealed class ChangeEventAnalyzer
{
    private readonly bool _createCreationEntriesForCreationDetails;
    private readonly IAdChangeSearcher _reader;
    /// <summary>
    /// Per instance and growing across calls; a GUID listed here is left out of the dir-sync
    /// cleanup.
    /// </summary>
    private readonly HashSet<string> _objectsAddedWithExactObjectGuids;

    public ChangeEventAnalyzer(IAdChangeSearcher reader, bool createCreationEntriesForCreationDetails = false)
    {
        this._reader = reader;
        this._createCreationEntriesForCreationDetails = createCreationEntriesForCreationDetails;

        this._objectsAddedWithExactObjectGuids = new HashSet<string>();
    }

    public void ApplyEventChange(EventBasedChangesContainer container, ELEntry entry, ADChangeDetails details, string whoChanged)
    {
        bool found = false;
        ADChangeElem lastOtherChange = null;
        IList<ADChangeElem> changes = container.GetChangesByObjectSid(entry);

        // Only the first Modify change takes the detail. Non-Modify changes seen before it are
        // remembered in lastOtherChange as a template for the creation path.
        foreach (ADChangeElem change in changes)
        {
            if (change.ctChangeType != ChangeType.Modify)
            {
                lastOtherChange = change;
                continue;
            }

            found = true;
            change.arrDetails.Add(details);

            // The detail is attached even when the change is already as new as the entry or newer.
            // Only an older change has its who and when fields advanced. For example, a stored
            // stamp of 100 and an entry stamp of 120 moves the stamp to 120 and adds the editor,
            // while a stored stamp of 130 leaves them as they are.
            if (change.ww_timespamp >= entry.m_timestamp)
            {
                break;
            }

            change.hWhoChanged[whoChanged] = entry.m_dt;
            change.ww_timespamp = entry.m_timestamp;
            change.when = entry.m_dt;
            break;
        }

        if (found)
        {
            ADChangeElem lastChange = null;

            foreach (ADChangeElem change in changes)
            {
                if (!string.IsNullOrEmpty(change.strObjectGuid) && !this._objectsAddedWithExactObjectGuids.Contains(change.strObjectGuid))
                {
                    // Walking backwards keeps the indices valid while RemoveAt shifts the later
                    // items.
                    for (int index = change.arrDetails.Count - 1; index >= 0; index--)
                    {
                        var changeDetails = (ADChangeDetails)change.arrDetails[index];

                        if (changeDetails.bIsDirSync && changeDetails.strPropName_Full.Equals(ResourceStrings.GetString(-1403015683), StringComparison.OrdinalIgnoreCase))
                        {
                            change.arrDetails.RemoveAt(index);
                        }
                    }
                }

                lastChange = change;
            }

            // Only the last change's GUID is recorded, so earlier changes with other GUIDs stay
            // eligible for cleanup on later calls.
            if (!string.IsNullOrEmpty(lastChange != null ? lastChange.strObjectGuid : null))
            {
                this._objectsAddedWithExactObjectGuids.Add(lastChange.strObjectGuid);
            }
        }

        if (!found && this._createCreationEntriesForCreationDetails)
        {
            ADChangeElem newChange;

            if (lastOtherChange != null)
            {
                // A Create change whose object type equals a resource-named type stops the event
                // here, and nothing is added.
                if (lastOtherChange.ctChangeType == ChangeType.Create && string.Compare(lastOtherChange.strObjectType, ResourceStrings.GetString(-1403016126)) == 0)
                {
                    return;
                }

                newChange = new ADChangeElem(lastOtherChange);
            }
            else
            {
                // With no earlier change, the element is built from the entry through the
                // searcher. A null result means none could be built, and the event is dropped.
                newChange = AdObjectResolver.TryCreateChangeElement(entry, this._reader);

                if (newChange == null)
                {
                    return;
                }
            }

            // Whichever source supplied it, the new change gets this entry's editor and keeps only
            // this one detail before it joins the container.
            AdObjectResolver.MarkModifiedBy(newChange, entry, whoChanged);
            newChange.arrDetails.Clear();
            newChange.arrDetails.Add(details);
            container.AddChange(newChange);
        }
    }
}
