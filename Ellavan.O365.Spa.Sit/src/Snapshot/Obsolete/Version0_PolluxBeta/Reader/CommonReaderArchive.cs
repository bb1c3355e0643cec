/*
 * Implements ICommonReader by reading tenant-wide snapshot data, each kind from its own location.
 * Every getter takes that location from the CommonPath and hands it, with the shared reader policy
 * and a row converter, to Helper.GetZipArchiveEnumerable, which yields converted rows. The class
 * holds no state besides these two dependencies, so the getters can be called in any order and
 * more than once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Reader
{
    internal class CommonReaderArchive : ICommonReader
    {
        private readonly CommonPath commonPath;
        private readonly IContextCreationPolicy<StreamReader, string> readerPolicy;

        public CommonReaderArchive(CommonPath commonPath, IContextCreationPolicy<StreamReader, string> readerPolicy)
        {
            // Both dependencies pass through Throw.IfNullElseReturn before being stored, since
            // every getter uses them.
            this.commonPath = Throw.IfNullElseReturn(commonPath, nameof(commonPath));
            this.readerPolicy = Throw.IfNullElseReturn(readerPolicy, nameof(readerPolicy));
        }

        public Tenant GetTenant()
        {
            string content = this.commonPath.Tenant;
            // FirstOrDefault keeps only the first row and returns the type's default when there
            // are no rows, so callers must handle a missing tenant.
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, Tenant.ConvertFromCsv).FirstOrDefault();
        }

        public Version GetVersion()
        {
            string content = this.commonPath.Version;
            // The version row is converted by CsvConverter.ToVersion rather than by a method on an
            // entity, and it follows the same first-row rule as GetTenant.
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, CsvConverter.ToVersion).FirstOrDefault();
        }

        public IEnumerable<Level> GetLevels()
        {
            string content = this.commonPath.Level;
            // The result of Helper.GetZipArchiveEnumerable is returned without being copied into a
            // list here.
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, Level.ConvertFromCsv);
        }

        public IEnumerable<PrincipalMembership> GetPrincipalMemberships()
        {
            string content = this.commonPath.PrincipalMembership;
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, PrincipalMembership.ConvertFromCsv);
        }

        public IEnumerable<Principal> GetPrincipals()
        {
            string content = this.commonPath.Principal;
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, Principal.ConvertFromCsv);
        }

        public IEnumerable<int> GetPrincipalsCanShareUsers()
        {
            string content = this.commonPath.PrincipalCanShareUsers;
            // int.Parse is the row converter, so each row must be a single integer and a malformed
            // row throws.
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, int.Parse);
        }

        public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous()
        {
            string content = this.commonPath.PrincipalCanShareUsersAndAnonymous;
            // Uses the same one-integer-per-row format as GetPrincipalsCanShareUsers, read from
            // its own path.
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, int.Parse);
        }

        public IEnumerable<SiteCollection> GetSiteCollections()
        {
            string content = this.commonPath.SiteCollection;
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, SiteCollection.ConvertFromCsv);
        }

        public IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations()
        {
            string content = this.commonPath.PrincipalToSourceRelations;
            return Helper.GetZipArchiveEnumerable(content, this.readerPolicy, PrincipalToSourceRelation.ConvertFromCsv);
        }

        public IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources()
        {
            string content = this.commonPath.WindowsActiveDirectoryPrincipalSources;
            return Helper.GetZipArchiveEnumerable(
                content, this.readerPolicy, WindowsActiveDirectoryPrincipalSource.ConvertFromCsv);
        }
    }
}
