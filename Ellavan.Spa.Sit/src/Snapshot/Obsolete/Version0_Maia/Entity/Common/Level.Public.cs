/*
 * Holds a level's id, name and permission grant mask, fixed at construction. It converts a level
 * to and from a three-field CSV record through CsvHelper, so ConvertFromCsv reads back what
 * ConvertToCsv writes.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class Level
	{
		private readonly int _id;
		public int Id { get { return _id; } }

		private readonly string _name;
		public string Name { get { return _name; } }

		private readonly Permission _grantMask;
		public Permission GrantMask { get { return _grantMask; } }

		public Level(int id, string name, Permission grantMask)
		{
			_id = id;
			_name = name;
			_grantMask = grantMask;
		}

		public static string ConvertToCsv(Level level)
		{
			// Each value's position in this array is its column index. ConvertFromCsv reads id,
			// name and mask from columns 0, 1 and 2, so any reordering has to change both methods
			// together.
			var arr = new[]
			{
				level.Id.ToString()
				,level.Name
				,((ulong)level.GrantMask).ToString()
			};

			return CsvHelper.Join(arr);
		}

		public static Level ConvertFromCsv(string str)
		{
			var arr = CsvHelper.Split(str, 3);

			return new Level(
				int.Parse(arr[0])
				, arr[1]
				, (Permission)ulong.Parse(arr[2])
				);
		}
	}
}
