/*
 * Turns directory link changes into AzureAdChange records. For each link, both the source and
 * target objects get their Path and ExchangeIdentity from the realtime snapshot processor, which
 * is given a live property query through AzureAdQueryHelper. The object Id is used when no value
 * is found. The converted change then takes its Origination from the source object's on-premises
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;

namespace  Ellavan.O365.AzureAd.DiffQuery
{
    internal class LinkChangesProcessor
    {
        private readonly AzureAdQueryHelper _queryHelper;
        private readonly CommonChangesSnapshotProcessor _snapshotProcessor;
        
        /// <summary>
        /// Property key read from the source object's queried properties to decide origination.
        /// </summary>
        private readonly string _onPremKey = AzureAdObjectProperties.IsOnPremise;

        public LinkChangesProcessor(AzureAdQueryHelper queryHelper, RealTimeStorage realTimeStorage)
        {
            _queryHelper = queryHelper;
            _snapshotProcessor = new CommonChangesSnapshotProcessor(realTimeStorage);
        }

        public IEnumerable<AzureAdChange> Process(IList<DiffQueryLinkChange> changes)
        {
            // ToList runs every conversion immediately, so all snapshot lookups and queries happen
            // during this call rather than on later enumeration.
            return changes.Select(Process).ToList();
        }


        public AzureAdChange Process(DiffQueryLinkChange change)
        {
            ProcessObjectPropsValues(_snapshotProcessor, _queryHelper, change.SourceObject);
            ProcessObjectPropsValues(_snapshotProcessor, _queryHelper, change.TargetObject);

            var azureChange =  DirectoryLinkConverter.ConvertToChange(change);
            azureChange.Origination = DefineOrigination(_queryHelper,change.SourceObject);
            return azureChange;
        }

        /// <summary>
        /// Defaults to the cloud directory; only an on-premises flag equal, ignoring case, to
        /// true marks it as local.
        /// </summary>
        private Origination DefineOrigination(AzureAdQueryHelper queryHelper,AdObject sourceObject)
        {
            Origination origination = Origination.AzureActiveDirectory;
            // This goes to the query helper directly rather than through the snapshot processor.
            if (queryHelper.GetObjectProperties(sourceObject.Id, sourceObject.Type).TryGetValue(_onPremKey, out string value))
            {
                if (value.EqualsOrdinalIgnoreCase(bool.TrueString))
                    origination = Origination.LocalActiveDirectory;
            }
            return origination;
        }


        private static void ProcessObjectPropsValues(
            CommonChangesSnapshotProcessor snapshotProcessor,
            AzureAdQueryHelper queryHelper,
            AdObject object1
            )
        {
            // Both key names depend on the object's type, as returned by PropertiesCorrelation.
            var pathKey = PropertiesCorrelation.GetObjectPathPropertyName(object1.Type);
            var idKey = PropertiesCorrelation.GetExchangeIdentityPropertyName(object1.Type);
            object1.Path = GetProperty(snapshotProcessor, queryHelper, object1, pathKey);
            object1.ExchangeIdentity = GetProperty(snapshotProcessor, queryHelper, object1, idKey);
        }

        private static string GetProperty(
            CommonChangesSnapshotProcessor snapshotProcessor, 
            AzureAdQueryHelper queryHelper, 
            AdObject obj, 
            string pathKey)
        {

            // The query delegate is passed as the property source for the snapshot lookup; when
            // TryGetValue reports no value, the object's Id string is used instead.
            if (!snapshotProcessor.TryGetValue(obj.Id, pathKey,
                () => queryHelper.GetObjectProperties(obj.Id, obj.Type),
                out var path))
            {
                path = obj.Id.ToString();
            }
            return path;
        }
    }
}
