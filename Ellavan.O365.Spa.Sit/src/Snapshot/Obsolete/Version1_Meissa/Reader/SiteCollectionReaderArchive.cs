namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Reader
{
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection;
    using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Sit.Snapshot.Reader;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// SiteCollection reader.
    /// </summary>
    internal class SiteCollectionReaderArchive : ISiteCollectionReader
    {
        private readonly SiteCollectionPath siteCollectionPath;
        private readonly IContextCreationPolicy<StreamReader, string> contextCreationPolicy;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteCollectionReaderArchive" /> class.
        /// </summary>
        /// <param name="siteCollectionPath">Site collection path.</param>
        /// <param name="contextCreationPolicy">Context creation policy.</param>
        public SiteCollectionReaderArchive(SiteCollectionPath siteCollectionPath, IContextCreationPolicy<StreamReader, string> contextCreationPolicy)
        {
            // Null arguments fail here instead of at the first read.
            this.siteCollectionPath = Throw.IfNullElseReturn(siteCollectionPath, nameof(siteCollectionPath));
            this.contextCreationPolicy = Throw.IfNullElseReturn(contextCreationPolicy, nameof(contextCreationPolicy));
        }

        /// <summary>
        /// Gets the administrators.
        /// </summary>
        /// <returns>
        /// Administrators.
        /// </returns>
        public IEnumerable<int> GetAdministrators()
        {
            // Each row is one administrator principal id; parsing is deferred until the caller
            // enumerates, so a bad row surfaces then.
            return Helper.GetZipArchiveEnumerable(this.siteCollectionPath.Administrators, this.contextCreationPolicy, int.Parse);
        }

        /// <summary>
        /// Gets the principal permissions.
        /// </summary>
        /// <returns>
        /// Principal permissions.
        /// </returns>
        public IEnumerable<PrincipalPermission> GetPrincipalPermissions()
        {
            // Like every getter in this reader, this returns a lazy sequence bound to this site
            // collection's path; nothing is opened until enumeration.
            return Helper.GetZipArchiveEnumerable(this.siteCollectionPath.PrincipalPermission, this.contextCreationPolicy, PrincipalPermission.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the SharePoint online group memberships.
        /// </summary>
        /// <returns>
        /// SharePoint online group memberships.
        /// </returns>
        public IEnumerable<SpoGroupMembership> GetSpoGroupMemberships()
        {
            return Helper.GetZipArchiveEnumerable(this.siteCollectionPath.SpoGroupMembership, this.contextCreationPolicy, SpoGroupMembership.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the SharePoint online group permissions.
        /// </summary>
        /// <returns>
        /// SharePoint online group permissions.
        /// </returns>
        public IEnumerable<SpoGroupPermission> GetSpoGroupPermissions()
        {
            return Helper.GetZipArchiveEnumerable(this.siteCollectionPath.SpoGroupPermission, this.contextCreationPolicy, SpoGroupPermission.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the SharePoint online groups.
        /// </summary>
        /// <returns>
        /// SharePoint online groups.
        /// </returns>
        public IEnumerable<SpoGroup> GetSpoGroups()
        {
            return Helper.GetZipArchiveEnumerable(this.siteCollectionPath.SpoGroup, this.contextCreationPolicy, SpoGroup.ConvertFromCsv);
        }

        /// <summary>
        /// Gets the SharePoint online objects.
        /// </summary>
        /// <returns>
        /// SharePoint online objects.
        /// </returns>
        public IEnumerable<SpoObject> GetSpoObjects()
        {
            // Rows are converted by SpoObject.ConvertFromCsv, so they must follow its seven-column
            // layout.
            return Helper.GetZipArchiveEnumerable(this.siteCollectionPath.SpoObject, this.contextCreationPolicy, SpoObject.ConvertFromCsv);
        }
    }
}
