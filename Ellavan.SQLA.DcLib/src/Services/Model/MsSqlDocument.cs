/*
 * Service model document that copies the instance, names, nullable ids, timestamp and timestamp
 * range from a document query.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.SQLA.DcLib.Core;

namespace Ellavan.SQLA.DcLib.Services.Model
{
	[DataContract]
	public class MsSqlDocument : Document
	{
		/// <summary>
		/// The query's timestamp goes to the base constructor; every other value is copied here
		/// once and cannot change afterwards.
		/// </summary>
		public MsSqlDocument(VelleNoSqlDocumentQuery doc) : base(doc.TimeStamp)
		{
			Instance = doc.Instance;
			Database = doc.Database;
			Schema = doc.Schema;
			Table = doc.Table;
			DatabaseId = doc.DatabaseId;
			SchemaId = doc.SchemaId;
			TableId = doc.TableId;
			TimeStampRange = doc.TimeStampRange;
		}

		public string Instance { get; }
		public string Database { get; }
		public string Schema { get; }
		public string Table { get; }
		public int? DatabaseId { get; }
		public int? SchemaId { get; }
		public int? TableId { get; }
		public TimeSpan TimeStampRange { get; }
	}
}
