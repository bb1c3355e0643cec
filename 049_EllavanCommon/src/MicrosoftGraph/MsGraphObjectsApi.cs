using System;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;

#nullable enable

namespace Ellavan.Common.MicrosoftGraph
{
    /// <summary>
    /// Graph object access whose "select all fields" query lists every field known for T under the
    /// current GraphApiVersion.
    /// </summary>
    public class MsGraphObjectsApi<T> : GraphObjectsApiBase<T, MsGraphObjectCollection<T>>
        where T : IGraphObject
    {
        private string? _selectParams;

        protected override string GetRelativePath(Type type)
        {
            var actualType = GraphObjectTypesHelper.ModifyTypeIfNeeded(type);
            if (GraphObjectTypesHelper.IsProxyType(actualType))
            {
                // Proxy types carry their own path, so a throwaway instance is built to read it;
                // such types need a public parameterless constructor.
                return ((IGraphObject) Activator.CreateInstance(actualType)).RelativePath;
            }

            return base.GetRelativePath(type);
        }

        protected override GraphApiVersion GraphApiVersion { get; set; }
        protected override Type GetApiSpecificType()
        {
            return GraphObjectTypesHelper.ModifyTypeIfNeeded(typeof(T));
        }

        /// <summary>
        /// Built once on first use and cached, so later changes to GraphApiVersion do not change
        /// the field list.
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
