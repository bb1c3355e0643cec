/*
 * Holds a permission policy's id, name, deny and grant masks, web application id and two flags,
 * all read-only after construction. The policy is converted to and from a seven-field CSV record
 * through CsvHelper. ConvertToCsv and ConvertFromCsv must agree on column order, since the reader
 * takes each value by its index.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class PermissionPolicy
	{
		private readonly int _id;
		public int Id { get { return _id; } }

		private readonly string _name;
		public string Name { get { return _name; } }

		private readonly Permission _denyMask;
		public Permission DenyMask { get { return _denyMask; } }

		private readonly Permission _grantMask;
		public Permission GrantMask { get { return _grantMask; } }

		private readonly int _webAppId;
		public int WebAppId { get { return _webAppId; } }

		private readonly bool _isSCAdmin;
		public bool IsSCAdmin { get { return _isSCAdmin; } }

		private readonly bool _isSCAuditor;
		public bool IsSCAuditor { get { return _isSCAuditor; } }

		public PermissionPolicy(int id, string name, Permission denyMask, Permission grantMask, int webAppId, bool isSCAdmin, bool isSCAuditor)
		{
			_id = id;
			_name = name;
			_denyMask = denyMask;
			_grantMask = grantMask;
			_webAppId = webAppId;
			_isSCAdmin = isSCAdmin;
			_isSCAuditor = isSCAuditor;
		}

		public static string ConvertToCsv(PermissionPolicy policy)
		{
			// Both masks are written as their unsigned numeric value, not as enum names, so bits
			// without a named member still round-trip. The booleans become "True" or "False".
			var arr = new[]
			{
				policy.Id.ToString()
				,policy.Name
				,((ulong)policy.DenyMask).ToString()
				,((ulong)policy.GrantMask).ToString()
				,policy.WebAppId.ToString()
				,policy.IsSCAdmin.ToString()
				,policy.IsSCAuditor.ToString()
			};

			return CsvHelper.Join(arr);
		}

		public static PermissionPolicy ConvertFromCsv(string str)
		{
			// The 7 matches the number of fields written above. Each Parse call throws on
			// malformed or out-of-range text, so one bad column fails the whole record.
			var arr = CsvHelper.Split(str, 7);

			return new PermissionPolicy(
				int.Parse(arr[0])
				, arr[1]
				, (Permission)ulong.Parse(arr[2])
				, (Permission)ulong.Parse(arr[3])
				, int.Parse(arr[4])
				, bool.Parse(arr[5])
				, bool.Parse(arr[6])
				);
		}
	}
}
