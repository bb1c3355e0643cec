/*
 * Runs Active Directory DirSync searches over one LDAP connection and turns each returned page
 * into an ActiveDirectorySearchResult for a caller's handler. Every search is built by
 * CreateSearcher, which resolves the chosen naming context from the RootDSE. Initialize runs a
 * first full pass to get a starting cookie. Later SearchDirectory calls pass a cookie back, so the
 * server returns only the changes made since that cookie was issued.
 */
using System;
using System.DirectoryServices.Protocols;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using Ellavan.ADA.Common.DirectorySynchronization;

namespace Ellavan.ADA.Common
{
	public class DirectorySynchronizationSearcher
	{
		private LdapConnection _ldapConnection;
		private ActiveDirectorySchema _schema;
		private readonly string _ldapFilter;
		public DirectorySynchronizationSearcher(LdapConnection connection, ActiveDirectorySchema schema, string ldapFilter)
		{
			_ldapConnection = connection;
			_schema = schema;
			_ldapFilter = ldapFilter;
		}

		/// <summary>
		/// Runs a full pass that requests only the group-membership sAMAccountName attribute and
		/// returns the cookie to keep for later incremental searches.
		/// </summary>
		public Cookie Initialize(LdapSearchRoots namingContext)
		{
			Cookie resultCookie = null;
			var searcher =
				CreateSearcher(
					namingContext,
					_ldapFilter,
					null);
			searcher.Attributes = new[] { LdapPropertyNames.GroupMembershipSAMAccountName };
			searcher.SearchRoot = GetSearchRootValue(namingContext, _ldapConnection);

			var search = new AsyncDirectorySearcher(searcher);
			// The callback clears the cookie while a page reports more data and stores it once a
			// page reports none, so the result is the final page's cookie; it stays null if no
			// callback ran before SearchDirectory returned.
			search.SearchDirectory(null, res => resultCookie = res.MoreData ? null : res.Cookie, null);
			return resultCookie;
		}

		internal void StartSearch(Cookie cookie, LdapSearchRoots namingContext, string filter, string[] attributes, Action<ActiveDirectorySearchResult> handler,
									ICancellationToken cancellationToken)
		{
			var search = new AsyncDirectorySearcher(CreateSearcher(namingContext, filter, attributes));
			// Each raw page is parsed and merged into change objects before the handler sees it,
			// one handler call per page.
			search.SearchDirectory(cookie, res => handler(ConvertSearchResult(_ldapConnection, _schema, res)), cancellationToken);
		}

		public void SearchDirectory(Cookie cookie, LdapSearchRoots namingContext,
									Action<ActiveDirectorySearchResult> handler,
									ICancellationToken cancellationToken = null)
		{
			// Uses the filter given to the constructor, and null attributes, unlike Initialize's
			// single-attribute pass.
			StartSearch(cookie, namingContext, _ldapFilter, null, handler, cancellationToken);
		}

		private ActiveDirectorySearchResult ConvertSearchResult(LdapConnection conn, ActiveDirectorySchema schema, DirectorySearchResult searchResult)
		{
			var changeAll = new ChangeEntryParser(conn, schema);
			// The parsed changes are merged and then returned together with the page's cookie and
			// more-data flag.
			var changes = changeAll.ParseEntries(searchResult.Entries);

			var merger = new DirSyncIncrementalMerger();
			merger.Merge(changes);

			return new ActiveDirectorySearchResult(
				searchResult.Cookie,
				searchResult.MoreData,
				changes);
		}

		private DirSyncDirectorySearcher CreateSearcher(LdapSearchRoots namingContext, string filter, string[] attributes)
		{
			var searcher = new DirSyncDirectorySearcher(_ldapConnection);
			searcher.SearchRoot = GetSearchRootValue(namingContext, _ldapConnection);
			// ObjectSecurity lets a caller without replicate-changes rights search, returning only
			// objects and attributes it can read; IncrementalValues returns only changed values of
			// multi-valued attributes.
			searcher.Options = DirectorySynchronizationOptions.ObjectSecurity | DirectorySynchronizationOptions.IncrementalValues;
			searcher.Filter = filter;
			searcher.Attributes = attributes;
			return searcher;
		}

		private static string GetSearchRootValue(LdapSearchRoots namingContext, LdapConnection connection)
		{
			var dse = new RootDse(connection);
			switch (namingContext)
			{
				case LdapSearchRoots.Domain:
					return dse.DefaultNamingContext;
				case LdapSearchRoots.Configuration:
					return dse.ConfigurationNamingContext;
				case LdapSearchRoots.Schema:
					return dse.SchemaNamingContext;
			}

			throw new ArgumentOutOfRangeException("namingContext", namingContext, null);
		}

	}
}
