/*
 * Holds one site collection record and converts it to and from an eleven-field CSV line through
 * CsvHelper. The record has a name, a URL, a Guid, the ids of its root, its WebAppId and two
 * administrators, a lock status and two sharing flags. ConvertToCsv and ConvertFromCsv pair field
 * positions one to one, so adding, removing or reordering a field means changing both methods and
 * the 11 passed to CsvHelper.Split.
 */
using System;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common
{
    internal class SiteCollection
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _url;
        private readonly Guid _sharePointId;
        private readonly int _rootId;
        private readonly int _webAppId;
        private readonly int _primaryAdminId;
        private readonly int _secondaryAdminId;
        private readonly LockStatus _lockStatus;
        private readonly bool _restrictLimitedAccess;
        private readonly bool _shareByLinkEnabled;

        public int Id => _id;

        public string Name => _name;

        public string Url => _url;

        public Guid SharePointId => _sharePointId;

        public int RootId => _rootId;

        public int WebAppId => _webAppId;

        public int PrimaryAdminId => _primaryAdminId;

        public int SecondaryAdminId => _secondaryAdminId;

        public LockStatus LockStatus => _lockStatus;

        public bool RestrictLimitedAccess => _restrictLimitedAccess;

        public bool ShareByLinkEnabled => _shareByLinkEnabled;

        public SiteCollection(int id, string name, string url, Guid sharePointId, int rootId,
            int webAppId, int primaryAdminId, int secondaryAdminId, LockStatus lockStatus,
            bool restrictLimitedAccess, bool shareByLinkEnabled)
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
            _shareByLinkEnabled = shareByLinkEnabled;
        }

        public static string ConvertToCsv(SiteCollection item)
        {
            // Ids are written as decimal integers, the Guid in its default hyphenated form,
            // LockStatus as its integer value and the two flags as True or False.
            string[] items =
            {
                item.Id.ToString(),
                item.Name,
                item.Url,
                item.SharePointId.ToString(),
                item.RootId.ToString(),
                item.WebAppId.ToString(),
                item.PrimaryAdminId.ToString(),
                item.SecondaryAdminId.ToString(),
                ((int) item.LockStatus).ToString(),
                item.RestrictLimitedAccess.ToString(),
                item.ShareByLinkEnabled.ToString()
            };
            return CsvHelper.Join(items);
        }

        public static SiteCollection ConvertFromCsv(string data)
        {
            // Index 3 goes through the Guid string constructor, which throws FormatException if
            // the text is not a valid Guid; indexes 4 to 7 hold the root, WebAppId, primary and
            // secondary administrator ids, in that order.
            string[] items = CsvHelper.Split(data, 11);
            // LockStatus at index 8 is cast from its integer with no check that it names a member.
            return new SiteCollection(
                int.Parse(items[0]),
                items[1],
                items[2],
                new Guid(items[3]),
                int.Parse(items[4]),
                int.Parse(items[5]),
                int.Parse(items[6]),
                int.Parse(items[7]),
                (LockStatus) int.Parse(items[8]),
                bool.Parse(items[9]),
                bool.Parse(items[10])
            );
        }
    }
}
