/*
 * Declares an operation service: a disposable IService identified by an OperationKey that can be
 * reconfigured, forced to run, and raises message events.
 */
using System;

using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.Service;

namespace Ellavan.Common.Sit.OperationService
{
	public interface IOperationService : IService, IDisposable
	{
		event EventHandler<MessageEventArgs> OnMessageAvailable;

		OperationKey Key { get; }
		void SetConfiguration(ServiceConfiguration configuration);
		void Force();
	}
}
