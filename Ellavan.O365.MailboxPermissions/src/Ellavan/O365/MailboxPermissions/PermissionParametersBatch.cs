/*
 * Holds the three result lists of one mailbox batch: send-as identities, SIDs taken from security
 * descriptors, and send-on-behalf principals. The getters expose the live lists, which callers
 * fill with AddRange.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using System.Collections.Generic;
using System.Security.Principal;

namespace Ellavan.O365.MailboxPermissions
{
	public class PermissionParametersBatch
	{
		List<string> _sendAsList = new List<string>();

		readonly List<SecurityIdentifier> _sidList = new List<SecurityIdentifier>();

		readonly List<SecurityPrincipal> _sendOnBehalfList = new List<SecurityPrincipal>();

		public List<string> SendAsList => _sendAsList;

		public List<SecurityIdentifier> SidList => _sidList;

		public List<SecurityPrincipal> SendOnBehalfList => _sendOnBehalfList;
	}
}
