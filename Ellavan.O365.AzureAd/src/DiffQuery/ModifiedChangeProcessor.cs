/*
 * Completes a common diff change as a modification. It resolves the affected object's Path and
 * ExchangeIdentity, forces the action to Modify and converts the result with
 * DirectoryObjectConverter.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    internal class ModifiedChangeProcessor
    {
        internal static AzureAdChange CompleteChange(
            DiffQueryCommonChange change, 
            CommonChangesSnapshotProcessor snapshotProcessor, 
            AzureAdQueryHelper queryHelper)
        {
            var pathKey = PropertiesCorrelation.GetObjectPathPropertyName(change.AffectedObject.Type);
            var idKey = PropertiesCorrelation.GetExchangeIdentityPropertyName(change.AffectedObject.Type);
            change.AffectedObject.Path = GetProperty(change, pathKey, snapshotProcessor, queryHelper);
            change.AffectedObject.ExchangeIdentity = GetProperty(change, idKey, snapshotProcessor, queryHelper);
            change.ActionType = ActionType.Modify;
            return DirectoryObjectConverter.ConvertToChange(change);
        }

        private static string GetProperty(
            DiffQueryCommonChange change, 
            string pathKey, 
            CommonChangesSnapshotProcessor snapshotProcessor,
            AzureAdQueryHelper queryHelper)
        {
            System.Func<AzureAdQueryResult> getObjectProperties = null;
            // The property query is only supplied when the change itself lacks the key; otherwise
            // a null delegate is passed to the snapshot lookup.
            if (!change.Properties.TryGetValue(pathKey, out string path))
                getObjectProperties = () => queryHelper.GetObjectProperties(change.AffectedObject.Id,
                    change.AffectedObject.Type);

            // A snapshot value wins over the change's own value. If none is found, the change's
            // value is kept, and an empty or missing one becomes the object's Id string.
            if (!snapshotProcessor.TryGetValue(change.AffectedObject.Id, pathKey, getObjectProperties, out string objPath))
            {
                if (string.IsNullOrEmpty(path))
                    path = change.AffectedObject.Id.ToString();
            }
            else
                path = objPath;
            return path;
        }
    }
}
