/*
 * Records one link between two principal ids, a child and a parent, as an immutable pair. The pair
 * is stored as a two-field CSV record with the child first.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class PrincipalMembership
	{
		private readonly int _childId;
		public int ChildId { get { return _childId; } }

		private readonly int _parentId;
		public int ParentId { get { return _parentId; } }

		public PrincipalMembership(int childId, int parentId)
		{
			_childId = childId;
			_parentId = parentId;
		}

		public static string ConvertToCsv(PrincipalMembership principalMembership)
		{
			var arr = new[]
			{
				principalMembership.ChildId.ToString()
				,principalMembership.ParentId.ToString()
			};

			return CsvHelper.Join(arr);
		}

		public static PrincipalMembership ConvertFromCsv(string str)
		{
			// Column 0 is the child and column 1 is the parent, matching the write order. Swapping
			// them would reverse the direction of the link.
			var arr = CsvHelper.Split(str, 2);

			return new PrincipalMembership(
				int.Parse(arr[0])
				, int.Parse(arr[1])
				);
		}
	}
}
