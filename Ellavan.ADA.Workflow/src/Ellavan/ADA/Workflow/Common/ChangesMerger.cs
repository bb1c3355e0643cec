/*
 * Loads Active Directory change sets from one or more storage files and concatenates them into a
 * single ADChanges.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;

namespace Ellavan.ADA.Workflow.Common
{
    public class ChangesMerger
    {
        public static ADChanges MergeADChanges(List<ADChanges> changesList)
        {
            // The first element is returned with its changes list extended in place by the rest,
            // in list order; an empty list throws from the indexer.
            ADChanges resultADChanges = changesList[0];
            if (changesList.Count > 1)
            {

                for (int i = 1; i < changesList.Count; i++)
                {
                    resultADChanges.changes.AddRange(changesList[i].changes);
                }
            }

            return resultADChanges;
        }

        public static ADChanges GetADChangesFromFiles(params string[] fileNames)
        {
            // With no file names, an empty ADChanges is returned rather than merging an empty
            // list.
            if (fileNames.Length > 0)
            {

                Trace.TraceInformation("Extracting AD changes from file");
                var list = new List<ADChanges>();
                foreach (var fileName in fileNames)
                {
                    var actualADChanges = new ActiveDirectoryChangesStorage(fileName, long.MaxValue).LoadAdChanges();

                    list.Add(actualADChanges);
                }

                Trace.TraceInformation("Extracting complete");
                return MergeADChanges(list);
            }
            else
            {
                Trace.TraceInformation("File name not found");
                return new ADChanges();
            }

        }
    }
}
