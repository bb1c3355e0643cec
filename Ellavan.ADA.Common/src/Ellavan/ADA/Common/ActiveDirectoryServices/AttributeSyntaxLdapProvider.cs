/*
 * Looks up an attribute's attributeSchema entry over LDAP and turns its isSingleValued,
 * attributeSyntax, oMSyntax and schemaIDGUID values into an AdAttributeSyntax. The syntax itself
 * is worked out by ActiveDirectorySyntaxResolver. A missing entry, a missing value or any error
 * leaves the defaults of a new AdAttributeSyntax in place, and errors are traced rather than
 * thrown.
 */
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using Ellavan.ADA.Common.ActiveDirectoryServices.eSessionModel;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
	public class AttributeSyntaxLdapProvider : IAdAttributeSyntaxProvider
	{
		private readonly string _domainName;

		private bool _initialized;

		/// <summary>
		/// Filled by SchemaNamingContext from the domain's RootDSE.
		/// </summary>
		private string _schemaContext = string.Empty;

		private readonly ObjectArrayToStringList _valueReader;

		private readonly ActiveDirectorySyntaxResolver _syntaxResolver;

		public AttributeSyntaxLdapProvider(string domainName)
		{
			_domainName = domainName;
			_valueReader = new ObjectArrayToStringList();
			_syntaxResolver = new ActiveDirectorySyntaxResolver();
		}

		public AdAttributeSyntax GetAttributeSyntax(string attributeName)
		{
			AdAttributeSyntax adAttributeSyntax = new AdAttributeSyntax();
			// For attributeName "cn", the filter is
			// "(&(lDAPDisplayName=cn)(objectClass=attributeSchema))". A name such as "a*b" is
			// escaped to "a\2ab" so it cannot act as a wildcard.
			string ldapFilter = "(&(lDAPDisplayName=" + EscapeLdapFilterValue(attributeName) + ")(objectClass=attributeSchema))";
			string[] attributesToLoad = new string[4] { "attributeSyntax", "isSingleValued", "oMSyntax", "schemaIDGUID" };
			LdapConnection ldapConnection = AdConnectionFactoryCreator.Instance.DirectoryServiceProtocolConnectionFactory.GetLdapConnection(_domainName);
			try
			{
				// OneLevel fits because attributeSchema objects are direct children of the schema
				// container.
				SearchRequest request = new SearchRequest(SchemaNamingContext(), ldapFilter, SearchScope.OneLevel, attributesToLoad);
				// DomainScope asks the server not to return referrals for this search.
				SearchOptionsControl control = new SearchOptionsControl(SearchOption.DomainScope);
				request.Controls.Add(control);
				SearchResponse searchResponse = (SearchResponse)ldapConnection.SendRequest(request);
				// When nothing matches, both default values of the new AdAttributeSyntax are
				// returned unchanged.
				if (searchResponse != null && searchResponse.Entries != null && searchResponse.Entries.Count > 0 && searchResponse.Entries[0] != null)
				{
					SearchResultEntry searchResultEntry = searchResponse.Entries[0];
					string value;
					if (TryGetAttribute(searchResultEntry, "isSingleValued", out value))
					{
						adAttributeSyntax.SingleValued = value;
					}
					string value2;
					string value3;
					// The syntax is resolved only when both values are present. A non-numeric
					// oMSyntax makes Convert.ToInt32 throw into the catch, which keeps the default
					// syntax but any SingleValued already read.
					if (TryGetAttribute(searchResultEntry, "attributeSyntax", out value2) && TryGetAttribute(searchResultEntry, "oMSyntax", out value3))
					{
						BinaryAttributeValue schemaIdGuid = null;
						if (searchResultEntry.Attributes.Contains("schemaIDGUID"))
						{
							// Only the first value of schemaIDGUID is used, read as raw bytes.
							schemaIdGuid = new BinaryAttributeValue((byte[])searchResultEntry.Attributes["schemaIDGUID"].GetValues(typeof(byte[]))[0]);
						}
						adAttributeSyntax.Syntax = _syntaxResolver.FindSyntax(value2, Convert.ToInt32(value3), schemaIdGuid);
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError($"Failed to get attribute syntax from AD. Details: {ex}");
			}
			return adAttributeSyntax;
		}

		private bool TryGetAttribute(SearchResultEntry searchResultEntry, string attributeName, out string value)
		{
			value = string.Empty;
			if (!searchResultEntry.Attributes.Contains(attributeName))
			{
				return false;
			}
			DirectoryAttribute directoryAttribute = searchResultEntry.Attributes[attributeName];
			try
			{
				List<string> list = _valueReader.ReadValues(directoryAttribute.GetValues(typeof(string)), attributeName);
				// Multiple values are joined with semicolons, so "a" and "b" become "a;b".
				value = string.Join(";", list.ToArray());
				return true;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError($"Failed to get attribute from LDAP provider. Details: {ex}");
				return false;
			}
		}

		/// <summary>
		/// Applies RFC 4515 escaping to backslash, asterisk, both parentheses and NUL, writing each
		/// as a backslash and two hex digits. Null or empty input is returned as it is.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			StringBuilder builder = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
				case '\\':
					builder.Append("\\5c");
					break;
				case '*':
					builder.Append("\\2a");
					break;
				case '(':
					builder.Append("\\28");
					break;
				case ')':
					builder.Append("\\29");
					break;
				case '\0':
					builder.Append("\\00");
					break;
				default:
					builder.Append(c);
					break;
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Reads the schema naming context from the domain's RootDSE and keeps it in
		/// _schemaContext.
		/// </summary>
		public string SchemaNamingContext()
		{
			if (_initialized)
			{
				return _schemaContext;
			}
			RootDSE rootDSE = new RootDSE(_domainName);
			_schemaContext = rootDSE.SchemaNamingContext;
			return _schemaContext;
		}
	}
}
