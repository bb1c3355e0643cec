/*
 * Holds an immutable snapshot of one sharing link (its ids, four flags, a link type and two
 * optional expiry times) and converts it to and from a thirteen-field CSV line. ConvertToCsv fills
 * a fixed array by index, ConvertFromCsv reads the same indexes back, and Header lists the names
 * in that same order. A field that is added or moved must therefore be changed in all three
 * places. Optional times travel as empty fields, and every other field must parse. ToString gives
 * a name-value form for diagnostics only.
 */
using System;
using System.Text;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    public class SharingLink
    {
        private readonly int _id;
        private readonly int _levelId;
        private readonly int _objectId;
        private readonly int _sharePointGroupId;
        private readonly int _claimPrincipalId;
        private readonly int _creatorPrincipalId;
        private readonly bool _isActive;
        private readonly bool _isDeleted;
        private readonly bool _isDefault;
        private readonly bool _hasLinkClaim;
        private readonly SharingLinkType _type;
        private readonly DateTime? _expirationDateTime;
        private readonly DateTime? _expirationModifiedDateTime;

        /// <summary>
        /// Each argument is assigned to its field unchanged and none is validated, so any id value,
        /// including zero or a negative number, is accepted.
        /// </summary>
        public SharingLink(int id, int levelId, int objectId, int sharePointGroupId, int claimPrincipalId, int creatorPrincipalId,
            bool isActive,
            bool isDeleted, bool isDefault, bool hasLinkClaim, SharingLinkType type, DateTime? expirationDateTime, DateTime? expirationModifiedDateTime)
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

        public int Id => _id;
        public int LevelId => _levelId;
        public int ObjectId => _objectId;
        public int SharePointGroupId => _sharePointGroupId;
        public int ClaimPrincipalId => _claimPrincipalId;
        public int CreatorPrincipalId => _creatorPrincipalId;
        public bool IsActive => _isActive;
        public bool IsDeleted => _isDeleted;
        public bool IsDefault => _isDefault;
        public bool HasLinkClaim => _hasLinkClaim;
        public SharingLinkType Type => _type;
        public DateTime? ExpirationDateTime => _expirationDateTime;
        public DateTime? ExpirationModifiedDateTime => _expirationModifiedDateTime;

        public override string ToString()
        {
            // A null nullable time appends nothing, so a missing expiry prints as
            // "ExpirationDateTime: , ".
            return new StringBuilder(nameof(Id))
                .Append(": ")
                .Append(Id)
                .Append(", ")
                .Append(nameof(LevelId))
                .Append(": ")
                .Append(LevelId)
                .Append(", ")
                .Append(nameof(ObjectId))
                .Append(": ")
                .Append(ObjectId)
                .Append(", ")
                .Append(nameof(SharePointGroupId))
                .Append(": ")
                .Append(SharePointGroupId)
                .Append(", ")
                .Append(nameof(ClaimPrincipalId))
                .Append(": ")
                .Append(ClaimPrincipalId)
                .Append(", ")
                .Append(nameof(CreatorPrincipalId))
                .Append(": ")
                .Append(CreatorPrincipalId)
                .Append(", ")
                .Append(nameof(IsActive))
                .Append(": ")
                .Append(IsActive)
                .Append(", ")
                .Append(nameof(IsDeleted))
                .Append(": ")
                .Append(IsDeleted)
                .Append(", ")
                .Append(nameof(IsDefault))
                .Append(": ")
                .Append(IsDefault)
                .Append(", ")
                .Append(nameof(HasLinkClaim))
                .Append(": ")
                .Append(HasLinkClaim)
                .Append(", ")
                .Append(nameof(Type))
                .Append(": ")
                .Append(Type)
                .Append(", ")
                .Append(nameof(ExpirationDateTime))
                .Append(": ")
                .Append(ExpirationDateTime)
                .Append(", ")
                .Append(nameof(ExpirationModifiedDateTime))
                .Append(": ")
                .Append(ExpirationModifiedDateTime)
                .Append(", ")
                .ToString();
        }
        #region Csv
        public static string ConvertToCsv(SharingLink target)
        {
            // The array size must equal the number of fields and match the count passed to
            // CsvHelper.Split in ConvertFromCsv.
            var items = new string[13];

            items[0] = target.Id.ToString();
            items[1] = target.LevelId.ToString();
            items[2] = target.ObjectId.ToString();
            items[3] = target.SharePointGroupId.ToString();
            items[4] = target.ClaimPrincipalId.ToString();
            items[5] = target.CreatorPrincipalId.ToString();
            // bool.ToString writes "True" or "False", which bool.Parse in ConvertFromCsv reads
            // back.
            items[6] = target.IsActive.ToString();
            items[7] = target.IsDeleted.ToString();
            items[8] = target.IsDefault.ToString();
            items[9] = target.HasLinkClaim.ToString();
            // The link type is written as its integer value, so renumbering SharingLinkType
            // members would change how previously written lines are read.
            items[10] = ((int)target.Type).ToString();
            // A null time becomes an empty field, and a present one is written in the helper's
            // universal-time string form, which ConvertFromCsv reverses.
            items[11] = target.ExpirationDateTime == null ? string.Empty : DateTimeHelper.ConvertToUniversalTimeZoneString((DateTime)target.ExpirationDateTime);
            items[12] = target.ExpirationModifiedDateTime == null ? string.Empty : DateTimeHelper.ConvertToUniversalTimeZoneString((DateTime)target.ExpirationModifiedDateTime);

            return CsvHelper.Join(items);
        }

        public static SharingLink ConvertFromCsv(string csv)
        {
            // Fields are read by the same indexes ConvertToCsv wrote them to: for example, index
            // 10 holds the type number, and 11 and 12 hold the optional times.
            var fields = CsvHelper.Split(csv, 13);

            var id = int.Parse(fields[0]);
            var levelId = int.Parse(fields[1]);
            var objectId = int.Parse(fields[2]);
            var sharePointGroupId = int.Parse(fields[3]);
            var claimPrincipalId = int.Parse(fields[4]);
            var creatorPrincipalId = int.Parse(fields[5]);
            // bool.Parse accepts "True" and "False" in any letter case and throws on anything
            // else, including an empty field.
            var isActive = bool.Parse(fields[6]);
            var isDeleted = bool.Parse(fields[7]);
            var isDefault = bool.Parse(fields[8]);
            var hasLinkClaim = bool.Parse(fields[9]);
            // The integer is later cast to SharingLinkType without a range check, so a number with
            // no named member still yields a link.
            var type = int.Parse(fields[10]);
            // Only an exactly empty field means no time; whitespace or any other text is handed to
            // the helper to parse.
            var expirationDateTime = fields[11] == string.Empty ? null : (DateTime?)DateTimeHelper.ConvertFromUniversalTimeZoneString(fields[11]);
            var expirationModifiedDateTime = fields[12] == string.Empty ? null : (DateTime?)DateTimeHelper.ConvertFromUniversalTimeZoneString(fields[12]);

            return new SharingLink(id, levelId, objectId, sharePointGroupId, claimPrincipalId, creatorPrincipalId, isActive,
                isDeleted, isDefault, hasLinkClaim, (SharingLinkType)type, expirationDateTime, expirationModifiedDateTime);
        }

        /// <summary>
        /// Names are listed in the index order used by ConvertToCsv, so a header row lines up with
        /// the data rows beneath it.
        /// </summary>
        private static readonly string _header = CsvHelper.Join(new[]
        {
            nameof(Id),
            nameof(LevelId),
            nameof(ObjectId),
            nameof(SharePointGroupId),
            nameof(ClaimPrincipalId),
            nameof(CreatorPrincipalId),
            nameof(IsActive),
            nameof(IsDeleted),
            nameof(IsDefault),
            nameof(HasLinkClaim),
            nameof(Type),
            nameof(ExpirationDateTime),
            nameof(ExpirationModifiedDateTime)
        });

        public static string Header => _header;
        #endregion
    }
}
