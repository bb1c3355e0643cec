/*
 * Gets a text description of a server's operating system. GetDCOSVersion asks the directory for
 * the domain controller with the given name, using the shared connection factory. If that throws
 * for any reason, it calls GetOSVersion, which reads Win32_OperatingSystem over WMI on the same
 * machine. Exceptions from both lookups are traced rather than passed to the caller, so the worst
 * result is an empty string.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// Finds the operating system description of a server, first through the directory and then
    /// through WMI.
    /// </summary>
    public class OSVersionHelper
    {
        ///<exclude/>
        public static string GetDCOSVersion(string ComputerName)
        {
            string result = string.Empty;
            Trace.TraceInformation("OSVersionHelper.GetDCOSVersion for computer \"" + ComputerName + "\"");

            // Any failure of the directory lookup falls back to WMI. The result can still be empty
            // if that fails too.
            try
            {
                // The factory builds a DirectoryServer context for ComputerName. Any exception
                // from building that context, or from locating a domain controller with that name,
                // sends control to the WMI fallback below.
                result = DomainController.GetDomainController(
                    AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.DirectoryServer, ComputerName)).OSVersion;
            }
            catch (Exception ex)
            {
                // Only the exception message is traced here. The full exception is not kept.
                Trace.TraceWarning("OSVersionHelper.GetDCOSVersion: Exception raised: " + ex.Message + ". Trying backup method...");
                result = GetOSVersion(ComputerName);
            }
            Trace.TraceInformation("OSVersionHelper.GetDCOSVersion: " + result);

            return result;
        }

        /// <summary>
        /// Builds "Caption:ProductSuite:Version SPn" from WMI, leaving out empty parts. Errors are
        /// traced, never thrown, and give an empty string.
        /// </summary>
        private static string GetOSVersion(string ComputerName)
        {
            String strResult;
            String strServicePack = string.Empty;
            String strType = string.Empty;
            String strVersion = string.Empty;
            String strCaption = string.Empty;

            strResult = string.Empty;

            try
            {
                // For ComputerName "srv01", the scope path is \\srv01\root\CimV2.
                ManagementScope scope = AdConnectionFactoryCreator.Instance.ManagementConnectionFactory.GetManagementScope(@"\\" + ComputerName + @"\root\CimV2");
                // Connecting explicitly makes a connection failure throw at this point, where the
                // catch below handles it.
                scope.Connect();
                ObjectQuery query = new ObjectQuery("Select * From Win32_OperatingSystem");
                using (ManagementObjectSearcher managementObjectSearcher = AdConnectionFactoryCreator.Instance.ManagementConnectionFactory.GetManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject WmiObject in managementObjectSearcher.Get())
                    {
                        foreach (PropertyData Property in WmiObject.Properties)
                        {
                            // The third argument makes the name match ignore case.
                            if (string.Compare(Property.Name, "Caption", true) == 0)
                            {
                                // The 'as' cast gives null when the value is not a string, and the
                                // IsNullOrEmpty checks below treat null the same as empty.
                                strCaption = Property.Value as string;
                            }
                            else if (string.Compare(Property.Name, "Version", true) == 0)
                            {
                                strVersion = Property.Value as string;
                            }
                            else if (string.Compare(Property.Name, "ServicePackMajorVersion", true) == 0)
                            {
                                // Convert.ToString turns a numeric value into its decimal digits
                                // and turns null into an empty string.
                                strServicePack = Convert.ToString(Property.Value);
                            }
                            else if (string.Compare(Property.Name, "OSProductSuite", true) == 0)
                            {
                                strType = Convert.ToString(Property.Value);
                            }
                        }
                        // Stops at the first operating system object that has a caption. Without a
                        // caption, the other values collected are discarded.
                        if (!string.IsNullOrEmpty(strCaption))
                        {
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(strCaption))
                    {
                        // Suppose Caption is "Windows Server", OSProductSuite is 272, Version is
                        // "6.3.9600" and the service pack is 0. The result is "Windows
                        // Server:272:6.3.9600 SP0". A service pack of 0 is still appended, because
                        // "0" is not empty.
                        strResult = strCaption;
                        if (!string.IsNullOrEmpty(strType))
                        {
                            strResult = strResult + ":" + strType;
                        }
                        if (!string.IsNullOrEmpty(strVersion))
                        {
                            strResult = strResult + ":" + strVersion;
                        }
                        if (!string.IsNullOrEmpty(strServicePack))
                        {
                            strResult = strResult + " SP" + strServicePack;
                        }
                    }
                    else
                    {
                        strResult = String.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                // If the exception came after the result was built, for example while the searcher
                // was being disposed, the partial result is returned. Otherwise the result is
                // empty.
                return string.IsNullOrEmpty(strResult) ? string.Empty : strResult;
            }
            return strResult;
        }
    }

}
