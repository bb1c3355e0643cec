/*
 * Identifies a bulk import target by its SQL server name and database name. Both names must be
 * non-null when the object is constructed. They are compared case-insensitively for both equality
 * and hashing, and serialized under the keys "SQLServerName" and "DatabaseName". As a result, two
 * contexts that differ only in letter case count as equal and hash alike.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.SitLib.Upload.Importer
{
    [Serializable]
    public class BulkInitContext : ISerializable
    {

        private readonly string mSqlServerName;
        private readonly string mDatabaseName;

        public BulkInitContext(string sqlServerName, string databaseName)
        {
            // Both names are checked for null before either field is assigned. Empty strings are
            // accepted.
            if( databaseName == null )
                throw new ArgumentNullException( "databaseName", string.Empty );
            if( sqlServerName == null )
                throw new ArgumentNullException( "sqlServerName", string.Empty );

            this.mDatabaseName = databaseName;
            this.mSqlServerName = sqlServerName;
            
        }

        /// <summary>
        /// This is the serialization constructor, and its key strings must match the keys written
        /// in GetObjectData.
        /// </summary>
        protected BulkInitContext( SerializationInfo info, StreamingContext context )
        {
            this.mSqlServerName = (string)info.GetString( "SQLServerName" );
            this.mDatabaseName = info.GetString("DatabaseName" );
        }

        public string DatabaseName
        {
            get { return this.mDatabaseName; }
        }

        public string SqlServerName
        {
            get { return this.mSqlServerName; }
        }

        public override string ToString()
        {
            return "[" + this.SqlServerName + " " + this.DatabaseName;
        }

        /// <summary>
        /// The comparison is ordinal and ignores case, so "Srv" and "SRV" match.
        /// </summary>
        protected bool Equals( BulkInitContext other )
        {
            return StringComparer.OrdinalIgnoreCase.Equals( this.mSqlServerName, other.mSqlServerName ) &&
                   StringComparer.OrdinalIgnoreCase.Equals( this.mDatabaseName, other.mDatabaseName );
        }

        public override bool Equals( object obj )
        {
            if( obj == null )
                return false;
            if( ReferenceEquals( this, obj ) )
                return true;
            // The types must match exactly, so a derived instance never equals a base instance
            // even when the names match.
            if( obj.GetType() != GetType() )
                return false;
            return Equals( (BulkInitContext)obj );
        }

        public override int GetHashCode()
        {
            // The hash uses the same case-insensitive comparer as Equals, so contexts that are
            // equal get equal hashes.
            return StringComparer.OrdinalIgnoreCase.GetHashCode( this.mSqlServerName ) ^
                    StringComparer.OrdinalIgnoreCase.GetHashCode( this.mDatabaseName );
        }

        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "SQLServerName", this.SqlServerName );
            info.AddValue( "DatabaseName", this.DatabaseName );
        }
    }
}
