/*
 * Immutable record of one site-collection object (id, URL, name, parent id, SPO id, type and
 * unique-permission flag) that converts to and from a single CSV line. ConvertToCsv writes the
 * seven values in the same order as Header, and ConvertFromCsv reads them back by position, so
 * Header, the writer and the reader must change together.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using System;
using System.Text;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    internal class SpoObject
    {
        #region Fields

        private readonly int _id;
        private readonly string _url;
        private readonly string _name;
        private readonly int _parentId;
        private readonly string _spoId;
        private readonly SpoObjectType _type;
        private readonly bool _hasUniquePermissions;

        /// <summary>
        /// Built once and shared by all instances; its column order is the field order that
        /// ConvertToCsv writes and ConvertFromCsv expects.
        /// </summary>
        private static readonly string _header = CsvHelper.Join("Id", "Url", "Name", "ParentId", "SpoId", "Type", "HasUniquePermissions");

        #endregion // Fields

        #region Constructor

        public SpoObject(int id, string url, string name, int parentId, string spoId, SpoObjectType type, bool hasUniquePermissions)
        {
            _id = id;
            _url = url;
            _name = name;
            _parentId = parentId;
            _type = type;
            _hasUniquePermissions = hasUniquePermissions;
            _spoId = spoId;
        }

        #endregion // Constructor

        #region Properties

        public int Id
        {
            get { return _id; }
        }

        public string Url
        {
            get { return _url; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int ParentId
        {
            get { return _parentId; }
        }

        /// <summary>
        /// Returns the constructor's spoId value; in the CSV line and in ToString this value
        /// appears under the name SpoId.
        /// </summary>
        public string SharePointOnlineId
        {
            get { return _spoId; }
        }

        public SpoObjectType Type
        {
            get { return _type; }
        }

        public bool HasUniquePermissions
        {
            get { return _hasUniquePermissions; }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// The builder already holds "Id", so the first Append completes that pair; the result is a
        /// readable list of Name="value" pairs such as Id="5", Url="…", and is not the CSV form.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("Id");

            string message = stringBuilder.Append("=\"").Append(Id).Append("\", ")
                .Append("Url=\"").Append(Url).Append("\", ")
                .Append("Name=\"").Append(Name).Append("\", ")
                .Append("ParentId=\"").Append(ParentId).Append("\", ")
                .Append("SpoId=\"").Append(SharePointOnlineId).Append("\", ")
                .Append("Type=\"").Append(Type).Append("\", ")
                .Append("HasUniquePermissions=\"").Append(HasUniquePermissions).Append("\", ")
                .ToString();

            return message;
        }

        /// <summary>
        /// Type is written as its integer value rather than its name, and HasUniquePermissions as
        /// "True" or "False" from bool.ToString, which bool.Parse in ConvertFromCsv reads back.
        /// </summary>
        public static string ConvertToCsv(SpoObject entry)
        {
            string result = CsvHelper.Join(entry.Id.ToString(), entry.Url, entry.Name, entry.ParentId.ToString(), entry.SharePointOnlineId, ((int)entry.Type).ToString(), entry.HasUniquePermissions.ToString());
            return result;
        }

        /// <summary>
        /// Values are read by position 0 to 6 in Header order; int.Parse throws a FormatException
        /// on non-numeric Id, ParentId or Type text, and the enum cast accepts any integer,
        /// including one with no named SpoObjectType member.
        /// </summary>
        public static SpoObject ConvertFromCsv(string csvEntry)
        {
            string[] buff = CsvHelper.Split(csvEntry, 7);
            SpoObject result = new SpoObject(int.Parse(buff[0]), buff[1], buff[2], int.Parse(buff[3]), buff[4], (SpoObjectType)int.Parse(buff[5]), bool.Parse(buff[6]));

            return result;
        }

        #endregion // Methods

        #region Static Properties

        public static string Header
        {
            get { return _header; }
        }

        #endregion // Static Properties
    }
}
