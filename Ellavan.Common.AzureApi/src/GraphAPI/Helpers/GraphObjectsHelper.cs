/*
 * Offers shorthand overloads for working with Graph directory objects. Create and GetAll forward
 * to their overloads that take an explicit relative path: Create passes the object's own
 * RelativePath, and GetAll passes null. GetMemberOf builds a path from the object and returns the
 * results typed as Url.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Ellavan.Common.AzureApi.GraphApi.Models;
using Ellavan.Common.AzureApi.Common;
using System;

namespace Ellavan.Common.AzureApi.GraphApi.Helpers
{
    [Obsolete]
    public partial class GraphObjectsHelper
    {
        public static T Create<T>(IGraphApiConnection conn, T obj)
            where T : IGraphObject
        {
            return Create<T>(conn, obj, obj.RelativePath);
        }

        public static IEnumerable<T> GetAll<T>(IGraphApiConnection conn)
            where T : IGraphObject
        {
            return GetAll<T>(conn, null);
        }

        public static IEnumerable<Url> GetMemberOf<T>(IGraphApiConnection conn, T svc)
            where T : IGraphObject
        {
            // The path is RelativePath/ObjectId/memberOf. For example, "servicePrincipals" and
            // "123" give servicePrincipals/123/memberOf.
            var filterExpression = svc.RelativePath + "/" + svc.ObjectId;
            filterExpression += "/memberOf";
            return GetAll<Url>(conn, filterExpression);
        }

        private static IGraphObjectsApi<T> GetGraphObjectsApi<T>(IGraphApiConnection conn)
            where T : IGraphObject
        {
            // A new GraphObjectsApi is created on every call, using the API version from the
            // connection.
            return new GraphObjectsApi<T>(conn.GraphApiVersion);
        }
    }
}
