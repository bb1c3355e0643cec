/*
 * Holds an immutable principal of ten fields, converts it to and from a ten-column CSV row in the
 * column order of Header, and compares and hashes principals by value across all ten fields.
 */
using System;
using System.Collections.Generic;

using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;

using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Common
{
    class Principal
    {
        public Principal(int id, string name, string displayName, string aadId, string email, string roleTemplateId, bool isDynamicGroup, 
                         bool isOffice365Group, PrincipalType type, WellKnownType wellKnownType)
        {
            m_id             = id;
            m_name           = name;
            m_displayName    = displayName;
            m_aadId          = aadId;
            m_email          = email;
            m_isDynamicGroup = isDynamicGroup;
            m_isOffice365Group = isOffice365Group;
            m_type           = type;
            m_wellKnownType  = wellKnownType;

            m_roleTemplateId = roleTemplateId;
        }

        public int Id { get { return m_id; } }
        public string Name { get { return m_name; } }
        public string DisplayName { get { return m_displayName; } }
        public string AadId { get { return m_aadId; } }
        public string Email { get { return m_email; } }
        public string RoleTemplateId { get { return m_roleTemplateId; } }
        public bool IsDynamicGroup { get { return m_isDynamicGroup; } }
        public bool IsOffice365Group { get { return m_isOffice365Group; } }
        public PrincipalType Type { get { return m_type; } }
        public WellKnownType WellKnownType { get { return m_wellKnownType; } }

        /// <summary>
        /// The field order must match both Header and the indexes used in ConvertFromCsv. Booleans
        /// are written as "True" or "False", which bool.Parse reads back, and both enums are
        /// written as their int values.
        /// </summary>
        public static string ConvertToCsv(Principal principal)
        {
            return CsvHelper.Join(new string[]
            {
                principal.Id.ToString(),
                principal.Name,
                principal.DisplayName,
                principal.AadId,
                principal.Email,
                principal.RoleTemplateId,
                principal.IsDynamicGroup.ToString(), 
                principal.IsOffice365Group.ToString(),
                ((int)principal.Type).ToString(),
                ((int)principal.WellKnownType).ToString()
            });
        }

        public static Principal ConvertFromCsv(string csv)
        {
            // Index n here reads the column written at position n by ConvertToCsv, so reordering
            // one side without the other puts values into the wrong fields. For example, values[8]
            // is the int form of Type.
            string[] values = CsvHelper.Split(csv, 10);
            return new Principal
            (
                int.Parse(values[0]),
                values[1],
                values[2],
                values[3],
                values[4],
                values[5],
                bool.Parse(values[6]),
                bool.Parse(values[7]),
                (PrincipalType)int.Parse(values[8]),
                (WellKnownType)int.Parse(values[9])
            );
        }

        public static string Header { get { return m_header; } }

        /// <summary>
        /// Compares all ten fields by value, with strings compared by ordinal content through ==.
        /// Null, or any object that is not a Principal, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Principal other = obj as Principal;
            if(other != null)
            {
                return Id == other.Id && 
                       Name == other.Name && 
                       DisplayName == other.DisplayName && 
                       AadId == other.AadId && 
                       Email == other.Email && 
                       RoleTemplateId == other.RoleTemplateId && 
                       IsDynamicGroup == other.IsDynamicGroup && 
                       IsOffice365Group == other.IsOffice365Group && 
                       Type == other.Type && 
                       WellKnownType == other.WellKnownType;
            }

            return false;
        }

        /// <summary>
        /// Mixes the same ten fields that Equals compares, so equal principals always hash alike.
        /// Each step multiplies the running value and adds the next field's hash, and the products
        /// routinely overflow, which wraps in C#'s default unchecked context.
        /// EqualityComparer&lt;string&gt;.Default gives 0 for a null string, so a null field still
        /// hashes without throwing. Because every field is readonly, a principal's hash cannot
        /// change while it is stored in a set or dictionary.
        /// </summary>
        public override int GetHashCode()
        { 
            int hashCode = 1304236799;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DisplayName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AadId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Email);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RoleTemplateId);
            hashCode = hashCode * -1521134295 + IsDynamicGroup.GetHashCode();
            hashCode = hashCode * -1521134295 + IsOffice365Group.GetHashCode();
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            hashCode = hashCode * -1521134295 + WellKnownType.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// These column names follow the order that ConvertToCsv writes and ConvertFromCsv reads.
        /// </summary>
        private static readonly string m_header = CsvHelper.Join(new string[]
        {
            "Id",
            "Name",
            "DisplayName",
            "AadId",
            "Email",
            "RoleTemplateId",
            "IsDynamicGroup", 
            "IsOffice365Group",
            "Type", 
            "WellKnownType"
        });

        private readonly int m_id;
        private readonly string m_name;
        private readonly string m_displayName;
        private readonly string m_aadId;
        private readonly string m_email;
        private readonly string m_roleTemplateId;
        private readonly bool m_isDynamicGroup;
        private readonly bool m_isOffice365Group;
        private readonly PrincipalType m_type;
        private readonly WellKnownType m_wellKnownType;
    }
}
