using System;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	/// <summary>
	/// Item-level problems are raised through ImportErrorEvent with the item name and severity.
	/// </summary>
	public interface IImport
	{
		void Import();

		event ImportErrorEventHandler ImportErrorEvent;
	}

	public enum SeverityLevel
	{
		Warning,
		Error,
		// The historical session handler's name for Error: both mark the item failed.
		Critical = Error
	}

	public delegate void ImportErrorEventHandler(object sender, string mpItemName, SeverityLevel severity, Exception ex);
}
