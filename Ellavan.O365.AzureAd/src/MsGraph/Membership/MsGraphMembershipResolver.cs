/*
 * Resolves the members of a group into SecurityPrincipal objects. The static constructor fixes the
 * single group type accepted by CheckGroupType and the extra properties requested for members.
 * Each instance builds a DirectCollectionResolver over the group path that expands members and
 * requests the parser's mandatory properties plus these extra ones. Resolve reads an anchor value
 * from the group's properties, resolves it to a JSON node, and parses that node. A missing anchor
 * or any exception yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.O365.AzureAd.MsGraph.Membership
{
	public partial class MsGraphMembershipResolver : IMembershipResolver
    {
	    private static readonly HashSet<string> AllowedGroupTypesForGetMembersOperation;

	    private static readonly List<string> MandatoryPropertiesMembership;
	    private readonly IGraphApiConnection mGraphApiConnection;
		private readonly IDirectCollectionResolver mDirectCollectionResolver;
		private readonly ICollectionParser<SecurityPrincipal> mCollectionParserToSecurityPrincipal = new CollectionParserToSecurityPrincipal();

        public MsGraphMembershipResolver(IGraphApiConnection graphApiConnection)
		{
			mGraphApiConnection = graphApiConnection;
			List<string> mandatoryProperties = new List<string>();
			mandatoryProperties.AddRange(CollectionParserToSecurityPrincipal.MandatoryProperties);
			// The language runs the static constructor before this line, so
			// MandatoryPropertiesMembership is already filled. The parser's properties come first,
			// and duplicates are not removed.
			mandatoryProperties.AddRange(MandatoryPropertiesMembership);
            mDirectCollectionResolver = new DirectCollectionResolver(mGraphApiConnection, new MsGraphGroup().RelativePath,
                 AzureApiOptionalParameters.ExpandMembers, mandatoryProperties);
        }

        static MsGraphMembershipResolver()
        {
            AllowedGroupTypesForGetMembersOperation = new HashSet<string>
                {
                    "#microsoft.graph.group",
                };

            MandatoryPropertiesMembership = new List<string>
            {
                "@odata.type",
                "hideFromAddressLists",
                "hideFromOutlookClients",
                "proxyAddresses"
            };
        }

		public bool CheckGroup(Group group)
        {
            return CheckGroupType(group.ObjectType);
        }

        /// <summary>
        /// Callers pass ObjectType here despite the parameter name. The HashSet uses the default
        /// ordinal comparer, so "#microsoft.graph.group" matches but "#Microsoft.Graph.Group" does
        /// not.
        /// </summary>
        public static bool CheckGroupType(string recipientTypeDetails)
        {
            return AllowedGroupTypesForGetMembersOperation.Contains(recipientTypeDetails);
        }

        public IEnumerable<SecurityPrincipal> Resolve(Group group)
		{
			try
			{
				// A group without the membership property gets an empty list without any trace
				// entry.
				if (!group.Properties.TryGetValue(MembershipAsMsGraphPropertyNameMembership, out string membersAnchor))
                    return new List<SecurityPrincipal>();

                JsonNode o365Members = mDirectCollectionResolver.Resolve(membersAnchor);
				return (mCollectionParserToSecurityPrincipal.Parse(o365Members)); 
            }
			catch (Exception ex)
			{
				// Every failure, whether in resolving or parsing, is logged with the group's Guid
				// and swallowed, so callers cannot tell an error from an empty group.
				Trace.TraceError(String.Format(InternalErrorResolveMembershipMessage, group.Guid, ex.ToString()));
				return new List<SecurityPrincipal>();
			}
		}
	}
}
