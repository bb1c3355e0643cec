/*
 * Declares one abstract operation that turns a request node into a response node.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Common.Messaging
{
	public abstract class MessageDispatcher 
	{
		public abstract IACNode DispatchRequest(IACNode request);

	}
}
