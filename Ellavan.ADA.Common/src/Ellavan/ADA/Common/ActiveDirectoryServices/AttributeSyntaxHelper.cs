/*
 * Supplies attribute syntax from a PropContainer cache and falls back to an LDAP schema lookup on
 * a miss, storing the result for next time.
 */
using System.DirectoryServices.ActiveDirectory;
using System;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
	public class AttributeSyntaxHelper : IAdAttributeSyntaxProvider
	{
		private readonly PropContainer _cache;

		private readonly IAdAttributeSyntaxProvider _ldapProvider;

		public AttributeSyntaxHelper(string domainName, PropContainer objectsSyntax)
		{
			_cache = objectsSyntax;
			_ldapProvider = new AttributeSyntaxLdapProvider(domainName);
		}

		public AdAttributeSyntax GetAttributeSyntax(string attributeName)
		{
			if (!_cache.ContainsProp(attributeName))
			{
				AdAttributeSyntax attributeSyntax = _ldapProvider.GetAttributeSyntax(attributeName);
				// The reads below expect the syntax name at index 0 and the single-valued text at
				// index 1, so the order of these two Add calls matters.
				_cache.Add(attributeName, attributeSyntax.Syntax.ToString(), true);
				_cache.Add(attributeName, attributeSyntax.SingleValued, true);
				return attributeSyntax;
			}
			return new AdAttributeSyntax
			{
				Syntax = (ActiveDirectorySyntax)Enum.Parse(typeof(ActiveDirectorySyntax), _cache.GetPropValue(attributeName, 0)),
				SingleValued = _cache.GetPropValue(attributeName, 1)
			};
		}
	}
}
