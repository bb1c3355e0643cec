/*
 * Lists why an account check raised a warning: a domain connection, general account, logon as
 * batch job, local admin or account parsing issue. Members have implicit values 0 to 4 in declared
 * order.
 */
using System.Security;
using System.Security.Principal;
using System.ServiceProcess;

using Ellavan.Common;
using Ellavan.Common.Interfaces;
using Ellavan.Utilities;
using Ellavan.ADA.Common.WinAPI;
using Ellavan.ADA.Common.WinAPI.Unsafe.NativeMethods;
using Ellavan.ADA.Common.Protocols;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.Validation
{
	public enum AccountWarningReason
	{
        DomainConnectionIssue,
        AccountGeneralIssue,
        LogonAsBatchJobIssue,
        LocalAdminIssue,
        ParseAccountIssue
	}
}
