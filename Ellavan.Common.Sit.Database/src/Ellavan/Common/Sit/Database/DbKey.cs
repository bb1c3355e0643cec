/*
 * Identifies a database by server and database name. Both names are lowercased at construction, so
 * equality and hashing ignore case.
 */
using System;

namespace Ellavan.Common.Sit.Database
{
    [Serializable]
    public class DbKey
    {
        private readonly string serverName;
        private readonly string dbName;

        public DbKey(string serverName, string dbName)
        {
            // A null name throws here when ToLower is called.
            this.serverName = serverName.ToLower();
            this.dbName = dbName.ToLower();
        }

        public string ServerName
        {
            get
            {
                return this.serverName;
            }
        }

        public string DbName
        {
            get
            {
                return this.dbName;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means a subclass instance never equals a DbKey, even with the
            // same names.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((DbKey)obj);
        }

        public bool Equals(DbKey other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return ServerName.CompareTo(other.ServerName) == 0 && this.DbName.CompareTo(other.DbName) == 0;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the server hash by 397 before the XOR makes the order of the names
                // matter, so ("a","b") and ("b","a") usually hash differently.
                return ServerName.GetHashCode() * 397 ^ this.DbName.GetHashCode();
            }
        }
    }
}
