/*
 * Describes a principal with an integer id, name, AadId, email and two enum classifications,
 * serialized as a six-column CSV row with the enums stored as their integer values. Equality
 * compares all six fields, and the hash combines the same fields, so equal principals hash alike.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Common
{
    internal class TeamPrincipal
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _aadId;
        private readonly string _email;
        private readonly PrincipalType _type;
        private readonly WellKnownType _wellKnownType;
    
        public TeamPrincipal(int id, string name, string aadId, string email, PrincipalType type, WellKnownType wellKnownType)
        {
            _id = id;
            _name = name;
            _aadId = aadId;
            _email = email;
            _type = type;
            _wellKnownType = wellKnownType;
        }

        private static readonly string _header = CsvHelper.Join("\"Id\"", "\"Name\"", "\"AadId\"", "\"Email\"", "\"Type\"", "\"WellKnownType\"");

        public int Id => _id;
        public string Name => _name;
        public string AadId => _aadId;
        public string Email => _email;
        public PrincipalType Type => _type;
        public WellKnownType WellKnownType => _wellKnownType;

        /// <summary>
        /// Enums are written as numbers rather than names so ConvertFromCsv can cast them back
        /// after int.Parse; renumbering either enum would change the meaning of stored rows.
        /// </summary>
        public static string ConvertToCsv(TeamPrincipal target)
        {
            string[] records = new[] 
            {
                target.Id.ToString(),
                target.Name,
                target.AadId,
                target.Email,
                ((int)target.Type).ToString(),
                ((int)target.WellKnownType).ToString()
            };

            return CsvHelper.Join(records);
        }

        public static TeamPrincipal ConvertFromCsv(string csv)
        {
            // Field positions must match Header and ConvertToCsv. A non-numeric value in columns
            // 0, 4 or 5 makes int.Parse throw, while an unknown number is cast to the enum without
            // any check.
            string[] r = CsvHelper.Split(csv, 6);

            return new TeamPrincipal(id:      int.Parse(r[0]),
                                     name:    r[1],
                                     aadId:   r[2],
                                     email:   r[3],
                                     type:    (PrincipalType)int.Parse(r[4]),
                                     wellKnownType: (WellKnownType)int.Parse(r[5]));
        }

        public static string Header => _header;

        public override bool Equals(object obj)
        {
            // The pattern match also accepts derived types and rejects null, so null and unrelated
            // objects return false.
            if (!(obj is TeamPrincipal other))
            {
                return false;
            }

            // String fields use ordinal ==, so names or emails that differ only in case make two
            // principals unequal.
            return Id == other.Id
                   && Name == other.Name
                   && AadId == other.AadId
                   && Email == other.Email
                   && Type == other.Type
                   && WellKnownType == other.WellKnownType;
        }

        public override int GetHashCode()
        {
            int hashCode = 1304236799;
            hashCode = hashCode + Id.GetHashCode();
            // EqualityComparer<string>.Default returns 0 for a null string, so a null Name, AadId
            // or Email does not throw here.
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(AadId);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Email);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + WellKnownType.GetHashCode();
            return hashCode;
        }
    }
}
