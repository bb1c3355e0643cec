/*
 * Ties bulk mode to an object's lifetime: the constructor calls InitBulk with the initializer at
 * once, and Dispose calls DeinitBulk with the stored deinitializer, so a using block brackets the
 * work. If InitBulk throws, construction fails and Dispose is never reached.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Database.Bulk
{
	internal class AutoBulkInitiator : IDisposable
	{
		private readonly Action deinitializer;

		private readonly IBulkInitiator bulkInitiator;

		public AutoBulkInitiator(IBulkInitiator bulkInitiator, Action initializer, Action deinitializer)
		{
			this.bulkInitiator = Throw.IfNullElseReturn(bulkInitiator, "\u0005\u2659톕㛾\u18d9箓䴉탻稏滨驔둦殑礚듣\ud7d0칋壩緎㺒䞘\u2aec䜰㴪넧");
			this.deinitializer = Throw.IfNullElseReturn(deinitializer, "\u0005\u2659톕㛾\u18d9箓䴉탻稏沶키\ud7ca좞䅒ቪ႒㐥㩺㗘\ud870久怇蝏");
			bulkInitiator.InitBulk(initializer);
		}

		public void Dispose()
		{
			bulkInitiator.DeinitBulk(deinitializer);
		}
	}
}
