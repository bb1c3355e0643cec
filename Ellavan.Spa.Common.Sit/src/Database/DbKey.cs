/*
 * Holds a case-insensitive key for a database on a server: both names are lowercased once in the
 * constructor, so Equals and GetHashCode can compare the stored strings directly. Equals(object)
 * rejects null and other runtime types, including subclasses, before handing off to the typed
 * Equals.
 */
using System;
using System.Text;

namespace Ellavan.Spa.Common.Sit.Database
{
    [Serializable]
    internal class DbKey
    {
        readonly string serverName;
        readonly string dbName;

        public DbKey( string serverName, string dbName )
        {
            // Lowercasing here is what makes "SRV1"/"Db" and "srv1"/"db" equal keys with equal
            // hashes; a null name throws at this point.
            this.serverName = serverName.ToLower();
            this.dbName = dbName.ToLower();
        }

        public string ServerName
        {
            get { return serverName; }
        }

        public string DbName
        {
            get { return dbName; }
        }

        public override string ToString()
        {
            return new StringBuilder( "ServerName: " ).Append( "{" ).Append( ServerName ).Append( "}" )
                .Append( ", DbName: " ).Append( "{" ).Append( DbName ).Append( "}" ).ToString();
        }

        public override bool Equals( object obj )
        {
            if (obj == null)
            {
                return false;
            }

            if ((( object )this) == obj)
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals( ( DbKey )obj );
        }

        public bool Equals( DbKey other )
        {
            if (other == null)
            {
                return false;
            }

            if ((( object )this) == other)
            {
                return true;
            }

            return (ServerName.CompareTo(other.ServerName) == 0) && (DbName.CompareTo(other.DbName) == 0);
        }

        public override int GetHashCode()
        {
            // Multiplying the server hash by 397 before the XOR means swapped pairs such as
            // ("a","b") and ("b","a") usually hash differently, unlike a plain XOR.
            return (ServerName.GetHashCode() * 397) ^ DbName.GetHashCode();
        }

    }
}
