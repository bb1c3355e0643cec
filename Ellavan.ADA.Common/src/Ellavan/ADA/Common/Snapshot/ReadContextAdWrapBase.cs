/*
 * Answers property lookups for one object on top of subclass-supplied raw access. The object-type
 * name is always answered through TryGetTypeInternal. The SID name is answered by parsing the
 * stored objectSid value into a SecurityIdentifier and returning its string form. Every other name
 * goes straight to TryGetPropertyValueInternal. The parsed SID is cached after the first attempt.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    using System;
    using System.Security.Principal;

    public abstract class ReadContextAdWrapBase : IObjectPropertiesReadContext
    {
        #region Fields

        /// <summary>
        /// Set once parsing has been tried, so a missing SID is also remembered and is not looked
        /// up again.
        /// </summary>
        private bool hasSid;

        private SecurityIdentifier sid;

        #endregion

        #region Public Methods and Operators

        public abstract Guid ObjectId { get; }

        public string GetPropertyValue(string propertyName)
        {
            // A missing property comes back as an empty string.
            return this.TryGetPropertyValue(propertyName, out string value) ? value : string.Empty;
        }

        public bool TryGetPropertyValue(string propertyName, out string propertyValue)
        {
            // Property names are compared case-insensitively.
            if (string.Equals(propertyName, PredefinedSnapshotPropertyNames.IDOBJECTTYPE, StringComparison.OrdinalIgnoreCase))
            {
                propertyValue = this.TryGetTypeInternal();
                return true;
            }

            if (string.Equals(propertyName, PredefinedSnapshotPropertyNames.SID, StringComparison.OrdinalIgnoreCase))
            {
                if (this.TryGetSid(out SecurityIdentifier securityIdentifier))
                {
                    // Value is the "S-1-..." string form of the SID.
                    propertyValue = securityIdentifier.Value;
                    return true;
                }

                propertyValue = string.Empty;
                return false;
            }

            return this.TryGetPropertyValueInternal(propertyName, out propertyValue);
        }

        #endregion

        #region Methods

        /// <summary>
        /// On the first call it reads objectSid and parses it. When the property is missing, sid
        /// stays null, so later calls fall through to the null check and return false.
        /// </summary>
        protected bool TryGetSid(out SecurityIdentifier si)
        {
            if (!this.hasSid)
            {
                this.hasSid = true;
                if (this.TryGetPropertyValueInternal(PredefinedSnapshotPropertyNames.OBJECTSID, out string propertyValue))
                {
                    var sidBytes = SidHelper.GetSnapshotSidBytes(propertyValue);
                    // hasSid is already true before this runs, so if the constructor throws on bad
                    // bytes, later calls return false instead of retrying.
                    this.sid = new SecurityIdentifier(sidBytes, 0);
                }
                else
                {
                    si = null;
                    return false;
                }
            }

            if (this.sid != null)
            {
                si = this.sid;
                return true;
            }

            si = null;
            return false;
        }

        /// <summary>
        /// Its result is returned as the type value, and the lookup counts as found.
        /// </summary>
        protected abstract string TryGetTypeInternal();

        #endregion

        protected abstract bool TryGetPropertyValueInternal(string propertyName, out string propertyValue);
    }
}
