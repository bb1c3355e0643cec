/*
 * Opens a host and closes it within a given timeout; it is also disposable.
 */
using System;

namespace Ellavan.Spa.Common.Core
{
	public interface IServiceHost : IDisposable
	{
		void Open();
		void Close(TimeSpan timeout);
	}
}
