/*
 * Disposable bulk initiator that is handed init and deinit actions.
 */
using System;

namespace Ellavan.Common.SitLib.Upload
{
	public interface IBulkInitiator : IDisposable
	{
		void InitBulk(Action initBulkAction);
		void DeinitBulk(Action deinitBulkAction);
	}
}
