/*
 * Identifies where a receive error belongs by its URL. Its comparer matches URLs ordinally and
 * treats a null URL as empty, so all null-URL targets share one key.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.DcLib.Storage
{
	public class ErrorTarget
	{
		public static readonly IEqualityComparer<ErrorTarget> Comparer = new UrlEqualityComparer();

		private readonly string url;

		public string Url => url;

		public ErrorTarget(string url)
		{
			this.url = url;
		}

		private sealed class UrlEqualityComparer : IEqualityComparer<ErrorTarget>
		{
			public bool Equals(ErrorTarget x, ErrorTarget y)
			{
				return OrdinalStringComparer.Instance.Equals(x.Url ?? string.Empty, y.Url ?? string.Empty);
			}

			public int GetHashCode(ErrorTarget target)
			{
				return OrdinalStringComparer.Instance.GetHashCode(target.Url ?? string.Empty);
			}
		}
	}
}
