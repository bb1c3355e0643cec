/*
 * Specialises the generic Graph objects API for Microsoft Graph. It maps T to its API-specific
 * type through GraphObjectTypesHelper and reads relative paths from instances of mapped Graph
 * types. It also builds a select query from T's fields for the configured API version and supplies
 * MsGraphObjectCollection as the collection type.
 */
using System;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;

#nullable enable

namespace Ellavan.Common.MicrosoftGraph
{
    public class MsGraphObjectsApi<T> : GraphObjectsApiBase<T, MsGraphObjectCollection<T>>
        where T : IGraphObject
    {
        /// <summary>
        /// Holds the select query once it is built; it is never rebuilt, so a later change to
        /// GraphApiVersion does not affect it.
        /// </summary>
        private string? _selectParams;

        // Added from its callers (GraphObjectsApiFactory passes the connection's version; the
        // helpers here use Microsoft Graph v1.0).
        public MsGraphObjectsApi() : this(GraphApiVersion.MsGraphV1)
        {
        }

        public MsGraphObjectsApi(GraphApiVersion graphApiVersion)
        {
            GraphApiVersion = graphApiVersion;
        }

        protected override string GetRelativePath(Type type)
        {
            var actualType = GraphObjectTypesHelper.GetType(type);
            if (GraphObjectTypesHelper.IsMsGraphType(actualType))
            {
                // Activator.CreateInstance needs a public parameterless constructor on the mapped
                // type; the throwaway instance exists only to read its RelativePath.
                return ((IGraphObject) Activator.CreateInstance(actualType)).RelativePath;
            }

            return base.GetRelativePath(type);
        }

        protected override GraphApiVersion GraphApiVersion { get; set; }
        protected override Type GetApiSpecificType()
        {
            return GraphObjectTypesHelper.GetType(typeof(T));
        }

        /// <summary>
        /// The query is the select prefix followed by the comma-joined field names for T under the
        /// current GraphApiVersion, and it is built on first read.
        /// </summary>
        protected override string SelectAllFieldsParams => _selectParams ??=
            SelectParamNamePrefix + string.Join(",", GraphObjectTypesHelper.GetGraphObjectFields(typeof(T), GraphApiVersion));

        protected override Type GetObjectCollectionType()
        {
            return typeof(MsGraphObjectCollection<>);
        }

        protected override IObjectCollection<T> CreateGraphObjectCollection()
        {
            return new MsGraphObjectCollection<T>();
        }
    }
}
