/*
 * Links a transit id to a principal id as an immutable pair. The pair is written and read as a
 * two-field CSV record with the transit id first.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class TransitPrincipal
	{
		private readonly int _transitId;
		public int TransitId { get { return _transitId; } }

		private readonly int _principalId;
		public int PrincipalId { get { return _principalId; } }

		public TransitPrincipal(int transitId, int principalId)
		{
			_transitId = transitId;
			_principalId = principalId;
		}

		public static string ConvertToCsv(TransitPrincipal transitPrincipal)
		{
			var arr = new[]
			{
				transitPrincipal.TransitId.ToString()
				,transitPrincipal.PrincipalId.ToString()
			};

			return CsvHelper.Join(arr);
		}

		public static TransitPrincipal ConvertFromCsv(string str)
		{
			// Split is asked for exactly the two columns ConvertToCsv writes, and int.Parse throws
			// if either column is not a whole number in int range.
			var arr = CsvHelper.Split(str, 2);

			return new TransitPrincipal(
				int.Parse(arr[0])
				, int.Parse(arr[1])
				);
		}
	}
}
