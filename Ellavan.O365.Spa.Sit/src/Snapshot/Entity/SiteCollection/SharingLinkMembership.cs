/*
 * Links one principal id to one sharing link id, together with an InvitedBy id. It converts these
 * three values to and from a three-column CSV row whose order is set by Header.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    public class SharingLinkMembership
    {
        readonly int _linkId; // {SharingLinkId}
        /// <summary>
        /// The column tag is {Id}, not a name matching PrincipalId, so the header text differs from
        /// the property name.
        /// </summary>
        readonly int _principalId; // {Id}
        readonly int _invitedBy; // {InvitedBy}

        public SharingLinkMembership(
            int linkId,
            int principalId,
            int invitedBy)
        {
            _linkId = linkId;
            _principalId = principalId;
            _invitedBy = invitedBy;
        }

        static readonly string _header =
            CsvHelper.Join(new[] { @"{SharingLinkId}", @"{Id}", @"{InvitedBy}" });

        public int LinkId
        {
            get
            {
                return _linkId;
            }
        }

        public int PrincipalId
        {
            get
            {
                return _principalId;
            }
        }

        public int InvitedBy
        {
            get
            {
                return _invitedBy;
            }
        }

        /// <summary>
        /// Writes LinkId, PrincipalId and InvitedBy as plain integers in _header order. A null
        /// target throws NullReferenceException.
        /// </summary>
        public static string ConvertToCsv(SharingLinkMembership target)
        {
            int item;
            string[] csvFields = new string[3];
            csvFields[0] = (item = target.LinkId).ToString();
            csvFields[1] = (item = target.PrincipalId).ToString();
            csvFields[2] = (item = target.InvitedBy).ToString();

            return CsvHelper.Join(csvFields);
        }

        /// <summary>
        /// Reads the same three positions. int.Parse throws on a non-numeric or out-of-range field,
        /// so a bad row never yields an object.
        /// </summary>
        public static SharingLinkMembership ConvertFromCsv(string csv)
        {
            var csvFields = CsvHelper.Split(csv, 3);
            int linkId = int.Parse(csvFields[0]);
            int principalId = int.Parse(csvFields[1]);
            int invitedBy = int.Parse(csvFields[2]);

            return new SharingLinkMembership(linkId, principalId, invitedBy);
        }

        public static string Header
        {
            get { return _header; }
        }
    }
}
