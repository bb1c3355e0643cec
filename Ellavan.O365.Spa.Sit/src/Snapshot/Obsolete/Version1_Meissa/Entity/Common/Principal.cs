/*
 * Holds one principal as an immutable record: id, name, AAD id, role template id, a dynamic flag,
 * a principal type and a well-known type. It converts that record to a seven-field CSV line and
 * back. Both enums travel as their int values and the flag travels as bool text. ConvertFromCsv
 * reads the fields in the same order ConvertToCsv writes them, so the two must change together.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common
{
    internal class Principal
    {
        private readonly int _id;
        private readonly string _name;
        private readonly string _aadId;
        private readonly string _roleTemplateId;
        private readonly bool _isDynamic;
        private readonly PrincipalType _type;
        private readonly WellKnownType _wellKnownType;

        public Principal(int id, string name, string aadId, string roleTemplateId, bool isDynamic, PrincipalType type, WellKnownType wellKnownType)
        {
            this._id = id;
            this._name = name;
            this._aadId = aadId;
            this._roleTemplateId = roleTemplateId;
            this._isDynamic = isDynamic;
            this._type = type;
            this._wellKnownType = wellKnownType;
        }

        public int Id
        {
            get
            {
                return this._id;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public string AadId
        {
            get
            {
                return this._aadId;
            }
        }

        public string RoleTemplateId
        {
            get
            {
                return this._roleTemplateId;
            }
        }

        public bool IsDynamic
        {
            get
            {
                return this._isDynamic;
            }
        }

        public PrincipalType Type
        {
            get
            {
                return this._type;
            }
        }

        public WellKnownType WellKnownType
        {
            get
            {
                return this._wellKnownType;
            }
        }

        public static string ConvertToCsv(Principal principal)
        {
            // The bool becomes "True" or "False" and the enums become numbers. For example, a
            // dynamic principal with type 1 writes "True" and "1" in fields five and six.
            return CsvHelper.Join(
                principal.Id.ToString(),
                principal.Name,
                principal.AadId,
                principal.RoleTemplateId,
                principal.IsDynamic.ToString(),
                ((int)principal.Type).ToString(),
                ((int)principal.WellKnownType).ToString()
                );
        }

        public static Principal ConvertFromCsv(string str)
        {
            // bool.Parse accepts "True" or "False" in any letter case. The int-to-enum casts do no
            // range check, so a number with no named member still produces a value.
            var splitStrings = CsvHelper.Split(str, 7);

            return new Principal(
                int.Parse(splitStrings[0]),
                splitStrings[1],
                splitStrings[2],
                splitStrings[3],
                bool.Parse(splitStrings[4]),
                (PrincipalType)(int.Parse(splitStrings[5])),
                (WellKnownType)(int.Parse(splitStrings[6])));
        }
    }
}
