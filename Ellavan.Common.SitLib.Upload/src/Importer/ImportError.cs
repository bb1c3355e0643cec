// Written from its caller (153 ImportErrorMapper): the class was lost from this assembly.
using System;

namespace Ellavan.Common.SitLib.Upload.Importer
{
	/// <summary>
	/// An import failure turned into the text shown to the user, with the exception behind it.
	/// </summary>
	public class ImportError
	{
		public ImportError(string message, Exception exception)
		{
			Message = message;
			Exception = exception;
		}

		public string Message { get; private set; }

		public Exception Exception { get; private set; }
	}
}
