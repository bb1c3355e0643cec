// Written from its callers (installers, ServicePrincipalHelper, CloudConnection): the half of
// GraphObjectsHelper that hands each call to the objects API of the connection's version.
using System.Collections.Generic;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.Helpers
{
    public partial class GraphObjectsHelper
    {
        public static T Create<T>(IGraphApiConnection conn, T obj, string relativePath)
            where T : IGraphObject
        {
            return GetGraphObjectsApi<T>(conn).Create(conn, obj, relativePath);
        }

        public static IEnumerable<T> GetAll<T>(IGraphApiConnection conn, string relativePath)
            where T : IGraphObject
        {
            return GetGraphObjectsApi<T>(conn).GetAll(conn, relativePath);
        }

        public static void Update<T>(IGraphApiConnection conn, T obj)
            where T : IGraphObject
        {
            GetGraphObjectsApi<T>(conn).Update(conn, obj);
        }

        public static void Update<T>(IGraphApiConnection conn, T obj, string path)
            where T : IGraphObject
        {
            GetGraphObjectsApi<T>(conn).Update(conn, obj, path);
        }

        public static T GetByObjectId<T>(IGraphApiConnection conn, string objectId)
            where T : IGraphObject
        {
            return GetGraphObjectsApi<T>(conn).GetByObjectId(conn, objectId);
        }

        public static T GetByEqualFilter<T>(IGraphApiConnection conn, string propName, string propVal)
            where T : IGraphObject
        {
            return GetGraphObjectsApi<T>(conn).GetByEqualFilter(conn, propName, propVal);
        }
    }
}
