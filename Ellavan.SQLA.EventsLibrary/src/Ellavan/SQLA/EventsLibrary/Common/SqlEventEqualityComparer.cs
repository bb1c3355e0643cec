/*
 * Defines SQL event equality as a field-by-field match: event ID, error, state, database ID and
 * permissions must be exactly equal, and the login, NT login, server, host, application, object
 * and parent names and the operation tag must match under invariant-culture, case-insensitive
 * comparison. GetHashCode combines those same fields, so events this comparer calls equal hash
 * alike and can share one dictionary key.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.EventsLibrary.Common
{
    public class SqlEventEqualityComparer : EqualityComparer<SqlEvent>
	{
        private readonly StringComparer _strCmpr = StringComparer.InvariantCultureIgnoreCase;

        public SqlEventEqualityComparer()
		{
		}

		public override bool Equals(SqlEvent x, SqlEvent y)
		{
			// Two nulls are equal; a null and a non-null are not.
			if (x == null && y == null)
				return true;

			if (x == null || y == null)
				return false;

			if (x.EventId != y.EventId) return false;
			if (!StrCmpr(x.LoginName, y.LoginName)) return false;
			if (!StrCmpr(x.NtLoginName, y.NtLoginName)) return false;
			if (!StrCmpr(x.ServerName, y.ServerName)) return false;
			if (!StrCmpr(x.HostName, y.HostName)) return false;
			if (x.Error != y.Error) return false;
			if (x.State != y.State) return false;
			if (!StrCmpr(x.ApplicationName, y.ApplicationName)) return false;
			if (x.DatabaseID != y.DatabaseID) return false;
			if (!StrCmpr(x.ObjectName, y.ObjectName)) return false;
			if (!StrCmpr(x.ParentName, y.ParentName)) return false;
			if (x.Permissions != y.Permissions) return false;
			if (!StrCmpr(x.OperationTag, y.OperationTag)) return false;

			return true;
		}

		public override int GetHashCode(SqlEvent obj)
		{
			if (obj == null)
				return 0;

			// XOR ignores field order and cancels equal values, e.g. Error 5 and State 5
			// contribute 0 together; this causes only collisions, never wrong equality.
			int hash =
				  obj.EventId
				^ StrHashCode(obj.LoginName)
				^ StrHashCode(obj.NtLoginName)
				^ StrHashCode(obj.ServerName)
				^ StrHashCode(obj.HostName)
				^ obj.Error
				^ obj.State
				^ StrHashCode(obj.ApplicationName)
				^ obj.DatabaseID
				^ StrHashCode(obj.ObjectName)
				^ StrHashCode(obj.ParentName)
				^ obj.Permissions.GetHashCode()
				^ StrHashCode(obj.OperationTag)
				;

			return hash;
		}



		bool StrCmpr(string x, string y)
		{
			return _strCmpr.Equals(x, y);
		}

		int StrHashCode(string x)
		{
			// Null and empty both hash to 0, although Equals treats null and "" as different; a
			// shared hash is allowed for unequal values.
			if (string.IsNullOrEmpty(x))
				return 0;

			return _strCmpr.GetHashCode(x);
		}
	}
}
