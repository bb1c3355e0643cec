/*
 * Answers every command with a response that carries a null node and false, whatever the command
 * or cancellation state.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Messaging;
using System.Threading;

internal sealed class NullDataCommandHandler : CommandHandler
{
	protected override DataResponse CreateResponseCore(Command command, CancellationToken cancellationToken)
	{
		return new DataResponse((IACNode)null, false);
	}
}
