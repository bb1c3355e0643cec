using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    /// <summary>
    /// References SecurityValue record in ConfigurationRepository database.
    /// </summary>
    public class ConfRepSecurityValue2 : IConfRepSecurityValue2
    {
        #region Constructors
        /// <summary>
        /// Instantiates a new instance of ConfRepSecurityValue2 class.
        /// </summary>
        /// <param name="aclType">ACL type of the Security Value record in ConfigurationRepository database.</param>
        /// <param name="inherited">Is the Security Value record inherited from parent object?</param>
        /// <param name="acList">Intendified ACE entries related to this Security Value record.</param>
        public ConfRepSecurityValue2( int aclType, Boolean inherited, ICollection<IConfRepSecurityEntry> acList )
        {
            // Values are fixed at construction; all properties are get-only.
            this.AclType = aclType;
            this.Inherited = inherited;
            // The list is copied, so later changes to the caller's collection do not show here; a
            // null acList throws ArgumentNullException.
            this.SecurityEntries = new List<IConfRepSecurityEntry>( acList );
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets ACL type of the Security Value record in ConfigurationRepository database.
        /// </summary>
        public int AclType
        {
            get;
        }

        /// <summary>
        /// Gets a boolean value, which indicates whether the Security Value record is inherited from parent object.
        /// </summary>
        public Boolean Inherited
        {
            get;
        }

        /// <summary>
        /// Gets resolved ACE entries.
        /// </summary>
        public ICollection<IConfRepSecurityEntry> SecurityEntries
        {
            get;
        }

        /// <summary>
        /// Gets database size in bytes occupied by this security values.
        /// </summary>
        public int Size
        {
            // Always reports zero regardless of how many entries are held.
            get { return 0; }
        }
        #endregion
    }
}
