/*
 * Resolves a DomainController for a server through the connection factory's directory context, and
 * passes credentials only when a user name is given. Each attempt has a 120-second timeout, and
 * timeouts are retried for up to three attempts in total.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Security;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.Configurations
{
	public static class DomainControllerUtils
	{
		public static DomainController GetDomainController(string serverName, string userName = null, SecureString userPassword = null)
		{
			const int retriesCount = 3;
			DomainController result = null;
			for (int i = 0; i < retriesCount; i++)
			{
				try
				{
					if (String.IsNullOrEmpty(userName))
						result = TimeoutExecutionPolicy.Execute(() => DomainController.GetDomainController(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.DirectoryServer, serverName)), new TimeSpan(0, 0, 120));
					else
						result = TimeoutExecutionPolicy.Execute(() => DomainController.GetDomainController(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.DirectoryServer, serverName, userName, userPassword)), new TimeSpan(0, 0, 120));
				}
				catch (TimeoutException ex)
				{
					System.Diagnostics.Trace.TraceWarning(QAR.D_DomainControllerUtils_CannotConnectToADTimeout, serverName, i, ex.Message);
					// Only timeouts are retried: the third timeout is rethrown to the caller, and
					// any other exception leaves on the first attempt.
					if (i == retriesCount - 1) throw;
					continue;
				}

				// A successful attempt ends the loop, so the result comes from the first attempt
				// that did not time out.
				break;
			}

			return result;
		}
	}
}
