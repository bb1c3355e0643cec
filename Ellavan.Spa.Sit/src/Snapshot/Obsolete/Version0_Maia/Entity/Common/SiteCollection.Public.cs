/*
 * Holds a site collection's id, name, URL, SharePoint GUID, root, web application and two admin
 * ids, plus a lock status and a limited-access flag. All values are set only in the constructor.
 * The site collection round-trips through a ten-field CSV record via CsvHelper. ConvertFromCsv
 * rebuilds the object by reading each column at the index where ConvertToCsv wrote it.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class SiteCollection
	{
		private readonly int _id;
		public int Id { get { return _id; } }

		private readonly string _name;
		public string Name { get { return _name; } }

		private readonly string _url;
		public string Url { get { return _url; } }

		private readonly System.Guid _sharePointId;
		public System.Guid SharePointId { get { return _sharePointId; } }

		private readonly int _rootId;
		public int RootId { get { return _rootId; } }

		private readonly int _webAppId;
		public int WebAppId { get { return _webAppId; } }

		private readonly int _primaryAdminId;
		public int PrimaryAdminId { get { return _primaryAdminId; } }

		private readonly int _secondaryAdminId;
		public int SecondaryAdminId { get { return _secondaryAdminId; } }

		private readonly LockStatus _lockStatus;
		public LockStatus LockStatus { get { return _lockStatus; } }

		private readonly bool _restrictLimitedAccess;
		public bool RestrictLimitedAccess { get { return _restrictLimitedAccess; } }

		public SiteCollection(int id, string name, string url, System.Guid sharePointId, int rootId, int webAppId, int primaryAdminId, int secondaryAdminId, LockStatus lockStatus, bool restrictLimitedAccess)
		{
			_id = id;
			_name = name;
			_url = url;
			_sharePointId = sharePointId;
			_rootId = rootId;
			_webAppId = webAppId;
			_primaryAdminId = primaryAdminId;
			_secondaryAdminId = secondaryAdminId;
			_lockStatus = lockStatus;
			_restrictLimitedAccess = restrictLimitedAccess;
		}

		public static string ConvertToCsv(SiteCollection siteCollection)
		{
			// The GUID uses Guid.ToString's default format of 32 hex digits with hyphens, which
			// new Guid(string) accepts on the way back. LockStatus is stored as its integer value,
			// and the flag as "True" or "False".
			var arr = new[]
			{
				siteCollection.Id.ToString()
				,siteCollection.Name
				,siteCollection.Url
				,siteCollection.SharePointId.ToString()
				,siteCollection.RootId.ToString()
				,siteCollection.WebAppId.ToString()
				,siteCollection.PrimaryAdminId.ToString()
				,siteCollection.SecondaryAdminId.ToString()
				,((int)siteCollection.LockStatus).ToString()
				,siteCollection.RestrictLimitedAccess.ToString()
			};

			return CsvHelper.Join(arr);
		}

		public static SiteCollection ConvertFromCsv(string str)
		{
			// The 10 matches the array length written above, and columns are passed in the
			// constructor's argument order.
			var arr = CsvHelper.Split(str, 10);

			// new Guid throws FormatException on text that is not a GUID. The LockStatus cast
			// accepts any int without checking that it is a defined member.
			return new SiteCollection(
				int.Parse(arr[0])
				, arr[1]
				, arr[2]
				, new System.Guid(arr[3])
				, int.Parse(arr[4])
				, int.Parse(arr[5])
				, int.Parse(arr[6])
				, int.Parse(arr[7])
				, (LockStatus)int.Parse(arr[8])
				, bool.Parse(arr[9])
				);
		}
	}
}
