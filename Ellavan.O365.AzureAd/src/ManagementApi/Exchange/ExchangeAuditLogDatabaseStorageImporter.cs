/*
 * Reads events one at a time from an XML file, drops those the shared filter rejects, strips the
 * tenant prefix from each kept event's object id and adds it to the storage. The storage is
 * committed once after the whole file is read; any exception rolls it back and is rethrown.
 */
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.ManagementApi.Exchange
{
	internal class ExchangeAuditLogDatabaseStorageImporter
	{
		/// <summary>
		/// Static, so the omit lists are loaded once for the type and shared by every import.
		/// </summary>
		private static readonly ExchangeAuditLogFilter _exchangeFilter = new ExchangeAuditLogFilter();

		public static void ImportFile(ExchangeAuditLogDatabaseStorage storage, string fileName)
		{
			try
			{
				using (XmlReader<MaapiExchangeEvent> reader = new XmlReader<MaapiExchangeEvent>(fileName))
				{
					MaapiExchangeEvent maapiExchangeEvent = null;
					// ReadEvent returning null marks the end of the file and ends the loop.
					do
					{
						MaapiExchangeEvent maapiExchangeEvent2 = reader.ReadEvent();
						maapiExchangeEvent = maapiExchangeEvent2;
						if (!ReferenceEquals(maapiExchangeEvent2, null))
						{
							if (!_exchangeFilter.Filter(maapiExchangeEvent2))
							{
								ExchangeAuditLogEventProcessor.Process(maapiExchangeEvent2);
								// This is the same object that was just processed, so the stored
								// event carries the rewritten ObjectId.
								storage.Add(maapiExchangeEvent);
							}
						}
					}
					while (maapiExchangeEvent != null);
				}
				storage.Commit();
			}
			catch
			{
				storage?.Rollback();
				throw;
			}
		}
	}
}
