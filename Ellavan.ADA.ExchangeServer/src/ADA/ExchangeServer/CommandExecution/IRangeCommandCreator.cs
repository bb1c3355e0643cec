namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    using Ellavan.Common.Powershell;

    /// <summary>
    /// A creator object to allow create <see cref="PowershellConnection"/>
    /// </summary>
    /// <seealso cref="Ellavan.Common.Powershell.IPowershellCommand" />
    public interface IRangeCommandCreator
    {
        /// <summary>
        /// Tries to create a range command
        /// </summary>
        /// <param name="connection">The connection context wrapper to be used to create the range command.</param>
        /// <param name="command">The newly created range command object.</param>
        bool TryGetNextCommand(IPowershellConnection connection, out IPowershellCommand command);
    }
}
