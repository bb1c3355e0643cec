/*
 * Gives one object type T generic create, read, update and delete calls against a Graph-style REST
 * endpoint, and leaves the concrete serialization type, the collection type and the select list to
 * derived classes. Writes turn the object into JSON with DataContractJsonSerializer, using the
 * derived class's API-specific type, and send it through the connection's Post or Patch. Reads
 * call Get on a path and deserialize either a single object or a paged collection, whose next link
 * drives any further requests. The API type and the default resource path are worked out once and
 * cached in the two private fields. Failed web calls are traced with the operation and path, then
 * rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.Helpers;
using Ellavan.Common.AzureApi.GraphApi.Models;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.AzureApi.Resources;

namespace Ellavan.Common.AzureApi.Common
{
    // ReSharper disable once UnusedTypeParameter
    public abstract class GraphObjectsApiBase<T, TCollection> : IGraphObjectsApi<T> where T : IGraphObject where TCollection : IObjectCollection<T>
    {
        #region Private fields

        /// <summary>
        /// Filled on first use by ApiSpecificType; null means it has not been asked for yet.
        /// </summary>
        private Type _apiSpecificType;
        /// <summary>
        /// Filled on first use by ApiSpecificRelativePath from GetRelativePath(typeof(T)).
        /// </summary>
        private string _apiSpecificRelativePath;

        #endregion

        #region Protected properties

        // Added from its caller (049 MsGraphObjectsApi): the OData query option that lists the
        // fields to return.
        protected const string SelectParamNamePrefix = "$select=";

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        protected abstract GraphApiVersion GraphApiVersion { get; set; }

        #endregion

        #region Protected methods (must be implemented by derived classes)

        /// <summary>
        /// Returns the concrete contract type that the JSON serializer reads and writes; it must be
        /// castable to T, because every single-object read casts the result to T.
        /// </summary>
        protected abstract Type GetApiSpecificType();

        /// <summary>
        /// Query options appended to collection requests when the caller's own parameters are not
        /// marked as full.
        /// </summary>
        protected abstract string SelectAllFieldsParams { get; }

        /// <summary>
        /// Supplies the empty T-typed collection that DeserializeResponse fills with the metadata,
        /// the next link and the objects.
        /// </summary>
        protected abstract IObjectCollection<T> CreateGraphObjectCollection();

        /// <summary>
        /// Must return a generic type definition with one type parameter; it is closed over
        /// ApiSpecificType and deserialized as a non-generic IObjectCollection.
        /// </summary>
        protected abstract Type GetObjectCollectionType();

        #endregion
        
        #region Private accessories

        /// <summary>
        /// Calls the abstract GetApiSpecificType only once and reuses the result for each later
        /// serialization.
        /// </summary>
        private Type ApiSpecificType => _apiSpecificType ?? (_apiSpecificType = GetApiSpecificType());

        /// <summary>
        /// Resolves the path from T, not from ApiSpecificType, so a derived override of
        /// GetRelativePath decides the default collection path.
        /// </summary>
        private string ApiSpecificRelativePath => _apiSpecificRelativePath ?? (_apiSpecificRelativePath = GetRelativePath(typeof(T)));

        #endregion

        #region Protected methods

        /// <summary>
        /// Maps a model or interface type to its resource segment; an unmatched type yields an
        /// empty string, which makes the default-path GetAll read nothing.
        /// </summary>
        protected virtual string GetRelativePath(Type type)
        {
            if (type == typeof(GraphAPI.Models.Application))
                return "applications";

            if (type == typeof(ServicePrincipal))
                return "servicePrincipals";

            if (type == typeof(IGraphGroup))
                return "groups";

            if (type == typeof(IGraphUser) || type == typeof(User))
                return "users";

            // Group, the concrete class, reaches "groups" through this test.
            if (type == typeof(IGraphGroup) || type == typeof(Group))
                return "groups";

            if (type == typeof(IGraphContact) || type == typeof(Contact))
                return "contacts";

            if (type == typeof(DirectoryRole))
                return "directoryRoles";

            if (type == typeof(DirectoryRoleTemplate))
                return "directoryRoleTemplates";

            if (type == typeof(OAuth2PermissionGrant))
                return "oauth2PermissionGrants";

            if (type == typeof(AppRoleAssignment))
                return "appRoleAssignments";

            // Both the organization interface and TenantDetail map to the same "organization"
            // segment.
            if (type == typeof(IOrganization) || type == typeof(TenantDetail))
                return "organization";

            if (type == typeof(SubscribedSku))
                return "subscribedSkus";

            if (type == typeof(IGraphDevice))
                return "devices";

            return string.Empty;
        }

        #endregion

        #region CRUD operations

        public T Create(IGraphApiConnection conn, T obj)
        {
            // Posts to the object's own RelativePath, so the collection is chosen by the object
            // and not by T.
            return Create(conn, obj, obj.RelativePath);
        }

        public T Create(IGraphApiConnection conn, T obj, string relativePath)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    // Serialize the object to a memory stream
                    var ser = new DataContractJsonSerializer(ApiSpecificType);
                    // Serializes through ApiSpecificType, so only members of that contract type
                    // reach the JSON body.
                    ser.WriteObject(ms, obj);

                    // Rewinds the stream after writing so that the read below copies the body from
                    // its start.
                    ms.Position = 0;

                    // Get a byte array from the memory stream
                    var dataToPost = new byte[ms.Length];
                    ms.Read(dataToPost, 0, (int)ms.Length);

                    // This is needed because Azure Graph API supports only JSON parameters
                    using (var response = conn.Post(
                        relativePath,
                        dataToPost))
                    {
                        // The service's reply is read back as a fresh object of ApiSpecificType;
                        // the argument object is not updated.
                        return (T)DeserializeResponse(response, ApiSpecificType);
                    }
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException(string.Format("Create {0} failed. ", obj), ex);
                throw;
            }
        }

        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once MemberCanBePrivate.Global
        public void Update(IGraphApiConnection conn, T obj)
        {
            // Without an id the target URL would be just the collection path, so the call stops
            // here with a traced error and a generic exception.
            if (string.IsNullOrEmpty(obj.ObjectId))
            {
                Trace.TraceError("ObjectId is null");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
            
            // Builds "RelativePath/ObjectId", for example "users" and "abc" give "users/abc".
            Update(conn, obj, obj.RelativePath + @"/" + obj.ObjectId);
        }
        
        // ReSharper disable once MemberCanBePrivate.Global
        public void Update(IGraphApiConnection conn, T obj, string path)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    // Serialize the object to a memory stream
                    var ser = new DataContractJsonSerializer(ApiSpecificType);
                    ser.WriteObject(ms, obj);

                    ms.Position = 0;

                    // Get a byte array from the memory stream
                    var dataToPost = new byte[ms.Length];
                    ms.Read(dataToPost, 0, (int) ms.Length);

                    // This is needed because Azure Graph API supports only JSON parameters
                    using (conn.Patch(path, dataToPost))
                    {}
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException(string.Format("Update {0} failed. ", obj), ex);
                throw;
            }
        }
        
        public void Delete(IGraphApiConnection conn, T obj)
        {
            // Same guard as Update: an empty id would send DELETE to the whole collection path.
            if (string.IsNullOrEmpty(obj.ObjectId))
            {
                Trace.TraceError("ObjectId is null");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
            try
            {
                using (conn.Delete(obj.RelativePath + @"/" + obj.ObjectId))
                {}
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException(string.Format("Delete {0} failed. ", obj), ex);
                throw;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public void Delete(IGraphApiConnection conn, string path)
        {
            try
            {
                using (conn.Delete(path))
                {}
            }
            catch (WebException ex)
            {
                var error = string.Format("Delete object '{0}' failed. ", path);
                WebHelper.TraceWebException(error, ex);
                throw;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public IEnumerable<T> GetFirstPage(IGraphApiConnection conn, string relativePath)
        {
            // The false argument stops GetAll after the first response, so only one page is
            // returned.
            return GetAll(conn, relativePath, false);
        }

        /// <summary>
        /// Collects every page eagerly into a list; with allPages false the loop runs once, and an
        /// empty relativePath returns an empty list without any request.
        /// </summary>
        public IEnumerable<T> GetAll(IGraphApiConnection conn, string relativePath, bool allPages = true)
        {
            // Retrieves data from all pages
            try
            {
                var tmpPath = relativePath;
                var parsed = new List<T>();
                var hasNextPage = !string.IsNullOrEmpty(tmpPath);

                while (hasNextPage)
                {
                    // Passes tmpPath by value as the path and by ref as the slot for the next
                    // link, so each pass requests the page that the previous pass reported.
                    parsed.AddRange(GetAll(conn, tmpPath, ref tmpPath));

                    hasNextPage = allPages && !string.IsNullOrEmpty(tmpPath);
                }

                return parsed;
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetAll " + relativePath + " failed. ", ex);
                throw;
            }
        }

        /// <summary>
        /// Makes one request and overwrites nextPage with the response's next link, which is null
        /// or empty on the last page.
        /// </summary>
        public IEnumerable<T> GetAll(IGraphApiConnection conn, string relativePath, ref string nextPage)
        {
            try
            {
                using (var response = conn.Get(relativePath))
                {
                    return DeserializeResponse(response, out nextPage);
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetAll " + relativePath + " failed. ", ex);
                throw;
            }
        }

        public T GetByObjectRelativePath(IGraphApiConnection conn, string relativePath)
        {
            try
            {
                using (var response = conn.Get(relativePath))
                {
                    return (T) DeserializeResponse(response, ApiSpecificType);
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetByObjectRelativePath " + relativePath + " failed. ", ex);
                throw;
            }
        }
        /// <summary>
        /// Iterator that builds the query once and then follows next links; nothing is requested
        /// until the caller enumerates the result.
        /// </summary>
        IEnumerable<T> GetAll(
            IGraphApiConnection conn, 
            string relativePath,
            string queryParams,
            bool fullParams)
        {
            string tmpQueryParams;

            if (!string.IsNullOrEmpty(queryParams))
            {
                // With queryParams "$filter=x" and fullParams false the first request carries
                // "$filter=x&" followed by SelectAllFieldsParams; with fullParams true it carries
                // "$filter=x" only.
                tmpQueryParams = fullParams ? queryParams : queryParams + "&" + SelectAllFieldsParams;
            }
            else
            {
                tmpQueryParams = SelectAllFieldsParams;
            }

            // A null or empty relativePath falls back to the path cached for T.
            var tmpPath = string.IsNullOrEmpty(relativePath) ? ApiSpecificRelativePath : relativePath;

            while (!string.IsNullOrEmpty(tmpPath))
            {
                // The out argument replaces tmpPath with the page's next link, which ends the loop
                // when it is empty.
                foreach (var item in GetAll(conn, tmpPath, out tmpPath, tmpQueryParams))
                    yield return item;

                // Only the first request carries the query options; later pages are fetched by the
                // returned next link alone.
                tmpQueryParams = null;
            }
        }

        public IEnumerable<T> GetAll(IGraphApiConnection conn, string relativePath = null)
        {
            // Passes no query, so each request selects the fields given by SelectAllFieldsParams.
            return GetAll(conn, null, false, relativePath);
        }

        public IEnumerable<T> GetAll(
            IGraphApiConnection conn, 
            string queryParams, 
            bool fullParams,
            string relativePath = null
            )
        {
            try
            {
                // Select wraps the iterator without running it, so the pages are fetched later,
                // during enumeration.
                var result = GetAll(conn, relativePath, queryParams, fullParams).Select(e => e);

                return result;
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetAll " + relativePath + " failed. ", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Hands each page's objects to processor as soon as that page arrives, then clears the
        /// batch, so only one page is held in memory at a time.
        /// </summary>
        internal void GetAndProcess(IGraphApiConnection conn, string firstPage, Action<T> processor)
        {
            try
            {
                var nextPage = firstPage;
                var batch = new List<T>();

                while (!string.IsNullOrEmpty(nextPage))
                {
                    using (var response = conn.Get(nextPage))
                    {
                        // Reads the page and replaces nextPage with its next link in one step; an
                        // empty link ends the loop.
                        batch.AddRange(DeserializeResponse(response, out nextPage));
                    }

                    if (batch.Count > 0)
                    {
                        batch.ForEach(processor);
                        batch.Clear();
                    }
                }

                if (batch.Count > 0)
                {
                    batch.ForEach(processor);
                    batch.Clear();
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetAll " + firstPage + " failed. ", ex);
                throw;
            }
        }

        public IEnumerable<T> GetAll(
            IGraphApiConnection conn, 
            string relativePath,  
            out string nextPage,
            string queryParams = null
            )
        {
            try
            {
                using (var response = conn.Get(
                    relativePath,
                    queryParams))
                {
                    // The objects are copied into a list before the response is disposed, so the
                    // returned sequence does not depend on the open stream.
                    return DeserializeResponse(response, out nextPage);
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetAll " + relativePath + " failed. ", ex);
                throw;
            }
        }

        public T GetByObjectId(IGraphApiConnection conn, string objectId)
        {
            try
            {
                // With the cached path "users" and objectId "42" the request path is "users/42";
                // an empty cached path gives "/42".
                using (var response = conn.Get(ApiSpecificRelativePath + @"/" + objectId))
                {
                    return (T)DeserializeResponse(response, ApiSpecificType);
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetByObjectId " + ApiSpecificRelativePath + @"/" + objectId + "failed. ", ex);
                throw;
            }
        }


        public T GetByUri(
            IGraphApiConnection conn, 
            string uri
            )
        {
            try
            {
                // Goes through the connection's GetByUri rather than Get, so uri is passed as
                // given instead of as a path under the connection's base.
                using (var response = conn.GetByUri(uri))
                {
                    return (T)DeserializeResponse(response, ApiSpecificType);
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException("GetByUri " + uri + "failed. ", ex);
                throw;
            }
        }

        public IEnumerable<T> GetAllByEqualFilter(
            IGraphApiConnection conn, 
            string propName, 
            string propVal)
        {
            string queryParams = string.Empty;

            try
            {
                // Builds the filter into queryParams by reference; no select list is added here.
                FilterExpressionHelper.AddFilterEqualExpression(ref queryParams, propName, propVal);

                using (var response = conn.Get(ApiSpecificRelativePath, queryParams))
                {
                    var page = DeserializeResponse(response);

                    // Returns only the first page of matches; the next link in the response is not
                    // followed.
                    return page.Objects;
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException(
                    "GetEqualFilter " + "propName=" + propName + " propVal=" + propVal
                    + " relativePath=" + ApiSpecificRelativePath + "failed. ", ex);

                throw;
            }
        }

        public T GetByEqualFilter(
            IGraphApiConnection conn, 
            string propName, 
            string propVal)
        {
            string queryParams = string.Empty;

            try
            {
                FilterExpressionHelper.AddFilterEqualExpression(ref queryParams, propName, propVal);

                using (var response = conn.Get(ApiSpecificRelativePath, queryParams))
                {
                    var page = DeserializeResponse(response);

                    // SingleOrDefault gives the default of T when nothing matches and throws
                    // InvalidOperationException when the page holds more than one match.
                    return page.Objects.SingleOrDefault();
                }
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException(
                    "GetEqualFilter " + "propName=" + propName + " propVal=" + propVal
                    + " relativePath=" + ApiSpecificRelativePath + "failed. ", ex);
                throw;
            }
        }

        public T GetByAnyFilter(
            IGraphApiConnection conn, 
            string propName, 
            string propVal)
        {
            string queryParams = string.Empty;

            try
            {
                // Uses the any-style filter expression from the helper instead of plain equality;
                // the single-result rule below is the same as in GetByEqualFilter.
                FilterExpressionHelper.AddFilterAnyExpression(ref queryParams, propName, propVal);

                using (var response = conn.Get(ApiSpecificRelativePath, queryParams))
                {
                    var page = DeserializeResponse(response);

                    return page.Objects.SingleOrDefault();
                }
                
            }
            catch (WebException ex)
            {
                WebHelper.TraceWebException(
                    "GetEqualFilter " + "propName=" + propName + " propVal=" + propVal
                    + " relativePath=" + ApiSpecificRelativePath + "failed. ", ex);
                throw;
            }
        }
        #endregion

        #region Private methods

        private IObjectCollection<T> DeserializeResponse(WebResponse response)
        {
            // Closes the open collection type over the API type, for example a definition with one
            // parameter becomes its version for ApiSpecificType, so the JSON array binds to the
            // concrete contract.
            var typedCollectionType = GetObjectCollectionType().MakeGenericType(ApiSpecificType);
            var collection = (IObjectCollection)DeserializeResponse(response, typedCollectionType);

            // Copies the fields into the derived class's own collection, because the deserialized
            // one is typed to ApiSpecificType rather than to T.
            var resultCollection = CreateGraphObjectCollection();
            resultCollection.Metadata = collection.Metadata;
            resultCollection.NextLink = collection.NextLink;
            // Each element is cast to T; an element that is not a T throws InvalidCastException
            // here, and the ToList call runs every cast at once.
            resultCollection.Objects = collection.CastedObjects.Select(@in => (T) @in).ToList();

            return resultCollection;
        }

        private IEnumerable<T> DeserializeResponse(WebResponse response, out string nextPage)
        {
            var collection = DeserializeResponse(response);

            // Exposes the next link to callers that page by hand; null or empty means there are no
            // more pages.
            nextPage = collection.NextLink;

            return collection.Objects;
        }

        private static object DeserializeResponse(WebResponse response, Type apiSpecificType)
        {
            // Reads the whole body through the serializer before the stream is disposed, so
            // callers get a complete object and can dispose the response afterwards.
            using (var rs = response.GetResponseStream())
            {
                var ser = new DataContractJsonSerializer(apiSpecificType);
                return ser.ReadObject(rs);
            }
        }

        #endregion
        
    }
}
