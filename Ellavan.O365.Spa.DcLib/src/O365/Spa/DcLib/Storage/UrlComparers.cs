// Written from its callers (DcReceiver, ErrorTarget): the comparers the receiver matches document,
// site and source-set addresses with.
using System;
using System.Collections.Generic;
using Ellavan.Common.DcLib.Ixdevo;

namespace Ellavan.O365.Spa.DcLib.Storage
{
	/// <summary>
	/// Compares addresses ordinally in their normal form: SharePoint addresses ignore case and a
	/// trailing slash, so "https://t/Sites/A/" and "https://t/sites/a" are one address.
	/// </summary>
	internal sealed class OrdinalStringComparer : IEqualityComparer<string>
	{
		public static readonly OrdinalStringComparer Instance = new OrdinalStringComparer();

		public static string Normalize(string url)
		{
			return url?.TrimEnd('/').ToLowerInvariant();
		}

		public bool Equals(string x, string y)
		{
			return string.Equals(Normalize(x), Normalize(y), StringComparison.Ordinal);
		}

		public int GetHashCode(string obj)
		{
			return Normalize(obj)?.GetHashCode() ?? 0;
		}
	}

	/// <summary>Two source sets are one when their start addresses are one address.</summary>
	internal sealed class SourceSetEqualityComparer : IEqualityComparer<SourceSet>
	{
		public static readonly SourceSetEqualityComparer Instance = new SourceSetEqualityComparer();

		public bool Equals(SourceSet x, SourceSet y)
		{
			return OrdinalStringComparer.Instance.Equals(x.UrlStartPath, y.UrlStartPath);
		}

		public int GetHashCode(SourceSet obj)
		{
			return OrdinalStringComparer.Instance.GetHashCode(obj.UrlStartPath);
		}
	}
}
