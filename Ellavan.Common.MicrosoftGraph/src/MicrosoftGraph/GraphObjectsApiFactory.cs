/*
 * Factory that picks the Azure AD Graph or the Microsoft Graph implementation for connections,
 * object APIs and diff-query paginators. Connection and object-API creation branch on the API
 * version through GraphApiVersionHelper and return null for a version that neither check accepts.
 * The object API follows the version of the connection passed in, so the connection has to be
 * created first. Paginators branch on the resource named in the diff-query settings instead.
 */
using System;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.DiffQuery;
using Ellavan.Common.MicrosoftGraph.Models;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.Common.MicrosoftGraph
{
    // The current version enum (Common), not the obsolete one of the GraphApi namespace.
    using GraphApiVersion = Ellavan.Common.AzureApi.Common.GraphApiVersion;

	public sealed class GraphObjectsApiFactory : IGraphObjectsApiFactory, IDiffQueryPaginatorFactory
	{
        /// <summary>
        /// One shared instance, exposed through two static properties each typed as one of the two
        /// interfaces it implements.
        /// </summary>
        private static GraphObjectsApiFactory _instance = new GraphObjectsApiFactory();

        public static IGraphObjectsApiFactory GraphObjectsApiFactoryInstance => _instance;

        public static IDiffQueryPaginatorFactory DiffQueryPaginatorFactoryInstance => _instance;

        public IGraphApiConnection CreateGraphApiConnection(IAuthenticatedClient authenticatedClient,ApiEndpointConfig apiEndpointConfig, GraphApiVersion version)
        {
            // The Azure AD check runs first, so it wins for any version that both helpers would
            // accept.
            if (GraphApiVersionHelper.IsAzureAdApi(version))
            {
                return new GraphApiConnection(authenticatedClient, apiEndpointConfig, version);
            }

            if (GraphApiVersionHelper.IsMsGraph(version))
            {
                return new MsGraphApiConnection(authenticatedClient, apiEndpointConfig, version);
            }

            // Callers have to handle a null connection for a version outside both families.
            return null;
        }

        public IDiffQueryPaginator CreateDiffQueryPaginator(IAuthenticatedClient authenticatedClient,
            ApiEndpointConfig apiEndpointConfig,
            DiffQuerySettings settings)
        {

            // Unknown uses the generic paginator, which does not receive the settings, while the
            // five listed resources use the Microsoft Graph paginator, which does.
            switch (settings.Resource)
            {
                case Resource.Unknown:
                    {
                        return new DiffQueryPaginator(authenticatedClient, apiEndpointConfig);
                    }
                case Resource.Users:
                case Resource.Groups:
                case Resource.Contacts:
                case Resource.DirectoryRoles:
                case Resource.OrganizationInfo:
                    {
                        return new MsGraphDiffQueryPaginator(authenticatedClient, apiEndpointConfig, settings);

                    }
                default:
                    {
                        // Any other resource value throws, with the parameter name
                        // "settings.Resource" and the offending value attached.
                        throw new ArgumentOutOfRangeException("settings.Resource", settings.Resource, null);
                    }
            }
        }

        public IGraphObjectsApi<T> CreateGraphObjectsApi<T>(IGraphApiConnection connection) where T : IGraphObject
        {
            // Checks the same version order as CreateGraphApiConnection, so a connection and its
            // object API land on the same implementation family.
            if (GraphApiVersionHelper.IsAzureAdApi(connection.GraphApiVersion))
            {
                return new GraphObjectsApi<T>(connection.GraphApiVersion);
            }

            if (GraphApiVersionHelper.IsMsGraph(connection.GraphApiVersion))
            {
                return new MsGraphObjectsApi<T>(connection.GraphApiVersion);
            }

            // Returns null for a connection whose version neither helper accepts, just as
            // CreateGraphApiConnection does.
            return null;
        }
    }
}
