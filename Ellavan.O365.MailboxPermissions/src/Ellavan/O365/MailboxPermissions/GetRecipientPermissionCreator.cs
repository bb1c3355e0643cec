using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer.CommandExecution;
using Ellavan.Common.Powershell;

namespace Ellavan.O365.MailboxPermissions
{
    /// <summary>
    /// Implements the IRangeCommandCreator interface to create a command 
    /// that gets recipient permissions for a given identity or a list of identities.
    /// </summary>
    public class GetRecipientPermissionCreator : IRangeCommandCreator
    {
        /// <summary>
        /// Identities are copied on construction, so later changes to the caller's sequence do not
        /// affect the commands produced.
        /// </summary>
        private readonly List<string> _identityList;
        /// <summary>
        /// Index of the next identity to emit; it only moves forward, so each instance yields each
        /// identity once and cannot be rewound.
        /// </summary>
        private int _processedIndex = 0;

        /// <summary>  
        /// Initializes a new instance of the <see cref="GetRecipientPermissionCreator"/> class  
        /// with a single identity.  
        /// </summary>  
        /// <param name="identity">The identity to get recipient permissions for.</param>  
        public GetRecipientPermissionCreator(string identity)
        {
            _identityList = new List<string> { identity };
        }

        /// <summary>  
        /// Initializes a new instance of the <see cref="GetRecipientPermissionCreator"/> class  
        /// with a list of identities.  
        /// </summary>  
        /// <param name="identityList">The list of identities to get recipient permissions for.</param>  
        public GetRecipientPermissionCreator(IEnumerable<string> identityList)
        {
            _identityList = new List<string>(identityList);
        }

        public IPowershellCommand CreateCommand(IPowershellConnection connection, string identity)
        {
            var result = connection.CreateCommand();
            result.CommandText = "Get-RecipientPermission";
            result.Parameters.Add(new PowershellCommandParameter("Identity", identity));

            return result;
        }

        /// <summary>
        /// Yields one command per identity in list order and returns false once all are used; with
        /// an empty list the first call returns false.
        /// </summary>
        public bool TryGetNextCommand(IPowershellConnection connection, out IPowershellCommand command)
        {
            if (IsEnabled())
            {
                // Post-increment reads the current identity before advancing, e.g. with two
                // identities calls return the items at 0 and 1, then false.
                command = CreateCommand(connection, _identityList[_processedIndex++]);
                return true;
            }

            command = null;
            return false;
        }

        private bool IsEnabled()
        {
            return _processedIndex < _identityList.Count;
        }
    }
}
