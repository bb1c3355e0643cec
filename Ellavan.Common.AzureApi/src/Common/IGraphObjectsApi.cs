using System.Collections.Generic;

namespace Ellavan.Common.AzureApi.Common
{
    /// <summary>
    /// Provides methods for performing CRUD operations for the corresponding Graph API objects.
    /// </summary>
    /// <typeparam name="T">Type of Azure AD object</typeparam>
    public interface IGraphObjectsApi<T> where T: IGraphObject
    {
        /// <summary>
        /// Creates the specified AzureAD object.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="obj">An object to hosted in Azure AD</param>
        /// <returns>The created object</returns>
        T Create(IGraphApiConnection conn, T obj);

        /// <summary>
        /// Creates the specified AzureAD object.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="obj">An object to hosted in Azure AD</param>
        /// <param name="relativePath">The relative Uri that overrides the object's path.</param>
        /// <returns>The created object</returns>
        T Create(IGraphApiConnection conn, T obj, string relativePath);

        /// <summary>
        /// Updates the specified object in Azure AD.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="obj">An object whose properties will the be used to update the one in Azure AD</param>
        void Update(IGraphApiConnection conn, T obj);

        /// <summary>
        /// Updates partial properites of the specified object in Azure AD.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="obj">An object whose properties will the be used to update the one in Azure AD</param>
        /// <param name="path">An path of the target object for update (may include filters and query params)</param>
        void Update(IGraphApiConnection conn, T obj, string path);

        /// <summary>
        /// Deletes the specified object from Azure AD.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="obj">An object whose Id will be used to delete the corresponding object from Azure AD</param>
        void Delete(IGraphApiConnection conn, T obj);

        /// <summary>
        /// Gets all objects of type T from Azure AD.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="relativePath">The relative Uri that overrides the default object's path.</param>
        /// <returns>A collection of objects.</returns>
        IEnumerable<T> GetAll(IGraphApiConnection conn, string relativePath = null);

        /// <summary>
        /// Gets all objects of type T from Azure AD.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="queryParams">Additional filtering string (optional)</param>
        /// <param name="fullParams">True to overwrite the default parameters with custom one.</param>
        /// <param name="relativePath">The relative Uri that overrides the default object's path.</param>
        /// <returns>A collection of objects.</returns>
        IEnumerable<T> GetAll(IGraphApiConnection conn, string queryParams, bool fullParams, string relativePath = null);

        /// <summary>
        /// Gets a collection of objects from Azure AD.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="relativePath">The relative Uri that overrides the default object's path.</param>
        /// <param name="nextPage">A link to the next objects collection page from a service.</param>
        /// <param name="queryParams">Additional filtering string (optional)</param>
        /// <returns></returns>
        IEnumerable<T> GetAll(IGraphApiConnection conn, string relativePath, out string nextPage, string queryParams = null);

        /// <summary>
        /// Gets an object from Azure AD using the case-sensitive object Id.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="objectId">Azure AD object Id</param>
        /// <returns>Metching object if found; otherwise null.</returns>
        T GetByObjectId(IGraphApiConnection conn, string objectId);

        /// <summary>
        /// Gets an object from Azure AD by specifing a custom Uri.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="uri">Relative path of the object to be retrieved. </param>
        /// <returns>Metching object if found; otherwise null.</returns>
        T GetByUri(IGraphApiConnection conn, string uri);

        /// <summary>
        /// Gets an object based on value of property that equal the property's value.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="propName">Property name to perform the lookup.</param>
        /// <param name="propVal">Property value to perform the lookup.</param>
        /// <returns>Metching object if found; otherwise null.</returns>
        T GetByEqualFilter(IGraphApiConnection conn, string propName, string propVal);

        /// <summary>
        /// Gets an object based on value of any property that equals to the property's value.
        /// </summary>
        /// <param name="conn">A connection to AzureAD host.</param>
        /// <param name="propName">Property name to perform the lookup.</param>
        /// <param name="propVal">Property value to perform the lookup.</param>
        /// <returns>Metching object if found; otherwise null.</returns>
        T GetByAnyFilter(IGraphApiConnection conn, string propName, string propVal);
    }
}
