/*
 * Builds collector session catalogs over a local folder or a remote folder, first checking that
 * the folder's attributes can be read. For a remote folder set up with a custom account, the
 * account is split into domain and name and turned into a creation policy that fetches tokens from
 * an ImpersonationCache. That policy runs the existence check under impersonation and is then
 * given to CollectorSessionsImpersonationDecorator, so later catalog calls impersonate too. Local
 * and remote catalogs get different lock policies, each one static instance shared by every
 * catalog of that kind.
 */
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Catalog.Decorator;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Utils;
using System;
using System.IO;

namespace Ellavan.Spa.Common.Sit.Catalog
{
	internal class Factory
	{
		public static ICollectorSessionsExtended GetLocalCollectorSessions( string folderPath ) {
			ThrowIfNotDirectoryExist( folderPath );
			return new CatalogCollectorSessionsExtended( folderPath, GetOwnerLockPolicy() );
		}

		public static ICollectorSessions GetRemoteCollectorSessions( IProductInfo productInfo, CommonConfiguration config, ImpersonationCache cache ) {
			var sessionRootPath = ProductConfigurationHelper.GetSitRemoteFolderPath( productInfo, config.RemoteStorageSettings.Path );
			ICollectorSessions sesssions = new CatalogCollectorSessions( sessionRootPath, GetCollectorLockPolicy() );
			var remotePathSettings = config.RemoteStorageSettings;
			// Without a custom account the catalog is returned undecorated, and the check runs
			// under the current identity.
			if(remotePathSettings.UseCustomAccount)
			{
				ImpersonateHelper.SplitDomain( remotePathSettings.Account.Name, out string domain, out string name );
				var password = remotePathSettings.Account.Password;

				var creationPolicy = Factory.GetImpersonationCachedCreationPolicy( name, domain, password, cache );
				ThrowIfNotDirectoryExist( sessionRootPath, creationPolicy );
				sesssions = new CollectorSessionsImpersonationDecorator( sesssions, creationPolicy );
			}
			else
			{
				ThrowIfNotDirectoryExist( sessionRootPath );
			}

			return sesssions;
		}


		private static ICreationPolicy< ImpersonationToken > GetImpersonationCachedCreationPolicy( string userName, string domain, string password, ImpersonationCache cache ) {
			// The lambda puts off the cache lookup until the policy's Create is called, so no
			// token is fetched here.
			return CreationPolicyFactory.Create( ()=> CreateImpersonationToken( userName, domain, password, cache ) );
		}

		private static ImpersonationToken CreateImpersonationToken( string userName, string domain, string password, ImpersonationCache cache ) {
			// The cache takes the account as one name and splits the domain off again itself.
			return cache.Get( new ImpersonationParameters( domain == null ? userName : domain + "\\" + userName, password ) );
		}

		/// <summary>
		/// Any failure, including failing to get the token, is rethrown as
		/// DirectoryNotFoundException with the original message appended.
		/// </summary>
		private static void ThrowIfNotDirectoryExist( string folderPath, ICreationPolicy<ImpersonationToken> creationPolicy ) {
			try
			{
				using (new ImpersonationTokenContext( creationPolicy.Create() ))
				{
					GetFileAttributes( folderPath );
				}
			}
			catch(Exception ex)
			{
				throw new DirectoryNotFoundException( $"The specified folder {folderPath} could not be found. Possibly trying to access the path using PathAccessAccount."
					+ Environment.NewLine + ex.Message );
			}
		}

		private static void ThrowIfNotDirectoryExist( string folderPath ) {
			try
			{
				GetFileAttributes( folderPath );
			}
			catch(Exception ex)
			{
				throw new DirectoryNotFoundException( $"The specified folder {folderPath} could not be found. Possibly trying to access the path using PathAccessAccount."
						+ Environment.NewLine + ex.Message );
			}
		}
		/// <summary>
		/// Reading Attributes throws when the path does not exist, and both existence checks depend
		/// on that.
		/// </summary>
		private static FileAttributes GetFileAttributes( string path ) {
			return new DirectoryInfo( path ).Attributes;
		}

		private static IContextLockPolicy< string > GetOwnerLockPolicy() {
			return _ownerLockPolicy;
		}

		private static IContextLockPolicy< string > GetCollectorLockPolicy() {
			return _collectorLockPolicy;
		}

		/// <summary>
		/// Static, so every catalog of the same kind built by this factory locks through the same
		/// object.
		/// </summary>
		private static readonly IContextLockPolicy< string > _ownerLockPolicy = new MonitorResourceContextLock< string >();
		private static readonly IContextLockPolicy< string > _collectorLockPolicy = new MonitorResourceContextLock< string >();
	}
}
