/*
 * Decides whether a property is to be left out. It is left out if "objectType propName" is in the
 * omit container fetched once from the loader, or if the bare name is in a fixed set excluded for
 * every object type.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class PropertyValidator
    {
        /// <summary>
        /// Matched ignoring case, so objectsid is excluded as well.
        /// </summary>
        private static readonly HashSet<string> forbiddenAttributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "msExchMailboxGuid",
            "objectCategory",
            "msExchRecipientTypeDetails", 
            "msExchRemoteRecipientType",
            "objectSid",
            "msExchIMAP4MessageSizeLimit",
        };

        private IOmitContainer omitList;

        public PropertyValidator(ListContainersLoader loader)
        {
            SetOmitList(loader);
        }

        private void SetOmitList(ListContainersLoader loader)
        {
            omitList = loader.OmitSitPermissionsPropertyContainer();
        }

        public bool IsOmitListContainProperty(string objectType, string propName)
        {
            // Both checks always run. Example: type user with property objectSid gives the key
            // "user objectSid", and the result is true even without that key because objectSid is
            // forbidden.
            var isInOmitList = IsPropertyInOmitList(getAttribName(objectType, propName));
            var isForbidden = IsAttributeShouldExcluded(propName);
            return isInOmitList || isForbidden;
        }
        
        public bool IsAttributeShouldExcluded(string propName)
        {
            return forbiddenAttributes.Contains(propName);
        }

        public bool IsPropertyInOmitList(string propName)
        {
            return omitList.Contains(propName);
        }

        private string getAttribName(string objectType, string attrib)
        {
            return objectType + " " + attrib;
        }
    }
}
