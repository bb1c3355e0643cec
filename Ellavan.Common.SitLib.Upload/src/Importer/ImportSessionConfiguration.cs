// Written from its callers (059, 126, 143, 147, 153 and CommonImport/IncrementalImport here): the
// class was lost from this assembly.
using System;
using Ellavan.Common.SitLib.Upload.DataBase;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	/// <summary>
	/// The session an import writes to: the monitoring plan, the product, the session time, whether it
	/// is the zero (latest) session, and the bulk sizes used while writing.
	/// </summary>
	public class ImportSessionConfiguration
	{
		private readonly SitImportOptions.BulkImportLimits bulkLimits = new SitImportOptions.BulkImportLimits();

		public bool IsZeroSession { get; set; }

		public int ProductCode { get; set; }

		public Guid MoniroringPlanId { get; set; }

		public string MonitoringPlanName { get; set; }

		public DateTime SessionDateTime { get; set; }

		/// <summary>
		/// Starts with the defaults of BulkImportLimits; callers set single limits on it.
		/// </summary>
		public SitImportOptions.BulkImportLimits BulkLimits
		{
			get { return bulkLimits; }
		}
	}
}
