/*
 * Implements IAddumper by forwarding each call to its own ADDumperClass instance while an
 * impersonation context from ImpersonatorSingleton is active. Every public method goes through
 * Impersonate, which opens the context, runs the call and disposes the context when the call
 * returns or throws. Results and out values are gathered in local variables inside the lambda and
 * copied to the caller once the context has closed.
 */
using System;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.ADA.Common
{
    public class AddumperImpersonated : IAddumper
    {
        private readonly string _user;
        private readonly System.Security.SecureString _password;
        private readonly bool _windowsAuthentication;
        /// <summary>
        /// Each wrapper instance owns its own ADDumperClass, and every call on this wrapper reaches
        /// that same instance.
        /// </summary>
        private readonly ADDumperClass _ADDumperClass = new ADDumperClass();

        public AddumperImpersonated(string user, System.Security.SecureString password, bool windowsAuthentication = true)
        {
            _user = user;
            _password = password;
            _windowsAuthentication = windowsAuthentication;

        }

        public void GetAuditStatus(string dcName, out bool adAuditingEnabled, out bool accountAuditingEnabled, out bool logonAuditingEnabled)
        {
            // A C# lambda cannot capture out parameters, so the values are received into these
            // locals and assigned to the out parameters after Impersonate returns.
            bool adAE = false, aaE = false, laE = false;
            Impersonate(() => _ADDumperClass.GetAuditStatus(dcName, out adAE, out aaE, out laE));
            adAuditingEnabled = adAE;
            accountAuditingEnabled = aaE;
            logonAuditingEnabled = laE;
        }

        public void GetEventLogStatistics(string dcName, out int oldestRecordDate, out int oldestEventId, out int newestRecordDate, out int newestEventId, out bool eventLogFull)
        {
            var ord = 0;
            var oi = 0;
            var nrd = 0;
            var ni = 0;
            var elf = false;
            Impersonate(() => _ADDumperClass.GetEventLogStatistics(dcName, out ord, out oi, out nrd, out ni, out elf));
            oldestRecordDate = ord;
            oldestEventId = oi;
            newestRecordDate = nrd;
            newestEventId = ni;
            eventLogFull = elf;
        }

        

        public Int32 RollbackRemoveOperation2(String objectDn, String containerDn, String serverName)
        {

            // Initialised because a captured local must be definitely assigned before it is
            // returned; the lambda overwrites it with the real result.
            Int32 result = 0;
            Impersonate(() => result = _ADDumperClass.RollbackRemoveOperation2(objectDn, containerDn, serverName));
            return result;
        }

        public Int32 RollbackRemoveOperationForSharedFolder2(String objectDn, String containerDn, String uncName, String serverName)
        {
            Int32 result = 0;
            Impersonate(() => result = _ADDumperClass.RollbackRemoveOperationForSharedFolder2(objectDn, containerDn, uncName, serverName));
            return result;
        }

        public void SaveADDumpStartingFromDC(string domainDC, string domainDN, string domainCn, string omitPath, string filename, string errLog)
        {
            Impersonate(() => _ADDumperClass.SaveADDumpStartingFromDC(domainDC, domainDN, domainCn, omitPath, filename, errLog));

        }

        public void SaveADDump(string domainDN, string domainCn, string omitPath, string filename, string errLog)
        {
            Impersonate(() => _ADDumperClass.SaveADDump(domainDN, domainCn, omitPath, filename, errLog));
        }


        /// <summary>
        /// The using block disposes the impersonation context even when the action throws, so the
        /// exception reaches the caller only after the context is closed.
        /// </summary>
        private static void Impersonate(Action a)
        {
            using (ImpersonatorSingleton.Instance.ImpersonateContext())
            {
                a();
            }
        }



    }


}
