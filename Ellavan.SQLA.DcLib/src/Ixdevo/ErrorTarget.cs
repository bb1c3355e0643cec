/*
 * Identifies an instance and database pair, and offers a comparer so such pairs can serve as
 * dictionary or set keys.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
	public class ErrorTarget
	{
		public ErrorTarget(string instance, string db)
		{
			Instance = instance;
			Database = db;
		}

		public static readonly IEqualityComparer<ErrorTarget> Comparer = new ErrorTargetComparer();

		public string Instance { get; }
		public string Database { get; }

		private sealed class ErrorTargetComparer : IEqualityComparer<ErrorTarget>
		{
			public bool Equals(ErrorTarget x, ErrorTarget y)
			{
				// Null parts count as empty strings, so a null instance and an empty instance
				// compare equal.
				var xInstance = x.Instance ?? string.Empty;
				var yInstance = y.Instance ?? string.Empty;
				var xDatabase = x.Database ?? string.Empty;
				var yDatabase = y.Database ?? string.Empty;

				// Instance names match regardless of case, but database names must match exactly:
				// "SRV"/"db" equals "srv"/"db" but not "srv"/"DB".
				return String.Equals(xInstance, yInstance, StringComparison.InvariantCultureIgnoreCase)
					&& String.Equals(xDatabase, yDatabase, StringComparison.Ordinal);
			}

			public int GetHashCode(ErrorTarget obj)
			{
				// Hashes use the same comparers and null handling as Equals, so equal targets
				// always hash alike.
				var instanceComparer = StringComparer.InvariantCultureIgnoreCase;
				var instanceHash = instanceComparer.GetHashCode(obj.Instance ?? string.Empty);

				var dbComparer = StringComparer.Ordinal;
				var dbHash = dbComparer.GetHashCode(obj.Database ?? string.Empty);

				return instanceHash ^ dbHash;
			}
		}
	}
}
