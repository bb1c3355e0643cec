using System.IO;

namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Implementation of <see cref="IDataPathResolver" /> based on registry
    /// </summary>
    public class RegistryDataPathResolver : IDataPathResolver
    {
        /// <summary>
        /// Registry lookup that keeps the data path.
        /// </summary>
        readonly RegistryPathLookup regStorage;

        /// <summary>
        /// Constructor
        /// </summary>
        internal RegistryDataPathResolver() 
        {
            regStorage = new RegistryPathLookup(PathHelpers.GetVersionKey());
        }

        /// <summary>
        /// A new resolver is created on each call, unlike DefaultDataPathResolver, which is a
        /// singleton.
        /// </summary>
        public static RegistryDataPathResolver CreateInstance()
        {
            return new RegistryDataPathResolver();
        }

        #region IDataPathResolver Members

        /// <summary>
        /// Returns relative base data path taken from registry
        /// </summary>
        public string GetBaseDataPath()
        {
            return regStorage.GetBaseDataPath();
        }

        /// <summary>
        /// See <see cref="GetBaseDataPath()" /> and <see cref="Path.Combine" />
        /// </summary>
        /// <param name="pathToResolve">Path which should be resolved</param>
        /// <returns>Resolved path</returns>
        public string ResolveDataPath(string pathToResolve)
        {
            return regStorage.ResolveDataPath(pathToResolve);
        }

        #endregion
    }
}
