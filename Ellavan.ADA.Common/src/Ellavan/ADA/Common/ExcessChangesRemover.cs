using System;
using System.Diagnostics;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common
{
    //This class is designed to remove details from audit data records that have been generated because of new object approve
    //The cycle that that the event log is parsed (parser scenario, snapshot-based-reporting-class FillCustomViews method)
    //reads audit node data in the direction from "newest" to "oldest" and "write" detals of a change to the appropriate
    //audit query record, overwriting existing values.
    //Before building reports all audit data entries are sorted by dates (rotation, report cache date ranging functions). That means
    //that any audit data entries that have been got unsorted won't now mess the event log reporting (but if the details stored will be ADD and MODIFY for the same object, 
    //the formatters will then show a doubly entry in the feedback instead of one)
    public class ExcessChangesRemover
    {       
        /// <summary>
        /// Marks the whenChanged, instance whenChanged and whenCreated details of objects that were
        /// both added and moved as deleted when they match the time of the related change. Errors
        /// are only traced, and the list is changed in place.
        /// </summary>
        public static void RemoveExcessChangesForAddedObjects(IList<ADChangeElem> changes)
        {
            Dictionary<string, List<ADChangeElem>> createdObjects,
                                                    movedObjects;
            try
            {
                IList<ADChangeElem> processedData = changes;

                SeparateByChangeTypes(processedData, out createdObjects, out movedObjects);

                // Both an add and a move of the same object GUID are needed, so nothing is done
                // unless both groups are non-empty.
                if (createdObjects.Count <= 0 || movedObjects.Count <= 0)
                {
                    return;
                }

                // The larger map is walked and the smaller one is used for lookups. Either order
                // pairs the same elements, because the type check picks the direction.
                if (createdObjects.Count > movedObjects.Count)
                {
                    RemoveFromStoredEntities(createdObjects, movedObjects);
                }
                else
                {
                    RemoveFromStoredEntities(movedObjects, createdObjects);  
                }
            }
            catch (Exception ex)
            {          
                Trace.TraceError(ADCR_RESOURCES.REMOVE_EXCESS_DETAILS_OPERATION_ERROR, ex);
            }
        }
        private static void RemoveFromStoredEntities(Dictionary<string, List<ADChangeElem>> storedObjects, IDictionary<string, List<ADChangeElem>> visitingObjects)
        {
            foreach (var pair in storedObjects)
            {
                foreach (var changeElem in pair.Value)
                {
                    List<ADChangeElem> moveEntries;
                    // For each pair the Moved entry always loses details that match the Added
                    // entry's time. A Moved entry is never compared with itself, since the two
                    // maps hold different change types.
                    if (!visitingObjects.TryGetValue(pair.Key, out moveEntries)) continue;
                    foreach (var chItem in moveEntries)
                    {
                        // delete duplicated events
                        if (chItem.ctChangeType == ChangeType.Moved)
                            FilterByCreated(chItem, changeElem);
                        else
                            FilterByCreated(changeElem, chItem);
                    }
                }
            }
        }

        //will remove details from visiting changes with the same "whenChanged" value received from "stored" changes
        private static void FilterByCreated(ADChangeElem moveEntry, ADChangeElem creadetEntry)
        {
            foreach (ADChangeDetails changeElem in moveEntry.arrDetails)
            {
                // Only the three timestamp properties qualify; the names are compared ignoring
                // case.
                if (
                    !(
                        string.Compare(changeElem.strPropName, ADCR_RESOURCES.WHENCHANGED_ATTRIBUTE_NAME, true) == 0)     
                            && 
                        !(string.Compare(changeElem.strPropName, ADCR_RESOURCES.INST_WHENCHANGED_ATTRIBUTE_NAME, true) == 0)
                            &&
                            string.Compare(changeElem.strPropName, ADCR_RESOURCES.WHENCREATED_ATTRIBUTE_NAME, true) != 0
                                
                    ) continue;
                // Times are compared to the second, so for example 10:00:00.2 and 10:00:00.9 count
                // as the same.
                if (!Utils.DateTimeUtils.CompareTimes(changeElem.when, creadetEntry.when, CompareLevel.ToTheSecond)) continue;
                changeElem.bDeleted = true;
            }
        }
      
        private static void SeparateByChangeTypes(IEnumerable<ADChangeElem> changes, out Dictionary<string, List<ADChangeElem>> createdObjects, out Dictionary<string, List<ADChangeElem>> movedObjects)
        {
            createdObjects = new Dictionary<string, List<ADChangeElem>>();
            movedObjects = new Dictionary<string, List<ADChangeElem>>();

            foreach (ADChangeElem chItem in changes)
            {
                switch (chItem.ctChangeType)
                {
                    case ChangeType.Added:
                        AddEntry(createdObjects, chItem);
                        break;
                    case ChangeType.Moved:
                        AddEntry(movedObjects, chItem);                       
                        break;
                    default:
                        // Change types other than Added and Moved are not used in the removal.
                        continue;
                }
            }
        }

        /// <summary>
        /// Groups changes by object GUID; a repeated GUID adds to the existing list.
        /// </summary>
        private static void AddEntry(IDictionary<string, List<ADChangeElem>> addTo, ADChangeElem addWhat)
        {
            List<ADChangeElem> entries;
            if (addTo.TryGetValue(addWhat.strObjectGuid, out entries))
                entries.Add(addWhat);
            else
                addTo.Add(addWhat.strObjectGuid, new List<ADChangeElem> { addWhat });
        }
    }    
}
