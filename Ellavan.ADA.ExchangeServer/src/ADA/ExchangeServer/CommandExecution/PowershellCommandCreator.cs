#region

using System.Collections.Generic;
using Ellavan.Common.Powershell;

#endregion

namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    /// <summary>
    ///     Provides methods for convenient creation of PowershellCommad object
    /// </summary>
    public class PowershellCommandCreator
    {
        /// <summary>
        ///     Creates a command on the given connection.
        /// </summary>
        /// <param name="commandText">The command text.</param>
        /// <param name="parameters">The parameters collection.</param>
        public static IPowershellCommand CreateCommand(IPowershellConnection connection, string commandText,
            Dictionary<string, object> parameters)
        {
            // Parameters are added in dictionary enumeration order; a null or empty dictionary
            // yields a command with only its text.
            IPowershellCommand command = connection.CreateCommand();

            command.CommandText = commandText;

            if (parameters != null)
            {
                if (parameters.Count > 0)
                {
                    foreach (KeyValuePair<string, object> pair in parameters)
                    {
                        command.Parameters.Add(new PowershellCommandParameter(pair.Key, pair.Value));
                    }
                }
            }

            return command;
        }
    }
}
