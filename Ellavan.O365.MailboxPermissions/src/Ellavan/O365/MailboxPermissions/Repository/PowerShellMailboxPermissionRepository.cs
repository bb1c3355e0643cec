/*
 * Reads the permissions on one mailbox through PowerShell. The injected creator builds a command
 * for the identity, and the command is executed. The parser then turns the returned PowerShell
 * objects into MailboxPermission models. Invalid identities fail before any command runs.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.MailboxPermissions.Models;
using Ellavan.O365.MailboxPermissions.Parsers;
using Ellavan.O365.MailboxPermissions.PowerShell.Commands;
using PSObject = System.Management.Automation.PSObject;

namespace Ellavan.O365.MailboxPermissions.Repository
{
    public class PowerShellMailboxPermissionRepository : IMailboxPermissionRepository
    {
        private readonly IMailboxPermissionCommandCreator _creator;
        private readonly IMailboxPermissionParser _parser;

        public PowerShellMailboxPermissionRepository(IMailboxPermissionCommandCreator creator, IMailboxPermissionParser parser)
        {
            _creator = creator;
            _parser = parser;
        }
        
        public IEnumerable<MailboxPermission> GetPermissions(string identity)
        {
            // Whitespace-only identities are rejected here too, not just null or empty ones.
            if (string.IsNullOrWhiteSpace(identity))
            {
                throw new ArgumentException("Identity cannot be null or empty", nameof(identity));
            }

            var powerShellObjects = _creator.CreateCommand(identity).Execute();

            // A null or empty result short-circuits to an empty array. The parser then never
            // receives empty input, and callers never get null back.
            if (powerShellObjects is null || powerShellObjects.Count == 0)
            {
                return Array.Empty<MailboxPermission>();
            }

            return _parser.Parse(powerShellObjects);
        }
    }
}
