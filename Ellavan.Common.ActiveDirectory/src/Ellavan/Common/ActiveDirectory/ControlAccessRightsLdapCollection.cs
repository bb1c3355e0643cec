using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace Ellavan.Common.ActiveDirectory
{
    /// <summary>
    /// Represents <see cref="ControlAccessRight"/> instances in the directory configuration.
    /// </summary>
    public class ControlAccessRightsLdapCollection : IEnumerable<ControlAccessRight>
    {
        /// <summary>Identifies the 'Self-Membership' permission GUID.</summary>
        public static readonly Guid SelfMembershipGuid = new Guid("bf9679c0-0de6-11d0-a285-00aa003049e2");
        /// <summary>Identifies the 'Validated-DNS-Host-Name' permission GUID.</summary>
        public static readonly Guid ValidatedDnsHostNameGuid = new Guid("72e39547-7b18-11d1-adef-00c04fd8d5cd");
        /// <summary>Identifies the 'Validated-MS-DS-Additional-DNS-Host-Name' permission GUID.</summary>
        public static readonly Guid ValidatedMsDsAdditionalDnsHostNameGuid = new Guid("80863791-dbe9-4eb8-837e-7f0ab55d9ac7");
        /// <summary>Identifies the 'Validated-MS-DS-Behavior-Version ' permission GUID.</summary>
        public static readonly Guid ValidatedMsDsBehaviorVersionGuid = new Guid("d31a8757-2447-4545-8081-3bb610cacbf2");
        /// <summary>Identifies the 'Validated-SPN' permission GUID.</summary>
        public static readonly Guid ValidatedSpnGuid = new Guid("f3a64788-5306-11d1-a9c5-0000f80367c1");

        /// <summary>
        /// Null until the first enumeration, then filled once and reused. Later enumerations never
        /// query the directory again.
        /// </summary>
        private List<ControlAccessRight> _controlAccessRights;
        private readonly LdapConnection _connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlAccessRightsLdapCollection" /> class
        /// using the specified connection to query Active Directory.
        /// </summary>
        /// <param name="connection">The connection to use to query Active Directory.</param>
        public ControlAccessRightsLdapCollection(LdapConnection connection)
        {
            _connection = connection;
        }

        private IList<ControlAccessRight> GetAll()
        {
            // The check and fill take no lock, so two threads enumerating at once can both search.
            if (_controlAccessRights == null)
            {
                var rights = new List<ControlAccessRight>();
                // Matches every extended right in the container. The list is assigned only after it
                // is filled, so an exception during the search leaves nothing cached and a later
                // call searches again.
                rights.AddRange(Find("(objectClass=controlAccessRight)"));
                _controlAccessRights = rights;
            }

            return _controlAccessRights;
        }

		#region Private Methods

        private IEnumerable<ControlAccessRight> Find(string filter)
		{
			// Reads the configuration naming context from RootDSE on the same connection each time
			// Find runs.
			var rootDse = new RootDse(_connection);
			var configNamingContext = rootDse.ConfigurationNamingContext;

            // We need to search in Extended-Rights container.
            // So we should append this part of DN to configNamingContext
	        var exRightsContainer = "CN=Extended-Rights";
			// Combine puts the Extended-Rights RDN in front of the naming context, giving the DN
			// of the container that holds the rights.
			configNamingContext = DistinguishedName.Combine(configNamingContext, exRightsContainer);

            // OneLevel scope returns only direct children of the container. Parsing runs lazily
            // through Select until AddRange consumes it.
            return new LdapDirectorySearcher(_connection)
                {
                    SearchRoot = configNamingContext,
                    SearchScope = System.DirectoryServices.Protocols.SearchScope.OneLevel,
                    Filter = filter,
                    TombstoneSearch = false,
                    Attributes = new[] { "cn", "name", "validAccesses", "rightsGuid", "displayName", "appliesTo" }
                }
                .SearchDirectory()
                .Entries
                .Select(ControlAccessRightParser.ParseControlAccessRight);
		}

		#endregion		

        #region IEnumerable<ControlAccessRight> Members

        /// <summary>
        /// The first enumeration runs the LDAP search and can throw directory errors from here.
        /// </summary>
        public IEnumerator<ControlAccessRight> GetEnumerator()
        {
            return GetAll().GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
