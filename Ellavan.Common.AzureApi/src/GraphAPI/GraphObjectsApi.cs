// Written from its callers (GraphObjectsHelper, GraphObjectsApiFactory in 049): the Azure AD Graph
// (graph.windows.net) counterpart of MsGraphObjectsApi.
using System;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models;

namespace Ellavan.Common.AzureApi.GraphApi
{
    /// <summary>
    /// Objects API over the Azure AD Graph model classes; an interface T is read as the class that
    /// implements it there. Azure AD Graph sends every field by default, so no select list is added.
    /// </summary>
    public class GraphObjectsApi<T> : GraphObjectsApiBase<T, ObjectCollection<T>>
        where T : IGraphObject
    {
        public GraphObjectsApi(Common.GraphApiVersion graphApiVersion)
        {
            GraphApiVersion = graphApiVersion;
        }

        protected override Common.GraphApiVersion GraphApiVersion { get; set; }

        protected override string SelectAllFieldsParams => string.Empty;

        protected override Type GetApiSpecificType()
        {
            var type = typeof(T);
            if (type == typeof(IGraphUser)) return typeof(User);
            if (type == typeof(IGraphGroup)) return typeof(Group);
            if (type == typeof(IGraphContact)) return typeof(Contact);
            if (type == typeof(IGraphDevice)) return typeof(Device);
            if (type == typeof(IOrganization)) return typeof(TenantDetail);
            if (type == typeof(IGraphDirectoryRoleTemplate)) return typeof(DirectoryRoleTemplate);
            return type;
        }

        protected override Type GetObjectCollectionType()
        {
            return typeof(ObjectCollection<>);
        }

        protected override IObjectCollection<T> CreateGraphObjectCollection()
        {
            return new ObjectCollection<T>();
        }
    }
}
