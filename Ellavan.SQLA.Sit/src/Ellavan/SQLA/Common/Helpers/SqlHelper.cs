// Written from its callers in the collect jobs (RoleStore, PermissionsImporter, the loaders): the
// column readers of Ellavan.SQLA.Common.Helpers used by the SQL Server state-in-time collector were
// lost; this namespace's other helpers are in Ellavan.SQLA.Common.
using System;
using System.Data;
using System.Globalization;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace Ellavan.SQLA.Common.Helpers
{
    internal static class SqlHelper
    {
        /// <summary>
        /// The value of the named column as T; a NULL column gives default(T) (null for reference
        /// and nullable types). Values of another type are converted (invariant culture).
        /// </summary>
        public static T GetValue<T>(IDataRecord record, string name)
        {
            object value = record[name];
            if (value == null || value is DBNull)
                return default(T);
            if (value is T)
                return (T)value;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)Enum.ToObject(target, value);
            return (T)System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        /// <summary>The extension form of GetValue, as the loaders call it on their reader.</summary>
        public static T GetValue<T>(this IDataReader reader, string name)
        {
            return GetValue<T>((IDataRecord)reader, name);
        }

        /// <summary>The value of the column at the ordinal, as GetValue by name gives it.</summary>
        public static T GetValue<T>(this IDataReader reader, int ordinal)
        {
            return GetValue<T>((IDataRecord)reader, reader.GetName(ordinal));
        }

        /// <summary>
        /// A binary SID as uppercase hex with no separators (SoapHexBinary), the form the importer
        /// compares SIDs in; null stays null.
        /// </summary>
        public static string Convert(this byte[] sid)
        {
            return sid == null ? null : new SoapHexBinary(sid).ToString();
        }
    }
}
