// Written from its callers in 125 (Ellavan.O365.Spa.Sit.GroupMembership) and 126: reads Microsoft
// Graph objects, and all the OData pages of a collection (ObjectCollection, following nextLink), through
// an IGraphApiConnection, deserialized by their DataContract.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization.Json;
using Common.Logging;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.O365.Spa.AzureApi.MsGraphApi.Models;

namespace Ellavan.O365.Spa.AzureApi.GraphApi.Helpers
{
    public class GraphObjectsHelper
    {
        private readonly ILog trace;

        public GraphObjectsHelper(ILog trace)
        {
            this.trace = trace;
        }

        /// <summary>The object's address: the RelativePath its type declares, then the id.</summary>
        private static string ObjectPath<T>(string objectId)
        {
            object sample = Activator.CreateInstance(typeof(T), true);
            return (string)typeof(T).GetProperty("RelativePath").GetValue(sample, null) + "/" + objectId;
        }

        private static T Read<T>(WebResponse response)
        {
            using (response)
            using (var stream = response.GetResponseStream())
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }

        public T GetByObjectId<T>(IGraphApiConnection conn, string objectId, string select, CancellationToken ct)
        {
            return Read<T>(conn.Get(ObjectPath<T>(objectId), select, null, ct));
        }

        public static IAsyncResult BeginGetByObjectId<T>(IGraphApiConnection conn, string objectId, string select, AsyncCallback cb, object state)
        {
            return conn.BeginGet(ObjectPath<T>(objectId), select, null, cb, state);
        }

        public T EndGetByObjectId<T>(IGraphApiConnection conn, string objectId, IAsyncResult iar)
        {
            return Read<T>(conn.EndGet(iar));
        }

        public static IAsyncResult BeginGet(IGraphApiConnection conn, string path, AsyncCallback cb, object state)
        {
            return conn.BeginGet(path, cb, state);
        }

        public T EndGet<T>(IGraphApiConnection conn, string path, IAsyncResult iar)
        {
            return Read<T>(conn.EndGet(iar));
        }

        public IEnumerable<T> GetAllPages<T>(IGraphApiConnection conn, string path, CancellationToken ct)
        {
            var all = new List<T>();
            var page = Read<ObjectCollection<T>>(conn.Get(path, ct));
            while (true)
            {
                if (page.objects != null)
                    all.AddRange(page.objects);
                if (string.IsNullOrEmpty(page.nextLink))
                    return all;
                trace?.Debug("Next page: " + page.nextLink);
                page = Read<ObjectCollection<T>>(conn.GetByUri(page.nextLink, ct));
            }
        }

        public IAsyncResult BeginGetAllPages<T>(IGraphApiConnection conn, string path, AsyncCallback cb, object state)
        {
            return new AllPagesAsyncResult<T>(conn, path, trace, cb, state);
        }

        public static ICollection<T> EndGetAllPages<T>(IGraphApiConnection conn, IAsyncResult iar)
        {
            return AsyncResultBase<ICollection<T>>.End<AllPagesAsyncResult<T>>(iar);
        }

        public static void AbortGetAllPages<T>(IAsyncResult iar)
        {
            AsyncResultBase.Abort<AllPagesAsyncResult<T>>(iar);
        }

        /// <summary>Aborts a paged read of this helper, or a single request of the connection.</summary>
        public static void Abort(IGraphApiConnection conn, IAsyncResult iar)
        {
            var own = iar as AsyncResultBase;
            if (own != null)
                own.Abort();
            else
                conn.Abort(iar);
        }

        private sealed class AllPagesAsyncResult<T> : AsyncYieldResult<ICollection<T>>
        {
            private readonly IGraphApiConnection conn;
            private readonly string path;
            private readonly ILog trace;

            public AllPagesAsyncResult(IGraphApiConnection conn, string path, ILog trace, AsyncCallback cb, object state)
                : base(cb, state)
            {
                this.conn = conn;
                this.path = path;
                this.trace = trace;
                Init();
            }

            protected override IEnumerable<object> CreateEnum()
            {
                var all = new List<T>();
                IAsyncResult iar = conn.BeginGet(path, OnAsyncEnd, null);
                if (WaitRequired(conn.Abort, iar))
                    yield return null;
                var page = Read<ObjectCollection<T>>(conn.EndGet(iar));
                while (true)
                {
                    if (page.objects != null)
                        all.AddRange(page.objects);
                    if (string.IsNullOrEmpty(page.nextLink))
                        break;
                    trace?.Debug("Next page: " + page.nextLink);
                    iar = conn.BeginGetByUri(page.nextLink, OnAsyncEnd, null);
                    if (WaitRequired(conn.Abort, iar))
                        yield return null;
                    page = Read<ObjectCollection<T>>(conn.EndGetByUri(iar));
                }
                Result = all;
                OnComplete();
                yield return null;
            }
        }
    }
}
