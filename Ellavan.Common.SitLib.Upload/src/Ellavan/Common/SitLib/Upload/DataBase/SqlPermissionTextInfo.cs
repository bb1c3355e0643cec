/*
 * Pairs a compact code and a permission name with an integer mask. The mask array is cloned in the
 * constructor and on every read, so no caller can change the stored mask; a null mask throws in
 * the constructor.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public class SqlPermissionTextInfo
	{
		private readonly string compactCode;
		private readonly string permissionName;
		private int[] mask;

		public SqlPermissionTextInfo(string compactCode, string permissionName, int[] mask)
		{
			this.compactCode = compactCode;
			this.permissionName = permissionName;
			this.mask = (int[])mask.Clone();
		}

		public string CompactCode
		{
			get
			{
				return this.compactCode;
			}
		}

		public string PermissionName
		{
			get
			{
				return this.permissionName;
			}
		}

		public int[] Mask
		{
			get
			{
				return (int[])this.mask.Clone();
			}
		}
	}
}
