/*
 * Pages through Microsoft Graph delta queries for one resource kind. The constructor fixes the
 * resource, API version, minimal-response flag and endpoint path. Each page request is built from
 * that path and the previous page's link. Each response is cut apart as raw text to find the next
 * link, the value array and whether it is the last page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.Models;

namespace Ellavan.Common.MicrosoftGraph
{
    public class MsGraphDiffQueryPaginator : DiffQueryPaginatorBase
    {
        private readonly Resource resource;

        private readonly GraphApiVersion graphApiVersion;

        /// <summary>
        /// Computed once in the constructor and used both to build request URLs and to locate links
        /// in responses, so those two always agree.
        /// </summary>
        private readonly string requestAddress;

        private readonly bool requestMinimal;

        /// <summary>
        /// GetRequestAddress throws for unsupported resources, so an invalid resource fails here
        /// rather than on the first page.
        /// </summary>
        internal MsGraphDiffQueryPaginator(
            IAuthenticatedClient authClient,
            ApiEndpointConfig endpointConfig,
            DiffQuerySettings settings) : base(new MsGraphApiConnection(authClient, endpointConfig, settings.GraphApiVersion))
        {
            resource = settings.Resource;
            graphApiVersion = settings.GraphApiVersion;
            requestMinimal = settings.RequestMinimal;
            requestAddress = GetRequestAddress(resource);
        }
        
        /// <summary>
        /// All member-style resources share the directoryObjects segment; they differ only in the
        /// fields and query options added later.
        /// </summary>
        private static string GetRequestAddress(Resource resource)
        {
            switch (resource)
            {
                case Resource.Groups:
                    return "groups";
                case Resource.Users:
                    return "users";
                case Resource.GroupMembers:
                case Resource.GroupMembersLegacy:
                case Resource.DirectoryRoleMembers:
                    return "directoryObjects";
                case Resource.Contacts:
                    return "contacts";
                default:
                    throw new ArgumentOutOfRangeException(nameof(resource), resource, null);
            }
        }

        protected override WebResponse GetDiffQueryResponse(
            string deltaLink,
            Dictionary<string, string> addHeaders = null)
        {
            // Every request, first or later, targets "<address>/delta"; only the resource part
            // changes.
            string requestUrl = requestAddress + "/delta";
            string requestResource;
            // An empty link means the first page, where the select list and any extra options are
            // built from scratch.
            if (string.IsNullOrEmpty(deltaLink))
            {
                // Fields are joined with an encoded comma, e.g. id and displayName become
                // "id%2CdisplayName"; Groups returns null and sends no $select.
                var fields = GetResourceApiFields();
                requestResource = fields == null ? string.Empty : "?$select=" + string.Join("%2C", fields);
                // These options are added after $select; for Groups, which has no select list,
                // neither branch applies, so no leading "?" is missing.
                if (resource == Resource.GroupMembersLegacy || resource == Resource.DirectoryRoleMembers)
                {
                    requestResource += "&$filter=gender eq ''&$expand=members($levels=max;$count=true)";
                }
                else if (resource == Resource.Users)
                {
                    requestResource += "&$expand=members($levels=max;$count=true)";
                }
            }
            else if (deltaLink.StartsWith("https"))
            {
                requestResource = deltaLink;
            }
            else
            {
                // A relative token such as "$skiptoken=X" becomes "?$skiptoken=X", and the same
                // filter or expand options are added again on each page.
                requestResource = "?" + deltaLink;
                if (resource == Resource.GroupMembersLegacy || resource == Resource.DirectoryRoleMembers)
                {
                    requestResource += "&$filter=gender eq ''&$expand=members($levels=max;$count=true)";
                }
                else if (resource == Resource.Users)
                {
                    requestResource += "&$expand=members($levels=max;$count=true)";
                }
            }

            return graphApiConnection.Get(requestUrl, requestResource, addHeaders);
        }

        protected override Dictionary<string, string> GetDiffQueryHeaders(string deltaLink)
        {
            // Asks for minimal responses when the settings request it; the link argument plays no
            // part.
            return requestMinimal ? new Dictionary<string, string> { { "Prefer", "minimal" } } : null;
        }

        /// <summary>
        /// Users adds onPremisesObjectIdentifier to the type's fields, GroupMembersLegacy adds
        /// members, and DirectoryRoleMembers asks for members alone.
        /// </summary>
        private string[] GetResourceApiFields()
        {
            switch (resource)
            {
                case Resource.Groups:
                    return null;
                case Resource.Users:
                    return GraphObjectTypesHelper.GetGraphObjectFields(typeof(MsGraphUser), graphApiVersion)
                        .Concat(new[] { "onPremisesObjectIdentifier" }).ToArray();
                case Resource.GroupMembers:
                    return GraphObjectTypesHelper.GetGraphObjectFields(typeof(MsGraphGroup), graphApiVersion);
                case Resource.GroupMembersLegacy:
                    return GraphObjectTypesHelper.GetGraphObjectFields(typeof(MsGraphGroup), graphApiVersion)
                        .Concat(new[] { "members" }).ToArray();
                case Resource.DirectoryRoleMembers:
                    return new[] { "members" };
                case Resource.Contacts:
                    return GraphObjectTypesHelper.GetGraphObjectFields(typeof(MsGraphContact), graphApiVersion);
                default:
                    throw new ArgumentOutOfRangeException(nameof(resource), resource, null);
            }
        }

        /// <summary>
        /// A page is treated as the last one when the raw text contains the delta link annotation.
        /// </summary>
        protected override DiffQueryPage ParseResponse(string response)
        {
            var lastPage = response.Contains("@odata.deltaLink");

            return new DiffQueryPage
            {
                LastPage = lastPage,
                DeltaLink = GetDeltaLink(response, lastPage),
                DiffQueryValue = GetDiffQueryValue(response)
            };
        }

        /// <summary>
        /// Every page is searched from "delta?", so the token name is kept; the returned
        /// text runs up to the next double quote.
        /// </summary>
        private string GetDeltaLink(string input, bool lastPage)
        {
            // Both branches build the same search text, so next and delta links are read the same
            // way.
            string searchStart;
            if (lastPage)
            {
                searchStart = requestAddress + "/delta?";
            }
            else
            {
                searchStart = requestAddress + "/delta?";
            }
            // For "...users/delta?$skiptoken=X\"..." this start points just past "delta?", so the
            // result is "$skiptoken=X". If the text is absent, IndexOf gives -1 and the start
            // lands at the length of the search text minus one.
            var deltaLinkStart = input.IndexOf(searchStart, StringComparison.OrdinalIgnoreCase) + searchStart.Length;
            // With no closing quote after the start, the end is -1 and Substring throws
            // ArgumentOutOfRangeException.
            var deltaLinkEnd = input.IndexOf("\"", deltaLinkStart, StringComparison.OrdinalIgnoreCase);
            return input.Substring(deltaLinkStart, deltaLinkEnd - deltaLinkStart);
        }

        private string GetDiffQueryValue(string input)
        {
            // Keeps everything from the first '[' through the last ']',
            // so the result depends on the exact response layout.
            var valueStart = input.IndexOf("[", StringComparison.OrdinalIgnoreCase);
            var valueEnd = input.LastIndexOf("]", StringComparison.OrdinalIgnoreCase) + 1;
            // If there is no '[' the start is -1 and Substring throws.
            return input.Substring(valueStart, valueEnd - valueStart);
        }
    }
}
