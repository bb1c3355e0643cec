/*
 * Reads one integer from WMI on a remote computer with the given credentials. The scope path and
 * query come from resource strings, and the property named by another resource string is read from
 * each returned object, with the last one winning. Every failure is traced and swallowed, so the
 * caller gets 0 when nothing was read.
 */
using System;
using System.Diagnostics;
using System.Management;

internal sealed class RemoteWmiReader
{
    public static int ReadRemoteWmiInt(string userName, string password, string computerName)
    {
        int result = 0;
        try
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Username = userName;
            options.Password = password;

            ManagementScope scope = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.ManagementConnectionFactory.GetManagementScope(ResourceStrings.GetString(-1403001643) + computerName + ResourceStrings.GetString(-1403074651), options);
            scope.Connect();

            ObjectQuery query = new ObjectQuery(ResourceStrings.GetString(-1403074637));
            using (ManagementObjectSearcher searcher = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.ManagementConnectionFactory.GetManagementObjectSearcher(scope, query))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    // Convert.ToInt16 throws OverflowException for values outside the short range;
                    // the catch below then returns whatever result held before, 0 for the first
                    // object.
                    result = Convert.ToInt16(item[ResourceStrings.GetString(-1403074712)]);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ResourceStrings.GetString(-1403002115), ex.ToString());
        }
        return result;
    }
}
