/*
 * Defines the exception raised when a named database facade resource cannot be used, keeping the
 * resource name and building its message from a resource format string. It also holds the string
 * constants that name the facade's resources.
 */
using System;
using Ellavan.Spa.Common.Sit.Properties;

namespace Ellavan.Spa.Common.Sit.Database
{
    public class DatabaseFacadeResourceNotAvailableException : Exception
    {
        #region "Fields"

        /// <summary>
        /// Kept separately from the message so that handlers can read the resource name through
        /// ResourceName without parsing text.
        /// </summary>
        private readonly string resourceName;

        #endregion

        public DatabaseFacadeResourceNotAvailableException(string resourceName, Exception innerException)
            : base(GetMessage(resourceName), innerException)
        {
            this.resourceName = resourceName;
        }

        // Lost constructor (DatabaseFacade throws with the resource name alone).
        public DatabaseFacadeResourceNotAvailableException(string resourceName)
            : this(resourceName, null)
        {
        }

        public string ResourceName
        {
            get { return resourceName; }
        }
        
        /// <summary>
        /// Static because it runs in the base-constructor call, before any instance field is set;
        /// resourceName is substituted into the format string.
        /// </summary>
        private static string GetMessage(string resourceName)
        {
            return string.Format(Resources.DatabaseFacadeResourceNotAvailableExceptionMessage, resourceName);
        }
    }
    
    /// <summary>
    /// Fixed names, each equal to its own field name, that can be passed as resourceName.
    /// </summary>
    class DatabaseFacadeResourcesNames
    {
        public static readonly string CommonConfiguration = "CommonConfiguration";
        public static readonly string ContainerConfiguration = "ContainerConfiguration";
        public static readonly string LocalSessions = "LocalSessions";
        public static readonly string RemoteSessions = "RemoteSessions";
    }
}
