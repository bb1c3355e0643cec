/*
 * Declares a reader that extracts a parameters container from a command.
 */
using Ellavan.Common.Messaging;

namespace Ellavan.O365.AzureActivityDataProvider.CoreTransport
{
	public interface ICommandParametersReader
	{
		CommandParametersContainer ReadCommandParameters(Command command);
	}
}
