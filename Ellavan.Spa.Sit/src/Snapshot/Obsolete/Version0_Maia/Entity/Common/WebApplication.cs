/*
 * Holds one web application as read-only values and turns it into, or back from, one CSV line of
 * six fields. ConvertToCsv and ConvertFromCsv rely on the same field positions, so both must
 * change together.
 */
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class WebApplication
	{
		private readonly int id;

		private readonly string name;

		private readonly string url;

		private readonly bool isCentralAdmin;

		private readonly Permission userPermissions;

		private readonly int managedPrincipalId;

		public int Id
		{
			get
			{
				return id;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string Url
		{
			get
			{
				return url;
			}
		}

		public bool IsCentralAdmin
		{
			get
			{
				return isCentralAdmin;
			}
		}

		public Permission UserPermissions
		{
			get
			{
				return userPermissions;
			}
		}

		public int ManagedPrincipalId
		{
			get
			{
				return managedPrincipalId;
			}
		}

		public WebApplication(int id, string name, string url, bool isCentralAdmin, Permission userPermissions, int managedPrincipalId)
		{
			this.id = id;
			this.name = name;
			this.url = url;
			this.isCentralAdmin = isCentralAdmin;
			this.userPermissions = userPermissions;
			this.managedPrincipalId = managedPrincipalId;
		}

		public static string ConvertToCsv(WebApplication wa)
		{
			string[] words = new string[6];
			words[0] = wa.Id.ToString();
			words[1] = wa.Name;
			words[2] = wa.Url;
			// bool.ToString yields "True" or "False", which bool.Parse in ConvertFromCsv reads
			// back.
			words[3] = wa.IsCentralAdmin.ToString();
			// Written as a number rather than as flag names, so the cast back from ulong.Parse
			// restores the same bits.
			words[4] = ((ulong)wa.UserPermissions).ToString();
			words[5] = wa.ManagedPrincipalId.ToString();
			return CsvHelper.Join(words);
		}

		public static WebApplication ConvertFromCsv(string csvLine)
		{
			string[] words = CsvHelper.Split(csvLine, 6);
			// A non-numeric or out-of-range field makes a Parse call throw; the cast to Permission
			// does not check the number against the defined flags.
			return new WebApplication(int.Parse(words[0]), words[1], words[2], bool.Parse(words[3]), (Permission)ulong.Parse(words[4]), int.Parse(words[5]));
		}
	}
}
