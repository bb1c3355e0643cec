namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Reader
{
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common;
    using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
    using Ellavan.Spa.Common.Sit.Snapshot.Reader;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Common reader.
    /// </summary>
    internal class CommonReaderArchive : ICommonReader
    {
        private readonly CommonPath commonPath;
        private readonly IContextCreationPolicy<StreamReader, string> contextCreationPolicy;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonReaderArchive" /> class.
        /// </summary>
        /// <param name="commonPath">Common path.</param>
        /// <param name="contextCreationPolicy">Context creation policy.</param>
        public CommonReaderArchive(CommonPath commonPath, IContextCreationPolicy<StreamReader, string> contextCreationPolicy)
        {
            // Null arguments are rejected at construction so that every getter can use the path
            // and policy without checking.
            this.commonPath = Throw.IfNullElseReturn(commonPath, nameof(commonPath));
            this.contextCreationPolicy = Throw.IfNullElseReturn(contextCreationPolicy, nameof(contextCreationPolicy));
        }

        /// <summary>
        /// Gets the tenant.
        /// </summary>
        /// <returns>
        /// Tenant.
        /// </returns>
        public Tenant GetTenant()
        {
            // Only the first row is used; any further rows in the tenant entry are ignored, and an
            // empty entry yields null.
            var entities = Helper.GetZipArchiveEnumerable(this.commonPath.Tenant, this.contextCreationPolicy, Tenant.ConvertFromCsv);
            var entity = entities.FirstOrDefault();

            return entity;
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns>
        /// Version.
        /// </returns>
        public System.Version GetVersion()
        {
            // As with the tenant, only the first parsed row counts; null comes back when the entry
            // has no rows.
            var entities = Helper.GetZipArchiveEnumerable(this.commonPath.Version, this.contextCreationPolicy, CsvConverter.ToVersion);
            var entity = entities.FirstOrDefault();

            return entity;
        }

        /// <summary>
        /// Gets the levels.
        /// </summary>
        /// <returns>
        /// Levels.
        /// </returns>
        public IEnumerable<Level> GetLevels()
        {
            // Returns the sequence without materializing it, so the archive entry is read only
            // when the caller enumerates, and again on each enumeration.
            return Helper.GetZipArchiveEnumerable(this.commonPath.Level, this.contextCreationPolicy, Level.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the principal memberships.
        /// </summary>
        /// <returns>
        /// Principal memberships.
        /// </returns>
        public IEnumerable<PrincipalMembership> GetPrincipalMemberships()
        {
            return Helper.GetZipArchiveEnumerable(this.commonPath.PrincipalMembership, this.contextCreationPolicy, PrincipalMembership.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the principals.
        /// </summary>
        /// <returns>
        /// Principals.
        /// </returns>
        public IEnumerable<Principal> GetPrincipals()
        {
            return Helper.GetZipArchiveEnumerable(this.commonPath.Principal, this.contextCreationPolicy, Principal.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the principals can share users.
        /// </summary>
        /// <returns>
        /// Principals.
        /// </returns>
        public IEnumerable<int> GetPrincipalsCanShareUsers()
        {
            // Each row holds a single principal id parsed with int.Parse; a non-numeric row throws
            // during enumeration, not here.
            return Helper.GetZipArchiveEnumerable(this.commonPath.PrincipalCanShareUsers, this.contextCreationPolicy, int.Parse);
        }

        /// <summary>
        /// Same shape as GetPrincipalsCanShareUsers, but reads the list of principals that may also
        /// share with anonymous users.
        /// </summary>
        public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous()
        {
            return Helper.GetZipArchiveEnumerable(
                this.commonPath.PrincipalCanShareUsersAndAnonymous,
                this.contextCreationPolicy,
                int.Parse
            );
        }

        /// <summary>
        /// Gets the site collections.
        /// </summary>
        /// <returns>
        /// Site collections.
        /// </returns>
        public IEnumerable<SiteCollection> GetSiteCollections()
        {
            return Helper.GetZipArchiveEnumerable(this.commonPath.SiteCollection, this.contextCreationPolicy, SiteCollection.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the principal to source relations.
        /// </summary>
        /// <returns>
        /// Principal to source relations.
        /// </returns>
        public IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations()
        {
            return Helper.GetZipArchiveEnumerable(this.commonPath.PrincipalToSourceRelations, this.contextCreationPolicy, PrincipalToSourceRelation.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the windows active directory principal sources.
        /// </summary>
        /// <returns>
        /// Windows active directory principal sources.
        /// </returns>
        public IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources()
        {
            return Helper.GetZipArchiveEnumerable(this.commonPath.WindowsActiveDirectoryPrincipalSources, this.contextCreationPolicy, WindowsActiveDirectoryPrincipalSource.ConvertFromCsv);
        }
    }
}
