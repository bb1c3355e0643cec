using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Native;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.Workflow.Common
{
    public class ImpersonatedHandler : IChangeHandler
    {
        private readonly IChangeHandler internalHandler;
        private readonly string userName;
        private readonly SecureString password;
        private readonly string errorMessage;

        public ImpersonatedHandler(IChangeHandler internalHandler, string userName, SecureString password, string errorMessage)
        {
            this.internalHandler = internalHandler;
            this.userName = userName;
            this.password = password;
            this.errorMessage = errorMessage;
        }

        public void Process(IEnumerable<IChange> changes)
        {
            string[] splittedDomainUser = null;
            Impersonator impersonator = null;

            try
            {
                // " CORP\svc " trims and splits into CORP and svc. "svc" gives one part and
                // "CORP\" gives an empty user part, and both throw FormatException.
                splittedDomainUser = this.userName.Trim().Split('\\');
                if (splittedDomainUser.Length != 2
                    || String.IsNullOrEmpty(splittedDomainUser[0])
                    || String.IsNullOrEmpty(splittedDomainUser[1]))
                {
                    //wrong username
                    throw new FormatException();
                }

                Trace.TraceInformation("Impersonation: login as " + splittedDomainUser[0] + @"\" + splittedDomainUser[1]);
                impersonator = new Impersonator(splittedDomainUser[0], splittedDomainUser[1], this.password.SecureStringToString(), NativeApi.LogonType.LOGON32_LOGON_INTERACTIVE);
                impersonator.Impersonate();
            }
            catch
            {
                string error = string.Format(this.errorMessage, Ellavan.ADA.Common.Resources.EllavanLoggingRecords.BadUserNameFormat);
                Trace.TraceError(error);
                throw new Exception(error);
            }

            this.internalHandler.Process(changes);

            try
            {
                if (impersonator != null)
                {
                    impersonator.Dispose();
                    impersonator = null; // NOSONAR
                }
            }
            catch (Exception ex)
            {
                this.OnCloseImpersonatorException(ex);
            }
        }

        /// <summary>
        /// The trace gets the full exception text including the stack, while the thrown Exception
        /// carries only the message.
        /// </summary>
        private void OnCloseImpersonatorException(Exception ex)
        {
            string error = string.Format(this.errorMessage, ex.ToString());
            Trace.TraceError(error);
            throw new Exception(string.Format(this.errorMessage, ex.Message));
        }
    }
}
