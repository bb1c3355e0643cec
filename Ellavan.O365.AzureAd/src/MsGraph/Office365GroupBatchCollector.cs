/*
 * Fills Office365Group wrappers with member and owner directory objects by sending MS Graph batch
 * GET requests in chunks of a configured size. Collect gathers incoming groups into a batch. Each
 * time the batch reaches batchSize, and once more for any remainder, it lazily yields the results
 * of CollectGroups. CollectGroups catches any exception, traces it and yields nothing for that
 * chunk. Within a chunk, a map from group object id to wrapper lets each batch response, matched
 * by request id, be attached back to its group. Membership and ownership are each requested only
 * when the options enable them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.MsGraph
{
    /// <summary>
    /// The owner and member collections start empty and are filled in place through the getters,
    /// since the fields are never reassigned.
    /// </summary>
    [Serializable]
    public class Office365Group
    {
        private readonly MsGraphGroup group;

        private readonly System.Collections.ObjectModel.Collection<MsGraphDirectoryObject> owners = new System.Collections.ObjectModel.Collection<MsGraphDirectoryObject>();

        private readonly System.Collections.ObjectModel.Collection<MsGraphDirectoryObject> members = new System.Collections.ObjectModel.Collection<MsGraphDirectoryObject>();

        public Office365Group(MsGraphGroup group)
        {
            this.group = group;
        }

        public MsGraphGroup Group => this.group;

        public System.Collections.ObjectModel.Collection<MsGraphDirectoryObject> Owners => this.owners;

        public System.Collections.ObjectModel.Collection<MsGraphDirectoryObject> Members => this.members;
    }

    public class Office365GroupBatchCollector : IOffice365MembershipCollector
    {
        private readonly Office365GroupCollectorOptions options;

        private readonly int batchSize;

        private readonly string groupMembersCollectionResourceTemplate;

        private readonly string groupOwnershipCollectionResourceTemplate;

        private readonly ICollectionParser<MsGraphDirectoryObject> directoryObjectParser;

        /// <summary>
        /// A null options argument falls back to default options. Both templates are built once
        /// here and later formatted with a group object id to give the members or owners path of
        /// that group.
        /// </summary>
        public Office365GroupBatchCollector(int batchSize, Office365GroupCollectorOptions options = null)
        {
            this.options = options ?? new Office365GroupCollectorOptions();
            this.batchSize = batchSize;
            this.groupMembersCollectionResourceTemplate = CollectionRelativePathUtils.CreateResourcePathTemplate(new MsGraphGroup().RelativePath, MemberCollection.RelativePathSegment);
            this.groupOwnershipCollectionResourceTemplate = CollectionRelativePathUtils.CreateResourcePathTemplate(new MsGraphGroup().RelativePath, OwnerCollection.RelativePathSegment);
            this.directoryObjectParser = CreateDirectoryObjectParser();
        }

        public IEnumerable<Office365Group> Collect(IGraphApiConnection connection, IEnumerable<Office365Group> groups)
        {
            List<Office365Group> batch = new List<Office365Group>();
            foreach (Office365Group group in groups)
            {
                batch.Add(group);
                // With batchSize 3 and 7 groups, chunks of 3 and 3 are sent here and the last 1
                // after the loop. A batchSize of 0 or less sends every group as its own chunk,
                // since Count is at least 1 after the Add.
                if (batch.Count < this.batchSize)
                {
                    continue;
                }

                foreach (Office365Group collectedGroup in this.CollectGroups(connection, batch))
                {
                    yield return collectedGroup;
                }

                // The list is reused for the next chunk; groups already yielded come from a
                // dictionary built per chunk, not from this list.
                batch.Clear();
            }

            if (batch.Count > 0)
            {
                foreach (Office365Group collectedGroup in this.CollectGroups(connection, batch))
                {
                    yield return collectedGroup;
                }
            }
        }

        private IEnumerable<Office365Group> CollectGroups(IGraphApiConnection connection, IEnumerable<Office365Group> groups)
        {
            IEnumerable<Office365Group> office365Groups;
            try
            {
                // CollectGroupsWithoutThrow runs eagerly, so any exception from parsing, batching
                // or building the map surfaces inside this try.
                IEnumerable<Office365Group> r = CollectGroupsWithoutThrow(connection, groups);
                office365Groups = r;
            }
            catch (Exception e)
            {
                string message = "Failed to Collect Office365 group membership information. " + e.ToString();
                System.Diagnostics.Trace.TraceError(message);
                // On failure the whole chunk yields no groups, so its groups are left out of the
                // output rather than returned without members.
                office365Groups = new List<Office365Group>();
            }

            return office365Groups;
        }

        private IEnumerable<Office365Group> CollectGroupsWithoutThrow(IGraphApiConnection connection, IEnumerable<Office365Group> groups)
        {
            // Group may contain Office365 groups and AD groups.
            // Need to collect membership information for Office 365 groups only
            MsGraphBatcher batcher = new MsGraphBatcher(connection);

            // key is group id, value is group. We need this dictionary because members of batch
            // are stored separately from groups in the Office365Group class. So we need have access to Office365Group
            // to store members in batch for this particular grpup
            Dictionary<Guid, Office365Group> groupMap = new Dictionary<Guid, Office365Group>();
            List<BatchRequest> memberBatchRequests = new List<BatchRequest>();
            List<BatchRequest> ownerBatchRequests = new List<BatchRequest>();
            foreach (Office365Group group in groups)
            {
                // ObjectId must parse as a Guid or this throws. A duplicate id within one chunk
                // makes Add throw. Either failure abandons the chunk through the catch in
                // CollectGroups.
                Guid id = new Guid(group.Group.ObjectId);
                groupMap.Add(id, group);
                if (this.options.IncludeMembership)
                {
                    string relativePath = string.Format(CultureInfo.InvariantCulture, this.groupMembersCollectionResourceTemplate, group.Group.ObjectId);
                    // The group Guid doubles as the request id, which is how each response is
                    // matched back through groupMap.
                    memberBatchRequests.Add(new BatchRequest(id, relativePath, isSimpleBatchRequest: true));
                }

                if (this.options.IncludeOwnership)
                {
                    string relativePath = string.Format(CultureInfo.InvariantCulture, this.groupOwnershipCollectionResourceTemplate, group.Group.ObjectId);
                    ownerBatchRequests.Add(new BatchRequest(id, relativePath, isSimpleBatchRequest: true));
                }
            }

            if (this.options.IncludeMembership)
            {
                // Member requests are sent as one batch call and owner requests as a separate
                // later call on the same batcher.
                var memberResponses = batcher.ExecuteBatchGet(memberBatchRequests);
                foreach (BatchResponse response in memberResponses)
                {
                    // associate group based on request id
                    Office365Group group;
                    // A response whose request id is not in the map is skipped.
                    if (groupMap.TryGetValue(response.Request.RequestId, out group))
                    {
                        IEnumerable<MsGraphDirectoryObject> parsedMembers = this.directoryObjectParser.Parse(response.OriginalResponse);
                        foreach (var parsedMember in parsedMembers)
                        {
                            // Parsed objects are appended to the existing Members collection, so
                            // collecting the same wrapper twice adds its members again.
                            group.Members.Add(parsedMember);
                        }
                    }
                }
            }

            if (this.options.IncludeOwnership)
            {
                var ownerResponses = batcher.ExecuteBatchGet(ownerBatchRequests);
                foreach (BatchResponse response in ownerResponses)
                {
                    // associate group based on request id
                    Office365Group group;
                    if (groupMap.TryGetValue(response.Request.RequestId, out group))
                    {
                        IEnumerable<MsGraphDirectoryObject> parsedOwners = this.directoryObjectParser.Parse(response.OriginalResponse);
                        foreach (var parsedOwner in parsedOwners)
                        {
                            group.Owners.Add(parsedOwner);
                        }
                    }
                }
            }

            // Every group in the chunk is returned, including any whose request got no matching
            // response, carrying whatever members and owners were attached.
            return groupMap.Values;
        }

        private static ICollectionParser<MsGraphDirectoryObject> CreateDirectoryObjectParser()
        {
            var objectParser = new GenericCollectionParser<MsGraphDirectoryObject>((objectId, properties) =>
            {
                MsGraphDirectoryObject parsedObject = new MsGraphDirectoryObject()
                {
                    Id = objectId
                };

                string odataType;
                // OdataType is set only when the property is present; otherwise it keeps the
                // default of MsGraphDirectoryObject.
                if (properties.TryGetValue(MsGraphResourceProperty.OdataType, out odataType))
                {
                    parsedObject.OdataType = odataType;
                }

                // Every property, the OData type included, is copied into a fresh dictionary for
                // the parsed object.
                parsedObject.Properties = new Dictionary<string, string>();
                foreach (var property in properties)
                {
                    parsedObject.Properties.Add(property.Key, property.Value);
                }

                return parsedObject;
            });
            // The wrapper pairs objectParser with a BatchResponseBodyExtractor, so Parse is called
            // with the raw batch response (OriginalResponse) rather than a bare collection.
            ICollectionParser<MsGraphDirectoryObject> result = new CollectionParserWrapOverExtractor<MsGraphDirectoryObject>(new BatchResponseBodyExtractor(), objectParser);
            return result;
        }
    }
}
