using System;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Security.Principal;

namespace Ellavan.Common.ActiveDirectory
{
	/// <summary>
	///     This class represents an entry in AD DS containing information about a domain controller.
	/// </summary>
	public class DomainControllerEntry
	{
		/// <summary>
		///     Gets distinguished name of the computer account of domain controller.
		/// </summary>
		public string DistinguishedName { get; set; }

		/// <summary>
		///     Gets fully qualified DNS host name of domain controller.
		/// </summary>
		public string DnsHostName { get; set; }

		/// <summary>
		///     Provides a coarse classification of this object.
		/// </summary>
		public string ObjectCategory { get; set; }

		/// <summary>
		///		Returns true if domain controller is read only (Read only domain controller).
		/// </summary>
		public bool ReadOnlyDC { get; set; }

		public override string ToString()
		{
			return "DN: " + DistinguishedName + ", " +
				"DnsHostName: " + DnsHostName + ", " +
				"ObjectCategory: " + ObjectCategory + ", " +
				$"ReadOnly: {ReadOnlyDC}";
		}
	}

	/// <summary>
	/// https://docs.microsoft.com/en-us/exchange/client-developer/exchange-web-services/autodiscover-for-exchange
	/// https://technet.microsoft.com/en-us/library/bb201695.aspx
	/// </summary>
	public class ExchangeServer
	{
		public string Name { get; private set; }

		internal void SetName(string name) { Name = name; }

		public string NetBiosName { get; private set; }

		internal void SetNetBiosName(string netBiosName) { NetBiosName = netBiosName; }

		public string FullyQualifiedDomainName { get; private set; }

		internal void SetFullyQualifiedDomainName(string fullyQualifiedDomainName) { FullyQualifiedDomainName = fullyQualifiedDomainName; }

		public string Domain { get; private set; }

		internal void SetDomain(string domain) { Domain = domain; }

		public string Version { get; private set; }

		internal void SetVersion(string version) { Version = version; }

		public string Organization { get; private set; }

		internal void SetOrganization(string organization) { Organization = organization; }
	}

	/// <summary>
	/// This class allows getting all <see cref="ExchangeServer"/>s.
	/// </summary>
	public static class ExchangeServerLocator
	{
		/// <summary>
		/// Gets all <see cref="ExchangeServer"/>s.
		/// </summary>
		/// <param name="domainOrServer">
		/// Domain name, NetBIOS name of domain, such as example, or a fully qualified domain name or IP address of domain or a DC,
		/// such as MyServer.example.com or 192.168.2.1, port can be specified, such as MyServer:389 or 192.168.2.1:389 
		/// or MyServer.example.com:389.
		/// </param>
		/// <param name="credential">Explicit credential for connection to Active Directory.</param>
		/// <returns>List of Exchange Servers organization.</returns>
		public static Collection<ExchangeServer> GetExchangeServers(string domainOrServer, NetworkCredential credential)
		{
			// The connection is disposed when this call ends. The overload below takes a
			// caller-owned connection and leaves it open.
			using (var connection = new LdapConnection(new LdapDirectoryIdentifier(domainOrServer), credential))
				return GetExchangeServers(connection);
		}

		/// <summary>
		/// Gets all <see cref="ExchangeServer"/>s.
		/// </summary>
		/// <param name="connection">Low-level LDAP connection with already explicit credential set.</param>
		/// <returns>List of Exchange Servers organization.</returns>
		public static Collection<ExchangeServer> GetExchangeServers(LdapConnection connection)
		{
			var exchangeServers = new Collection<ExchangeServer>();

			var rootDse = new RootDse(connection);

			var searcher = new LdapDirectorySearcher(connection)
						   {
							   SearchRoot = $"CN=Microsoft Exchange,CN=Services,{rootDse.ConfigurationNamingContext}",
							   AttributeRangeRetrieval = false,
							   SearchScope = SearchScope.Subtree,
							   Filter = $"(&(objectCategory=msExchExchangeServer)(objectClass=msExchExchangeServer)(!DC={rootDse.SchemaNamingContext}))"
						   };

			// This first search only tests whether the Exchange container exists. A NoSuchObject
			// result means no Exchange organisation, so an empty list is returned instead of an
			// exception. Any other failure is rethrown.
			try { searcher.SearchDirectory(); }
			catch (DirectoryOperationException e)
			{
				if (e.Response.ResultCode == ResultCode.NoSuchObject)
					return exchangeServers;
				throw;
			}

			// This runs the full paged search a second time, because the results of the probe
			// above are discarded.
			foreach (var entry in searcher.SearchDirectory().Entries.Cast<SearchResultEntry>())
			{
				var exchangeServer = new ExchangeServer();

				// The name, FQDN and NetBIOS name are lower-cased so that the Replace below
				// matches whatever case the directory returns. Missing attributes become empty
				// strings, never null.
				exchangeServer.SetName(SearchResultExtensions.GetAttributeValueOrDefault(entry, "cn", typeof(string), string.Empty).ToString().ToLower());
				exchangeServer.SetFullyQualifiedDomainName(GetFullyQualifiedDomainName(entry).ToLower());
				exchangeServer.SetNetBiosName(GetNetBiosDomainName(entry).ToLower());

				exchangeServer.SetOrganization(GetOrganizationName(entry));
				exchangeServer.SetVersion(SearchResultExtensions.GetAttributeValueOrDefault(entry, "msExchVersion", typeof(string), string.Empty).ToString());

			    // The domain is the FQDN with the short name cut out and the leading dot trimmed.
			    // For example, "mail01.corp.example.com" minus "mail01" gives "corp.example.com".
			    // Replace removes every match of the name, not just the first label, and an empty
			    // Name would make Replace throw.
			    exchangeServer.SetDomain(exchangeServer.FullyQualifiedDomainName.Replace(exchangeServer.Name, string.Empty).TrimStart('.'));

				exchangeServers.Add(exchangeServer);
		    }

			return exchangeServers;
		}

	    private static string GetFullyQualifiedDomainName(SearchResultEntry entry)
		{
			// The first value containing "o=" wins, and the text after its last colon is used.
			// Empty pieces are dropped by RemoveEmptyEntries, so a trailing colon does not yield
			// an empty result.
			foreach (var entityName in SearchResultExtensions.GetAttributeValues(entry, "x500addressEntity", typeof(string)))
			{
				// The match is case-insensitive, and "o=" also occurs inside "ou=". A value with
				// "ou=" listed before the organisation value can therefore be picked here too.
				if (entityName.ToString().IndexOf("o=", StringComparison.OrdinalIgnoreCase) >= 0)
					return entityName.ToString().Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
			}

			return string.Empty;
		}

		private static string GetNetBiosDomainName(SearchResultEntry entry)
		{
			foreach (var entityName in SearchResultExtensions.GetAttributeValues(entry, "x500addressEntity", typeof(string)))
			{
				// This returns the text after the last colon of the first value containing "ou=",
				// or an empty string if there is none.
				if (entityName.ToString().IndexOf("ou=", StringComparison.OrdinalIgnoreCase) >= 0)
					return entityName.ToString().Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
			}

			return string.Empty;
		}

		private static string GetOrganizationName(SearchResultEntry entry)
		{
			var legacyExchangeDN = SearchResultExtensions.GetAttributeValueOrDefault(entry, "legacyExchangeDN", typeof(string), string.Empty).ToString();

			// Adding 4 moves the start past "/ou=", so the slice is the name up to the next "/cn=",
			// and Trim only strips whitespace. If "/ou=" is absent, IndexOf returns -1 and the
			// start becomes 3, so the search for "/cn=" runs from near the start of the string.
			var firstIndex = legacyExchangeDN.IndexOf("/ou=", StringComparison.OrdinalIgnoreCase) + 4;
			var secondIndex = legacyExchangeDN.IndexOf("/cn=", firstIndex, StringComparison.OrdinalIgnoreCase);

			// An empty string is returned whenever "/cn=" is not found after the start or the
			// attribute is empty, so callers never get null here.
			return secondIndex > firstIndex ? legacyExchangeDN.Substring(firstIndex, secondIndex - firstIndex).Trim() : string.Empty;
		}
	}

	/// <summary>
	/// This class allows working with custom controls for LDAP directory operations.
	/// </summary>
	public static class ExtendedControlsManager
	{
		/// <summary>
		///		Creates control for retrieving security descriptors. Use it for LDAP-directory operations.
		/// </summary>
		/// <param name="securityMasks">
		///		Specifies what security data is to be accessed (change during an add or modify operation
		///		and retrieve during a search operation).
		/// </param>
		public static DirectoryControl CreateSecurityDescriptorControl(SecurityMasks securityMasks)
		{
			// The masks are BER-encoded as a sequence holding one integer, which is the value
			// layout this control carries.
			var data = BerConverter.Encode("{i}", (int)securityMasks);
			// The control is sent as critical, so a server that does not support it must fail the
			// request rather than silently return entries without security data.
			return new DirectoryControl(AdLdapDirectoryControlKeys.SecurityDescriptorControlOid, data, isCritical: true, serverSide: true);
		}
	}

	/// <summary>
	///		Provides means for searching domain controllers.
	/// </summary>
	public abstract class IDomainControllersProvider
	{
		public abstract IReadOnlyCollection<string> GetDomainControllers(string domainName, AuthenticationInfo authInfo);

		/// <summary>
		/// Returns bunch of domain controllers for specified domain.
		/// </summary>
		/// <param name="domainName">The name of the domain to be returned.</param>
		/// <remarks>
		///		There are only up-to-date domain controllers in returning collection.
		/// </remarks>
		public virtual IReadOnlyCollection<string> GetDomainControllers(string domainName) =>
			GetDomainControllers(domainName, AuthenticationInfo.Default);

		/// <summary>
		/// Set forceRediscovery to ask for a fresh lookup instead of a cached domain controller.
		/// </summary>
		public virtual string GetDomainController(string domainName, bool forceRediscovery = false) =>
			GetDomainController(domainName, AuthenticationInfo.Default, forceRediscovery);

		public abstract string GetDomainController(string domainName, AuthenticationInfo authInfo, bool forceRediscovery = false);
	}

	/// <summary>
	///		Provides means for retrieving forests from AD DS.
	/// </summary>
	public abstract class IForestProvider
	{
		public abstract Forest GetForest(string domainName, AuthenticationInfo authenticationInfo);

		public virtual Forest GetForest(string domainName) => 
			GetForest(domainName, AuthenticationInfo.Default);
	}


	/// <summary>
	///		Translates identities between NT and SID formats.
	/// </summary>
	public class IdentityTranslator
	{
		private readonly LdapConnection _connection;

		/// <summary>
		///		Creates new instance of <see cref="IdentityTranslator"/>.
		/// </summary>
		public IdentityTranslator(string domain, NetworkCredential credential)
		{
			// The connection is owned by this instance and is kept open for its lifetime.
			_connection = new LdapConnection(new LdapDirectoryIdentifier(domain), credential);
		}

		public string TranslateNtAccount(SecurityIdentifier sid)
		{
			// Only SIDs with an account domain part are looked up in the directory. Well-known
			// SIDs are translated locally by the platform.
			if (sid.AccountDomainSid == null)
				return sid.Translate(typeof(NTAccount)).Value;

			var searcher = new LdapDirectorySearcher(_connection);
			// The search root uses the "<SID=...>" form, which lets the server resolve an object
			// by its SID instead of by a DN.
			searcher.SearchRoot = $@"<SID={sid.Value}>";
			searcher.SearchScope = SearchScope.Subtree;
			searcher.TombstoneSearch = false;
			searcher.Attributes = new[] {"distinguishedname"};
			searcher.Filter = "(objectClass=*)";

			searcher.SearchDirectory();

			// The search result is not read, so this path always returns null.
			return null;
		}
	}

	/// <summary>
	///		An abstraction of <see cref="System.DirectoryServices.DirectorySearcher"/> class.
	///		The main difference that SearchDirectory does not have limit for object count.
	/// </summary>
	public class LdapDirectorySearcher
	{
		private readonly LdapConnection _connection;
		private string _searchRoot;
		private string _filter;
		private string[] _attributes;
		private SearchScope _searchScope;
		private bool _tombstoneSearch;
		private bool _includeObjectSecurity;
		private bool _includeObjectAudit;
		private bool _attributeRangeRetrieval = true;
		private int _pageSize = 1000;

		/// <summary>
		///		Creates new instance of <see cref="LdapDirectorySearcher"/> class.
		/// </summary>
		/// <param name="connection">Connection to DS that is used as search source.</param>
		public LdapDirectorySearcher(LdapConnection connection)
		{
			_connection = connection;
		}


		public string SearchRoot
		{
			get => _searchRoot;
			set => _searchRoot = value;
		}

		public string Filter
		{
			get => _filter;
			set => _filter = value;
		}

		public SearchScope SearchScope
		{
			get => _searchScope;
			set => _searchScope = value;
		}

		public string[] Attributes
		{
			get => _attributes;
			set => _attributes = value;
		}

		public bool TombstoneSearch
		{
			get => _tombstoneSearch;
			set => _tombstoneSearch = value;
		}

		public bool IncludeObjectSecurity
		{
			get => _includeObjectSecurity;
			set => _includeObjectSecurity = value;
		}

		public bool IncludeObjectAudit
		{
			get => _includeObjectAudit;
			set => _includeObjectAudit = value;
		}

		/// <summary>
		///		Gets and sets whether integration values of attributes should be performed in search results.
		/// </summary>
		public bool AttributeRangeRetrieval
		{
			get => _attributeRangeRetrieval;
			set => _attributeRangeRetrieval = value;
		}

		/// <summary>
		///		Size of data chunk which is retrieved in asynchronous mode.
		/// </summary>
		public int PageSize
		{
			get => _pageSize;
			set => _pageSize = value;
		}

		private static SearchRequest CreateSearchRequest(string searchRoot, string filter, SearchScope searchScope, string[] attributes, bool tombstone,
															bool includeSecurity, bool includeAudit)
		{
			var request = new SearchRequest(searchRoot, filter, searchScope, attributes);

			// The domain-scope option keeps the server from following referrals into other
			// domains, so results come from the connected naming context only.
			var domainScopeControl = new SearchOptionsControl(SearchOption.DomainScope);
			request.Controls.Add(domainScopeControl);

			if (tombstone)
			{
				var tombstoneControl = new ShowDeletedControl();
				request.Controls.Add(tombstoneControl);
			}

			var securityMasks = SecurityMasks.None;

			// Owner, group and DACL make up the normally readable part of the descriptor. The SACL
			// is kept separate because reading it needs audit privileges.
			if (includeSecurity)
				securityMasks |= SecurityMasks.Owner | SecurityMasks.Group | SecurityMasks.Dacl;

			if (includeAudit)
				securityMasks |= SecurityMasks.Sacl;

			// The security descriptor control is added only when at least one mask is set, so
			// plain searches do not require rights to read security data.
			if (securityMasks != SecurityMasks.None)
				request.Controls.Add(ExtendedControlsManager.CreateSecurityDescriptorControl(securityMasks));

			return request;
		}


		public IAsyncResult BeginSearchDirectory(Cookie cookie, Action<IAsyncResult> callback = null)
		{
			var searchRequest = CreateSearchRequest(SearchRoot, Filter, SearchScope, Attributes,
													TombstoneSearch, IncludeObjectSecurity, IncludeObjectAudit);

			// Pass the cookie from the previous EndSearchDirectory to resume. The cookie must not
			// be null, because its Value is read here.
			var pageSearch = new PageResultRequestControl(PageSize) {Cookie = cookie.Value};
			searchRequest.Controls.Add(pageSearch);

			return _connection.BeginSendRequest(searchRequest, PartialResultProcessing.NoPartialResultSupport,
													asyncResult =>
													{
														callback?.Invoke(asyncResult);
													}, null);
		}

		public DirectorySearchResult EndSearchDirectory(IAsyncResult asyncResult)
		{
			var response = (SearchResponse)_connection.EndSendRequest(asyncResult);

			// Any non-success result code, including size or time limits, is turned into an
			// exception, so partial pages are never returned to the caller.
			if (response.ResultCode != 0)
				throw new ActiveDirectoryOperationException(response.ErrorMessage, (int)response.ResultCode);

			foreach (SearchResultEntry entry in response.Entries)
				PostprocessSearchEntry(entry);

			// Only the first page control in the response is used. An empty cookie means this was
			// the last page, and without a page control an empty result is returned.
			foreach (var responseControl in response.Controls.OfType<PageResultResponseControl>())
				return new DirectorySearchResult(response.Entries, new Cookie(responseControl.Cookie), responseControl.Cookie.Length != 0);

			return DirectorySearchResult.CreateEmpty();
		}

		/// <summary>
		///		Searches object in DS based on specified search criterion.
		///		Uses dynamic cookie received from request of object searching.
		/// </summary>
		/// <param name="handler">A handler that will be called when next data cunck from DS is retrieved.</param>
		public void SearchDirectory(Action<DirectorySearchResult> handler)
		{
			SearchDirectory(Cookie.Empty, handler);
		}


		/// <summary>
		/// The cookie parameter is not used here: every call starts from the first page.
		/// </summary>
		public void SearchDirectory(Cookie cookie, Action<DirectorySearchResult> handler)
		{
			ArgumentValidation.ValidateNotNull(handler, nameof(handler));

			DirectorySearchResult result;
			var request = CreateSearchRequest(SearchRoot, Filter, SearchScope, Attributes,
												TombstoneSearch, IncludeObjectSecurity, IncludeObjectAudit);

			// The same request object is resent on each loop, with only the paging cookie updated
			// between pages.
			var pageSearch = new PageResultRequestControl(PageSize);
			request.Controls.Add(pageSearch);
			
			do
			{
				var response = (SearchResponse)LdapRequestHelper.SendRequest(_connection, request);

				if (response.ResultCode != 0)
					throw new ActiveDirectoryOperationException(response.ErrorMessage, (int)response.ResultCode);

				foreach (var control in response.Controls.OfType<PageResultResponseControl>())
				{
					// The server's cookie is stored on the request control so that the next send
					// asks for the following page.
					pageSearch.Cookie = control.Cookie;
					break;
				}

				foreach (SearchResultEntry entry in response.Entries)
					PostprocessSearchEntry(entry);

				// Pages with no entries are not passed to the handler, so it may be called zero
				// times for an empty result.
				if (response.Entries.Count > 0)
				{
					result = new DirectorySearchResult(response.Entries.Cast<SearchResultEntry>(), new Cookie(pageSearch.Cookie), pageSearch.Cookie.Length != 0);
					handler(result);
				}

			} while (pageSearch.Cookie != null && pageSearch.Cookie.Length != 0);
		}

		public DirectorySearchResult SearchDirectory(Cookie cookie)
		{
			var entries = new List<SearchResultEntry>();

			SearchDirectory(cookie, result => entries.AddRange(result.Entries));

			// All pages are gathered into memory, and the returned result carries no cookie and no
			// more-data flag.
			return new DirectorySearchResult(entries, null, false);
		}

		public DirectorySearchResult SearchDirectory()
		{
			return SearchDirectory(Cookie.Empty);
		}

		private void PostprocessSearchEntry(SearchResultEntry entry)
		{
			// Range retrieval is on by default and fills in multi-valued attributes that the
			// server returned only in part. Each call may send extra requests on the same
			// connection.
			if (AttributeRangeRetrieval)
				DirectorySearcherHelper.DoRangeRetrieval(_connection, entry);		}
	}

	/// <summary>
	///		Provides access to key value pairs stored on the root DSE.
	/// </summary>
	public class RootDse
	{
		private string _configurationNamingContext;
		private string _defaultNamingContext;
		private string _rootDomainNamingContext;
		private string _schemaNamingContext;
		private string _subschemaSubentry;

		public RootDse(LdapConnection connection)
		{
			var searcher = new LdapDirectorySearcher(connection);
			searcher.Filter = DirectorySearcherHelper.CreateGeneralFilter();
			// A base-scope search with no search root reads the rootDSE of the connected server.
			searcher.SearchScope = SearchScope.Base;

			var result = searcher.SearchDirectory();

			// The constructor throws if the rootDSE entry cannot be read, so an instance always
			// has its attributes extracted. Missing attributes are set to empty strings.
			if (!result.Entries.Any())
				throw new ActiveDirectoryObjectNotFoundException(@"Failed to find the RootDse.");

			ExtractData(result.Entries.First());
		}

		private void ExtractData(SearchResultEntry entry)
		{
			ConfigurationNamingContext = SearchResultExtensions.GetAttributeValueOrDefault(entry, "configurationnamingcontext", typeof(string), string.Empty).ToString();
			DefaultNamingContext = SearchResultExtensions.GetAttributeValueOrDefault(entry, "defaultnamingcontext", typeof(string), string.Empty).ToString();
			SchemaNamingContext = SearchResultExtensions.GetAttributeValueOrDefault(entry, "schemanamingcontext", typeof(string), string.Empty).ToString();
			RootDomainNamingContext = SearchResultExtensions.GetAttributeValueOrDefault(entry, "rootdomainnamingcontext", typeof(string), string.Empty).ToString();
			SubschemaSubentry = SearchResultExtensions.GetAttributeValueOrDefault(entry, "subschemasubentry", typeof(string), string.Empty).ToString();
		}

		private void ExtractData(System.DirectoryServices.DirectoryEntry entry)
		{
			ConfigurationNamingContext = DirectoryEntryExtensions.GetPropertyOrDefault(entry, "configurationnamingcontext", string.Empty).ToString();
			DefaultNamingContext = DirectoryEntryExtensions.GetPropertyOrDefault(entry, "defaultnamingcontext", string.Empty).ToString();
			SchemaNamingContext = DirectoryEntryExtensions.GetPropertyOrDefault(entry, "schemanamingcontext", string.Empty).ToString();
			RootDomainNamingContext = DirectoryEntryExtensions.GetPropertyOrDefault(entry, "rootdomainnamingcontext", string.Empty).ToString();
			SubschemaSubentry = DirectoryEntryExtensions.GetPropertyOrDefault(entry, "subschemasubentry", string.Empty).ToString();
		}

		public string ConfigurationNamingContext
		{
			get => _configurationNamingContext;
			private set => _configurationNamingContext = value;
		}

		public string DefaultNamingContext
		{
			get => _defaultNamingContext;
			private set => _defaultNamingContext = value;
		}

		public string RootDomainNamingContext
		{
			get => _rootDomainNamingContext;
			private set => _rootDomainNamingContext = value;
		}

		public string SchemaNamingContext
		{
			get => _schemaNamingContext;
			private set => _schemaNamingContext = value;
		}

		public string SubschemaSubentry
		{
			get => _subschemaSubentry;
			private set => _subschemaSubentry = value;
		}

		public string DistinguishedNameNamingContext(string distinguishedName)
		{
			ArgumentValidation.ValidateNotNullOrEmpty(distinguishedName, nameof(distinguishedName));

			// Matching is a case-insensitive suffix check done in this order. The schema context
			// ends with the configuration context, and in the forest root domain both end with the
			// default context, so the most specific is checked first. If a naming context is empty
			// every DN matches it. Null is returned when no context matches.
			if (distinguishedName.ToLower().EndsWith(SchemaNamingContext.ToLower()))
				return SchemaNamingContext;

			if (distinguishedName.ToLower().EndsWith(ConfigurationNamingContext.ToLower()))
				return ConfigurationNamingContext;

			if (distinguishedName.ToLower().EndsWith(DefaultNamingContext.ToLower()))
				return DefaultNamingContext;

			return null;
		}
	}
}
