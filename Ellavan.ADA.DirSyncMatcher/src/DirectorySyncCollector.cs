/*
 * Reads Active Directory changes through DirSync over a single LDAP connection and hands each
 * batch to a callback. CollectChanges takes a domain controller from the scope's DirSync DC list,
 * binds with Negotiate authentication and loads the schema using a per-scope cache path. It then
 * collects the domain partition, followed by the configuration and schema partitions when the
 * settings enable them. Each partition has its own cookie file in the repository's real-time
 * directory, so each one resumes from its own last saved batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using Ellavan.ADA.Common.DirectorySynchronization;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Common.Services.Threading;

internal sealed class DirectorySyncCollector
{
	internal DirectorySyncCollector(ActiveDirectoryCommonSettings commonSettings, AuditSystemDirSyncCollectSettings collectSettings, string searchParameter)
	{
		_commonSettings = commonSettings;
		_collectSettings = collectSettings;
		_searchParameter = searchParameter;
	}

	public void CollectChanges(Action<IEnumerable<ADChangeElem>> onChanges, TimeSpan timeout)
	{
		var repository = RepositoryFactory.CreateStaRepository(_commonSettings.CommonSettings.AuditArchive, _commonSettings.ScopeSettings);
		string dcName = DirSyncDcListManager.GetValidDcName(
			_commonSettings.ScopeSettings.Name,
			EllaVanListNames.ListName[UserListNames.DirSyncDcList],
			null,
			null);
		// If no usable DC is found, the run stops before any connection is opened.
		if (string.IsNullOrEmpty(dcName))
		{
			throw new Exception(StringResources.GetString(-1000462364));
		}

		using (LdapConnection connection = AdConnectionFactoryCreator.Instance.DirectoryServiceProtocolConnectionFactory.GetLdapConnection(
			new LdapDirectoryIdentifier(dcName + StringResources.GetString(-1000462415)),
			AuthType.Negotiate))
		{
			connection.Bind();
			Trace.TraceInformation(StringResources.GetString(-1000462450), dcName);

			ActiveDirectorySchema schema = DirectorySchema.GetSchema(connection, GetSchemaCachePath(_commonSettings.ScopeSettings.Name));

			CollectPartition(connection, schema, Path.Combine(repository.RealTimeDirectory, FileFunctions.DomainPartitionCookie), LdapSearchRoots.Domain, onChanges, timeout, _searchParameter);
			if (_collectSettings.CollectConfiguration)
			{
				CollectPartition(connection, schema, Path.Combine(repository.RealTimeDirectory, FileFunctions.ConfigurationPartitionCookie), LdapSearchRoots.Configuration, onChanges, timeout, _searchParameter);
			}
			if (_collectSettings.CollectSchema)
			{
				CollectPartition(connection, schema, Path.Combine(repository.RealTimeDirectory, FileFunctions.SchemaPartitionCookie), LdapSearchRoots.Schema, onChanges, timeout, _searchParameter);
			}
		}
	}

	private static void CollectPartition(
		LdapConnection connection,
		ActiveDirectorySchema schema,
		string cookiePath,
		LdapSearchRoots searchRoot,
		Action<IEnumerable<ADChangeElem>> onChanges,
		TimeSpan timeout,
		string searchParameter)
	{
		// The timeout is measured from here, so each partition gets its own full budget. With all
		// three partitions enabled, a run can take roughly three timeouts.
		var cancelSource = new CancellationTokenSource();
		DateTime startedUtc = DateTime.UtcNow;
		var cookies = new CookieContainer(cookiePath);

		var cookie = new Cookie(cookies.Load());
		var searcher = new DirectorySynchronizationSearcher(connection, schema, searchParameter);
		// A missing cookie means this is the first run for the partition. Only the searcher's
		// initial cookie is saved and no changes are reported; later runs resume from that cookie.
		if (cookie.Value == null)
		{
			Trace.TraceInformation(StringResources.GetString(-1000462723), searchRoot);
			cookies.Save(searcher.Initialize(searchRoot).Value);
			return;
		}

		Trace.TraceInformation(StringResources.GetString(-1000462760), searchRoot);
		try
		{
			searcher.SearchDirectory(cookie, searchRoot, result =>
			{
				try
				{
					onChanges((IEnumerable<ADChangeElem>)result.Entries);
					// The cookie is saved only after onChanges returns. If the callback throws,
					// the stored cookie still points before this batch.
					cookies.Save(result.Cookie.Value);
				}
				finally
				{
					// Cancellation is requested only here, after a batch has been handled. For
					// example, with a 60 s timeout, a batch ending 75 s after start triggers it.
					if (timeout != TimeSpanTimeout.InfiniteTimeSpan && startedUtc + timeout < DateTime.UtcNow)
					{
						cancelSource.Cancel();
					}
				}
			}, cancelSource.Token);
		}
		catch (OperationCanceledException)
		{
			// A timeout ends only this partition, with a warning, and the caller goes on to the
			// next partition.
			Trace.TraceWarning(StringResources.GetString(-1000462789), timeout.TotalSeconds);
		}
	}

	private static string GetSchemaCachePath(string domainName)
	{
		string dataFolder = FileFolderOperations.GetDefaultDataFolder(eSessionProvider.ActiveDirectory, StringResources.GetString(-1000462600));
		return Path.Combine(dataFolder, domainName);
	}

	private ActiveDirectoryCommonSettings _commonSettings;
	private AuditSystemDirSyncCollectSettings _collectSettings;
	private readonly string _searchParameter;
}
