/*
 * Holds one sharing-link record as immutable ids, flags, a link type and two optional expiration
 * times, and converts it to and from a 13-column CSV row. ConvertToCsv and ConvertFromCsv reverse
 * each other by position, and both rely on the column order fixed in Header. ToString gives a
 * labelled text form that no method here parses back. The CSV form writes the type as its integer
 * value and writes empty text for a missing expiration, while ToString writes the enum member name
 * and current-culture date text.
 */
using System;
using System.Text;

using Ellavan.Spa.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    /// <summary>
    /// Nothing changes an instance after construction, so the same object gives the same ToString
    /// and CSV text every time.
    /// </summary>
    public class SharingLink
    {
        readonly int _id; // {$}
        readonly int _levelId; // {LevelId}
        readonly int _objectId; // {ObjectId}
        readonly int _sharePointGroupId; // {SharePointGroupId}
        readonly int _claimPrincipalId; // {ClaimPrincipalId}
        readonly int _creatorPrincipalId; // {CreatorPrincipalId}
        readonly bool _isActive; // {IsActive}
        readonly bool _isDeleted; // {IsDeleted}
        readonly bool _isDefault; // {IsDefault}
        readonly bool _hasLinkClaim; // {HasLinkClaim}
        readonly SharingLinkType _type; // {Type}
        readonly DateTime? _expirationDateTime; // {ExpirationDateTime}
        /// <summary>
        /// This field has no trailing tag, but it is still the thirteenth column: it goes under the
        /// {ExpirationModifiedDateTime} token and at CSV index 12.
        /// </summary>
        readonly DateTime? _expirationModifiedDateTime;

        /// <summary>
        /// Built once for the type. The token order here is the column order, so index n in
        /// ConvertToCsv's array and in ConvertFromCsv's split must hold the field named by the nth
        /// token. Adding a column means changing this list, both converters and the count 13 in
        /// each.
        /// </summary>
        static readonly string _header =
            CsvHelper.Join(new[]
            {
                @"{$}", @"{LevelId}", @"{ObjectId}", @"{SharePointGroupId}", @"{ClaimPrincipalId}",
                @"{CreatorPrincipalId}", @"{IsActive}", @"{IsDeleted}", @"{IsDefault}", @"{HasLinkClaim}",
                @"{Type}", @"{ExpirationDateTime}", @"{ExpirationModifiedDateTime}"
            });

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public int LevelId
        {
            get
            {
                return _levelId;
            }
        }

        public int ObjectId
        {
            get
            {
                return _objectId;
            }
        }

        public int SharePointGroupId
        {
            get
            {
                return _sharePointGroupId;
            }
        }

        public int ClaimPrincipalId
        {
            get
            {
                return _claimPrincipalId;
            }
        }

        public int CreatorPrincipalId
        {
            get
            {
                return _creatorPrincipalId;
            }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
        }

        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
        }

        public bool HasLinkClaim
        {
            get
            {
                return _hasLinkClaim;
            }
        }

        public SharingLinkType Type
        {
            get
            {
                return _type;
            }
        }

        public DateTime? ExpirationDateTime
        {
            get
            {
                return _expirationDateTime;
            }
        }

        public DateTime? ExpirationModifiedDateTime
        {
            get
            {
                return _expirationModifiedDateTime;
            }
        }

        /// <summary>
        /// Stores every argument unchecked: negative ids, a past expiration or an undefined
        /// SharingLinkType value are all kept as given.
        /// </summary>
        public SharingLink(
            int id,
            int levelId,
            int objectId,
            int sharePointGroupId,
            int claimPrincipalId,
            int creatorPrincipalId,
            bool isActive,
            bool isDeleted,
            bool isDefault,
            bool hasLinkClaim,
            SharingLinkType type,
            DateTime? expirationDateTime,
            DateTime? expirationModifiedDateTime)
        {
            _objectId = objectId;
            _id = id;
            _levelId = levelId;
            _sharePointGroupId = sharePointGroupId;
            _claimPrincipalId = claimPrincipalId;
            _creatorPrincipalId = creatorPrincipalId;
            _isActive = isActive;
            _isDeleted = isDeleted;
            _isDefault = isDefault;
            _hasLinkClaim = hasLinkClaim;
            _type = type;
            _expirationDateTime = expirationDateTime;
            _expirationModifiedDateTime = expirationModifiedDateTime;
        }

        /// <summary>
        /// Writes each field as its tag, then its value in braces, then a semicolon, for example
        /// {$}{5};{LevelId}{3};. Bools come out as True or False and Type as the member name. A
        /// null expiration goes through Append(object) and appends nothing, giving
        /// {ExpirationDateTime}{};.
        /// </summary>
        public override string ToString()
        {
            return
                new StringBuilder(@"{$}").Append('{').Append(Id).Append(@"};")
                    .Append(@"{LevelId}").Append('{').Append(LevelId).Append(@"};")
                    .Append(@"{ObjectId}").Append('{').Append(ObjectId).Append(@"};")
                    .Append(@"{SharePointGroupId}").Append('{').Append(SharePointGroupId).Append(@"};")
                    .Append(@"{ClaimPrincipalId}").Append('{').Append(ClaimPrincipalId).Append(@"};")
                    .Append(@"{CreatorPrincipalId}").Append('{').Append(CreatorPrincipalId).Append(@"};")
                    .Append(@"{IsActive}").Append('{').Append(IsActive).Append(@"};")
                    .Append(@"{IsDeleted}").Append('{').Append(IsDeleted).Append(@"};")
                    .Append(@"{IsDefault}").Append('{').Append(IsDefault).Append(@"};")
                    .Append(@"{HasLinkClaim}").Append('{').Append(HasLinkClaim).Append(@"};")
                    .Append(@"{Type}").Append('{').Append(Type).Append(@"};")
                    .Append(@"{ExpirationDateTime}").Append('{').Append(ExpirationDateTime).Append(@"};")
                    .Append(@"{ExpirationModifiedDateTime}").Append('{').Append(ExpirationModifiedDateTime).Append(@"};")
                    .ToString();
        }

        /// <summary>
        /// Fills the 13 fields in Header order and joins them. target is read directly, so a null
        /// target throws NullReferenceException.
        /// </summary>
        public static string ConvertToCsv(SharingLink target)
        {
            int value;
            string[] csvFields = new string[13];
            csvFields[0] = (value = target.Id).ToString();
            csvFields[1] = (value = target.LevelId).ToString();
            csvFields[2] = (value = target.ObjectId).ToString();
            csvFields[3] = (value = target.SharePointGroupId).ToString();
            csvFields[4] = (value = target.ClaimPrincipalId).ToString();
            csvFields[5] = (value = target.CreatorPrincipalId).ToString();
            csvFields[6] = target.IsActive.ToString();
            csvFields[7] = target.IsDeleted.ToString();
            csvFields[8] = target.IsDefault.ToString();
            csvFields[9] = target.HasLinkClaim.ToString();
            // Stores the type by number, which ConvertFromCsv casts back. Renaming a
            // SharingLinkType member leaves existing rows readable, but giving a member a
            // different number changes what those rows mean.
            csvFields[10] = ((int)target.Type).ToString();
            // A missing expiration becomes an empty field, which ConvertFromCsv maps back to null.
            // A present expiration goes through DateTimeHelper's universal-time string so that the
            // read side can use the matching conversion.
            csvFields[11] = target.ExpirationDateTime.HasValue ?
                DateTimeHelper.ConvertToUniversalTimeZoneString(target.ExpirationDateTime.Value) : string.Empty;
            csvFields[12] = target.ExpirationModifiedDateTime.HasValue ?
                DateTimeHelper.ConvertToUniversalTimeZoneString(target.ExpirationModifiedDateTime.Value) : string.Empty;
            return CsvHelper.Join(csvFields);
        }

        /// <summary>
        /// Splits the row into 13 fields and parses them by position. int.Parse throws
        /// FormatException or OverflowException on a bad number. bool.Parse throws unless the field
        /// is true or false in any letter case. In either case no object is returned.
        /// </summary>
        public static SharingLink ConvertFromCsv(string csv)
        {
            var csvFields = CsvHelper.Split(csv, 13);
            int id = int.Parse(csvFields[0]);
            int levelId = int.Parse(csvFields[1]);
            int objectId = int.Parse(csvFields[2]);
            int sharePointGroupId = int.Parse(csvFields[3]);
            int claimPrincipalId = int.Parse(csvFields[4]);
            int creatorPrincipalId = int.Parse(csvFields[5]);
            bool isActive = bool.Parse(csvFields[6]);
            bool isDeleted = bool.Parse(csvFields[7]);
            bool isDefault = bool.Parse(csvFields[8]);
            bool hasLinkClaim = bool.Parse(csvFields[9]);
            // The cast does not check that the number is a defined member: a field holding 99
            // yields (SharingLinkType)99 without error.
            var type = (SharingLinkType)int.Parse(csvFields[10]);
            // Only an exactly empty field means null. A field holding spaces is passed on to
            // ConvertFromUniversalTimeZoneString.
            DateTime? expirationDateTime = (csvFields[11] == string.Empty) ?
                (DateTime?)null : DateTimeHelper.ConvertFromUniversalTimeZoneString(csvFields[11]);
            DateTime? expirationModifiedDateTime = (csvFields[12] == string.Empty) ?
                (DateTime?)null : DateTimeHelper.ConvertFromUniversalTimeZoneString(csvFields[12]);
            return new SharingLink(id, levelId, objectId, sharePointGroupId,
                claimPrincipalId, creatorPrincipalId, isActive, isDeleted,
                isDefault, hasLinkClaim, type, expirationDateTime, expirationModifiedDateTime);
        }

        /// <summary>
        /// Returns the string built once in _header, whose columns line up with ConvertToCsv's
        /// output.
        /// </summary>
        public static string Header
        {
            get { return _header; }
        }
    }
}
