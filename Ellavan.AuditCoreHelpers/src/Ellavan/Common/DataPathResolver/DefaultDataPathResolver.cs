using System;
using System.IO;

namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Implementation of <see cref="IDataPathResolver" /> based on hardcoded base data path
    /// </summary>
    public class DefaultDataPathResolver : IDataPathResolver
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private DefaultDataPathResolver()
        {
            // The variables are expanded once, when the singleton is built, so later changes to
            // the environment are not picked up.
            defaultBaseDataPath = Environment.ExpandEnvironmentVariables(defaultBaseDataPathVariable);
        }

        /// <summary>
        /// Base data path
        /// </summary>
        private readonly string defaultBaseDataPath;

        /// <summary>
        /// Default data base path template
        /// </summary>
        private const string defaultBaseDataPathVariable = @"%allusersprofile%\Application Data\Ellavan\Auditor\LogonActivity";

        #region Singletone support

        /// <summary>
        /// Single object of <see cref="DefaultDataPathResolver"/> type
        /// </summary>
        private static readonly DefaultDataPathResolver instance = new DefaultDataPathResolver();

        /// <summary>
        /// Access to instance of <see cref="DefaultDataPathResolver"/>
        /// </summary>
        public static DefaultDataPathResolver Instance
        {
            get { return instance; }
        }

        #endregion

        #region IDataPathResolver Members

        /// <summary>
        /// Returns the hardcoded base data path
        /// </summary>
        public string GetBaseDataPath()
        {
            return defaultBaseDataPath;
        }

        /// <summary>
        /// Resolve data path by adding part of the relative based data path
        /// </summary>
        /// <param name="pathToResolve">Path which should be resolved</param>
        /// <returns>Resolved path</returns>
        public string ResolveDataPath(string pathToResolve)
        {
            // Slashes are cleaned first, so that a rooted pathToResolve is less likely to make
            // Path.Combine discard the base path. Path.Combine returns only its second argument
            // when that argument is rooted.
            return Path.Combine(defaultBaseDataPath, PathHelpers.CleanSlashes(pathToResolve));
        }

        #endregion
    }
}
