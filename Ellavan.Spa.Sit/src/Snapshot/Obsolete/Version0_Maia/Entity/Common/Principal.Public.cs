/*
 * Holds a principal's id, name, SID text and type. It converts a principal to and from a
 * four-field CSV record, keeping name and SID as raw strings and the type as its integer value.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class Principal
	{
		private readonly int _id;
		public int Id { get { return _id; } }

		private readonly string _name;
		public string Name { get { return _name; } }

		private readonly string _sid;
		public string Sid { get { return _sid; } }

		private readonly PrincipalType _type;
		public PrincipalType Type { get { return _type; } }

		public Principal(int id, string name, string sid, PrincipalType type)
		{
			_id = id;
			_name = name;
			_sid = sid;
			_type = type;
		}

		public static string ConvertToCsv(Principal principal)
		{
			// Type is written as a number, so a member with value 2 becomes "2". The int cast in
			// ConvertFromCsv restores it even when no enum member has that value.
			var arr = new[]
			{
				principal.Id.ToString()
				,principal.Name
				,principal.Sid
				,((int)principal.Type).ToString()
			};

			return CsvHelper.Join(arr);
		}

		public static Principal ConvertFromCsv(string str)
		{
			var arr = CsvHelper.Split(str, 4);

			return new Principal(
				int.Parse(arr[0])
				, arr[1]
				, arr[2]
				, (PrincipalType)int.Parse(arr[3])
				);
		}
	}
}
