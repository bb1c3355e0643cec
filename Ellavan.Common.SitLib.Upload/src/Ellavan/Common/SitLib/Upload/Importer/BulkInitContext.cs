/*
 * Identifies an import target by SQL server name and database name, both required to be non-null
 * by the public constructor. Equality and hashing compare the names ordinally and ignore case, so
 * contexts that differ only in letter case are equal and share a dictionary key. Serialization
 * writes and reads the two names under fixed keys.
 */
using System;
using System.Text;

using System.Runtime.Serialization;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	[Serializable]
	public class BulkInitContext : ISerializable
	{
		private readonly string sqlServerName;
		private readonly string databaseName;
		public BulkInitContext(string sqlServerName, string databaseName)
		{
			if (databaseName == null)
			{
				// The database name is checked first, so when both names are null the exception
				// names databaseName.
				throw new ArgumentNullException("databaseName", string.Empty);
			}
			if (sqlServerName == null)
			{
				throw new ArgumentNullException("sqlServerName", string.Empty);
			}
			this.databaseName = databaseName;
			this.sqlServerName = sqlServerName;
		}

		/// <summary>
		/// Deserialization skips the constructor's null checks. The keys read here must match the
		/// ones GetObjectData writes.
		/// </summary>
		protected BulkInitContext(SerializationInfo info, StreamingContext context)
		{
			this.sqlServerName = info.GetString("sqlServerName");
			this.databaseName = info.GetString("databaseName");
		}

		public string DatabaseName
		{
			get
			{
				return this.databaseName;
			}
		}

		public string SqlServerName
		{
			get
			{
				return this.sqlServerName;
			}
		}

		public override string ToString()
		{
			return "Sql server name: " + this.SqlServerName + ", Database name: " + this.DatabaseName;
		}


		protected bool Equals(BulkInitContext other)
		{
			return StringComparer.OrdinalIgnoreCase.Equals(sqlServerName, other.sqlServerName)
				&& StringComparer.OrdinalIgnoreCase.Equals(databaseName, other.databaseName);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The exact runtime type must match, so a subclass instance never equals a base
			// instance, even with the same names.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((BulkInitContext)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// XOR of the two case-insensitive hashes: swapping the server and database names
				// gives the same hash, but Equals still tells the two contexts apart.
				return StringComparer.OrdinalIgnoreCase.GetHashCode(sqlServerName) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(databaseName);
			}
		}

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("sqlServerName", this.SqlServerName);
			info.AddValue("databaseName", this.DatabaseName);
		}

		#endregion
	}
}
