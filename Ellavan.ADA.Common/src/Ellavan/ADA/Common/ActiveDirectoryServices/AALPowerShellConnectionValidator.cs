/*
 * Implements IConnectionObjectValidator by calling ExchangeAuditChecker.TestExchangeConnection and
 * turning any exception into a traced false result.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Properties;
using System;
using System.Security;
using System.Diagnostics;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public class AALPowerShellConnectionValidator : IConnectionObjectValidator
    {
        public bool ValidateConnection(string serverFQDN, string userName, SecureString userPwd, out bool completelyValid)
        {
            return ValidatePowerShellConnetion(serverFQDN, userName, userPwd, out completelyValid);
        }

        private bool ValidatePowerShellConnetion(string serverFQDN, string userName, SecureString userPwd, out bool isInAttributeAuditList)
        {
            Exception error = null;
            bool isValid = false;
            // Assigned first because the out parameter must be set on every path, including the
            // catch.
            isInAttributeAuditList = true;
            try
            {
                bool result = ExchangeAuditChecker.TestExchangeConnection(serverFQDN, userName, userPwd, out isInAttributeAuditList);
                isValid = result;
            }
            catch (Exception ex)
            {
                error = ex;
                // The exception is traced with the server name rather than rethrown, so the
                // connection manager moves on to its next server.
                Trace.TraceError(Properties.Resources.FailedToValidateExchange2010AAL, serverFQDN, error);
            }
            return isValid;
        }
    }
}
