/*
 * Gets a persistent unique identifier for a computer by opening its remote HKLM registry and
 * reading a stored value. If the value is absent, it takes the id from the computer registry
 * service's entry with the same name, or a new GUID when there is no entry. It then writes the id
 * back so later calls read the same value. Failures are caught and logged both to trace and to the
 * event log, and they yield an identity whose id is null or empty, which IsValid reports as not
 * valid.
 */
using System;
using System.Management;
using EventLog = Ellavan.UAVR.Common.EventLog;
using System.Security;
using UAVR;
using Microsoft.Win32;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;
using Ellavan.UAVR.Common.Helpers;


namespace UAVRServer.ManagedObjectManagement.ComputerIdentification
{
    public class RegistryIdentityProvider : IComputerIdentityProvider
    {
        private readonly EventLog.ILogWriter eventLog;

        public RegistryIdentityProvider(EventLog.ILogWriter logWriter)
        {
            this.eventLog = logWriter;
        }

        private static string GetRegKey(bool sourceWMI)
        {
            if (sourceWMI)
            {
                return "regKeyWMI";
            }
            return "regKeyCustom";
        }

        /// <summary>
        /// The address becomes the identity's original name; the id from the registry lookup may be
        /// null or empty.
        /// </summary>
        public ComputerIdentity Identify(string managedObject, string itemValue, string computerAddress)
        {
            string uniqVal = Identify_Internal(managedObject, itemValue, computerAddress);

            return new ComputerIdentity(computerAddress, uniqVal);
        }

        private string Identify_Internal(string mo, string itemValue, string computerAddress)
        {
            string rez = string.Empty;

            try
            {
                using (var baseKey = GetBaseKeyWithAdmx(computerAddress))
                {
                    // CreateSubKey opens the subkey or creates it, so a computer visited for the
                    // first time does not fail on a missing key.
                    using (var uavrServerKey = baseKey.CreateSubKey(GetRegKey(false)))
                    {
                        rez = (string)uavrServerKey.GetValue("computerUniqId");

                        if (rez != null && !string.IsNullOrEmpty(rez))
                            return rez;

                        // Reached only when nothing was stored: the id already known to the
                        // computer registry is reused so both sources agree, otherwise a fresh
                        // GUID is minted.
                        Ellavan.UAVR.Common.Helpers.IServiceFactory.Instance.GetService<IComputerRegistry>(out var computerRegistry);
                        IComputer c = computerRegistry.GetComputerByName(computerAddress);

                        if (c == null)
                            rez = Guid.NewGuid().ToString();
                        else
                            rez = c.ComputerUniqId;

                        // Persisting the id makes later calls return it from the registry instead
                        // of generating another one.
                        uavrServerKey.SetValue("computerUniqId", rez);
                    }
                }
            }          
            catch (SecurityException x)
            {
                // Permission failures get their own event text, separate from the generic failure
                // logged for other exceptions.
                LogNoPermissions(mo, itemValue, computerAddress, x);
            }
            catch (UnauthorizedAccessException x)
            {
                LogNoPermissions(mo, itemValue, computerAddress, x);
            }
            catch (Exception x)
            {
                LogIdentifyFailure(mo, itemValue, computerAddress, x);
            }

            // Returns whatever rez held when an exception hit: empty if connecting failed, null if
            // no value was stored and the later lookup failed.
            return rez;
        }

        private void LogIdentifyFailure(string mo, string itemValue, string computerAddress, Exception x)
        {
            TraceService.ConfigurationLogger.Error(string.Format("Unique identifier has not been identified on '{0}' by registry", computerAddress), x);

            this.eventLog.AppendRecord(EventLog.EventsHelper.GetCommonErrorEvent(mo, itemValue, computerAddress, StringResources.ComputerCannotBeIdentify));
        }

        private void LogNoPermissions(string mo, string itemValue, string computerAddress, Exception x)
        {
            TraceService.ConfigurationLogger.Error(string.Format("Unique identifier has not been identified on '{0}' by registry", computerAddress), x);

            this.eventLog.AppendRecord(EventLog.EventsHelper.GetCommonErrorEvent(mo, itemValue, computerAddress, StringResources.ComputerCannotBeIdentifyNoPermissions));
        }

        private static RegistryKey GetBaseKeyWithAdmx(string machineName)
        {
            return GetBaseKeyWithAdmx_Internal(machineName);
        }

        private static RegistryKey GetBaseKeyWithAdmx_Internal(string machineName)
        {
            return connectTobaseRegistryKey(machineName);
        }

        /// <summary>
        /// Logs a connection failure and rethrows, so Identify_Internal also catches it and records
        /// an event; the caller disposes the returned key.
        /// </summary>
        private static RegistryKey connectTobaseRegistryKey(string x)
        {
            RegistryKey baseKey = null;
            try
            {
                baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, x);
            }
            catch (Exception e)
            {
                TraceService.ConfigurationLogger.Error(string.Format("Failed to connect to base registry key on {0}", x), e);
                throw;
            }
            return baseKey;
        }
    }
}
