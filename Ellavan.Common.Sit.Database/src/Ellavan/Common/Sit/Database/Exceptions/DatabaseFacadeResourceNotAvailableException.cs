/*
 * Exception carrying the name of an unavailable facade resource, with a message built by
 * formatting that name into a localized template.
 */
using System;

namespace Ellavan.Common.Sit.Database.Exceptions
{
    public class DatabaseFacadeResourceNotAvailableException : Exception
    {
        private readonly string resourceName;

        // Lost from the decompiled tree; its callers (ContainerDatabaseFacadeBase) name only the resource.
        public DatabaseFacadeResourceNotAvailableException(string resourceName) : this(resourceName, null)
        {
        }

        /// <summary>
        /// The message comes from the static FormatMessage because base constructor arguments can't
        /// use instance state.
        /// </summary>
        public DatabaseFacadeResourceNotAvailableException(string resourceName, Exception innerException) : base(FormatMessage(resourceName), innerException)
        {
            this.resourceName = resourceName;
        }

        public string ResourceName
        { 
            get
            {
                return this.resourceName;
            }
        }

        private static string FormatMessage(string resourceName)
        {
            // resourceName is passed as the first format argument.
            return string.Format(LocalizedMessages.GetMessageSecond(), resourceName);
        }
    }
}
