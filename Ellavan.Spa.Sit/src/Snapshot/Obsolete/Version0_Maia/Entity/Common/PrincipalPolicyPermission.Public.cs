/*
 * Pairs two int ids, UserPolicy and PermissionPolicy, as an immutable value. The pair is stored as
 * a two-field CSV record in that order.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class PrincipalPolicyPermission
	{
		private readonly int _userPolicy;
		public int UserPolicy { get { return _userPolicy; } }

		/// <summary>
		/// Although it shares the PermissionPolicy class's name, this is a plain int. Inside this
		/// class, the name PermissionPolicy refers to the property.
		/// </summary>
		private readonly int _permissionPolicy;
		public int PermissionPolicy { get { return _permissionPolicy; } }

		public PrincipalPolicyPermission(int userPolicy, int permissionPolicy)
		{
			_userPolicy = userPolicy;
			_permissionPolicy = permissionPolicy;
		}

		public static string ConvertToCsv(PrincipalPolicyPermission principalPolicyPermission)
		{
			var arr = new[]
			{
				principalPolicyPermission.UserPolicy.ToString()
				,principalPolicyPermission.PermissionPolicy.ToString()
			};

			return CsvHelper.Join(arr);
		}

		public static PrincipalPolicyPermission ConvertFromCsv(string str)
		{
			var arr = CsvHelper.Split(str, 2);

			return new PrincipalPolicyPermission(
				int.Parse(arr[0])
				, int.Parse(arr[1])
				);
		}
	}
}
