/*
 * Immutable principal record of nine fields that converts to and from a nine-column CSV row in
 * Header order and compares by value. Equals and GetHashCode both use every field, so two
 * instances read from identical rows are equal and hash alike, which lets them serve as dictionary
 * or set keys.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common
{
    using System.Collections.Generic;
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;
    using Ellavan.Spa.Common;
    
    internal class Principal
    {
        /// <summary>
        /// This order is the column order both converters use; a new field has to be added here, in
        /// both converters, and in Equals and GetHashCode to keep them consistent.
        /// </summary>
        private static readonly string _header = CsvHelper.Join(nameof(Id), nameof(Name), nameof(AadId), nameof(Email), nameof(RoleTemplateId), nameof(IsDynamicGroup), nameof(IsOffice365Group), nameof(Type), nameof(WellKnownType));

        private readonly int _id;
        private readonly string _name;
        private readonly string _aadId;
        private readonly string _email;
        private readonly string _roleTemplateId;
        private readonly bool _isDynamicGroup;
        private readonly bool _isOffice365Group;
        private readonly PrincipalType _principalType;
        private readonly WellKnownType _wellKnownType;

        public Principal(int id, string name, string aadId, string email, string roleTemplateId, bool isDynamicGroup, bool isOffice365Group, PrincipalType principalType, WellKnownType wellKnownType)
        {
            this._id = id;
            this._name = name;
            this._aadId = aadId;
            this._email = email;
            this._roleTemplateId = roleTemplateId;
            this._isDynamicGroup = isDynamicGroup;
            this._isOffice365Group = isOffice365Group;
            this._principalType = principalType;
            this._wellKnownType = wellKnownType;
        }

        public int Id { get { return this._id; } }
        public string Name { get { return this._name; } }
        public string AadId { get { return this._aadId; } }
        public string Email { get { return this._email; } }
        public string RoleTemplateId { get { return this._roleTemplateId; } }
        public bool IsDynamicGroup { get { return this._isDynamicGroup; } }
        public bool IsOffice365Group { get { return this._isOffice365Group; } }
        public PrincipalType Type { get { return this._principalType; } }
        public WellKnownType WellKnownType { get { return this._wellKnownType; } }

        public static string ConvertToCsv(Principal obj)
        {
            var result = string.Empty;
            {
                var temp = new string[9];
                temp[0] = obj.Id.ToString();
                temp[1] = obj.Name;
                temp[2] = obj.AadId;
                temp[3] = obj.Email;
                temp[4] = obj.RoleTemplateId;
                // bool.ToString writes "True" or "False", which bool.Parse reads back in
                // ConvertFromCsv.
                temp[5] = obj.IsDynamicGroup.ToString();
                temp[6] = obj.IsOffice365Group.ToString();
                // Both enums are stored as their int values, not names.
                temp[7] = ((int)obj.Type).ToString();
                temp[8] = ((int)obj.WellKnownType).ToString();

                result = CsvHelper.Join(temp);
            }

            return result;
        }

        public static Principal ConvertFromCsv(string csvRow)
        {
            var csvTemp = CsvHelper.Split(csvRow, 9);

            var column0 = csvTemp[0];
            var column1 = csvTemp[1];
            var column2 = csvTemp[2];
            var column3 = csvTemp[3];
            var column4 = csvTemp[4];
            var column5 = csvTemp[5];
            var column6 = csvTemp[6];
            var column7 = csvTemp[7];
            var column8 = csvTemp[8];

            // Each field is parsed from the column index ConvertToCsv wrote it to. The int values
            // are cast back to the enums without range checks, and a malformed number or boolean
            // makes the parse throw.
            var result = new Principal(int.Parse(column0), column1, column2, column3, column4, bool.Parse(column5), bool.Parse(column6), (PrincipalType)int.Parse(column7), (WellKnownType)int.Parse(column8));

            return result;
        }

        public static string Header { get { return _header; } }

        /// <summary>
        /// A null argument or an object of another type compares unequal; the strings are compared
        /// with ==, which is an ordinal, case-sensitive comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as Principal;

            if (item == null)
            {
                return false;
            }

            return _id == item._id
                && _name == item._name
                && _aadId == item._aadId
                && _email == item._email
                && _roleTemplateId == item._roleTemplateId
                && _isDynamicGroup == item._isDynamicGroup
                && _isOffice365Group == item._isOffice365Group
                && _principalType == item._principalType
                && _wellKnownType == item._wellKnownType;
        }

        public override int GetHashCode()
        {
            // Each field is folded in by multiplying the running value and adding the field's
            // hash, and the arithmetic is expected to wrap on overflow.
            var hashCode = 1304236799;
            
            hashCode = hashCode + _id.GetHashCode();
            // EqualityComparer<string>.Default returns a hash for null as well, so principals with
            // a null name, AadId, email or role template id still hash.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_aadId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_email);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_roleTemplateId);
            hashCode = hashCode * -1521134295 + _isDynamicGroup.GetHashCode();
            hashCode = hashCode * -1521134295 + _isOffice365Group.GetHashCode();
            hashCode = hashCode * -1521134295 + _principalType.GetHashCode();
            hashCode = hashCode * -1521134295 + _wellKnownType.GetHashCode();

            return hashCode;
        }
    }
}
