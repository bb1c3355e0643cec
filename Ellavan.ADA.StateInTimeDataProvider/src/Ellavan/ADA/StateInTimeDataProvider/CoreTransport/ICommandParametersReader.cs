using Ellavan.Common.Messaging;

namespace Ellavan.ADA.StateInTimeDataProvider.CoreTransport
{
    /// <summary>
    /// Read parameters of command.
    /// </summary>
    public interface ICommandParametersReader
    {
        /// <summary>
        /// Parameters of command
        /// </summary>
        /// <param name="command">Command from core.</param>
        CommandParametersContainer ReadCommandParameters(Command command);
    }
}
