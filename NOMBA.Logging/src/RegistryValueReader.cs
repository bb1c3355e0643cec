/*
 * Reads named values from a fixed NOMBA key under HKEY_LOCAL_MACHINE as a string or an int. It
 * returns the caller's default when the value is missing or the read fails.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

public static class RegistryValueReader
{
    public static string ReadRegistryString(string valueName, string defaultValue)
    {
        try
        {
            object value = ReadRegistryValue(valueName);
            // A missing value yields null. A non-string value makes the cast throw, and the catch
            // returns the default.
            if (value != null)
                return (string)value;
        }
        catch (Exception exc)
        {
            Trace.TraceError("Failed to load a value from the registry. Error occurred:{0}", exc.ToString());
        }

        return defaultValue;
    }
    public static int ReadRegistryInt(string valueName, int defaultValue)
    {
        try
        {
            object value = ReadRegistryValue(valueName);
            if (value != null)
                return Convert.ToInt32(value);
        }
        catch (Exception exc)
        {
            Trace.TraceError("Failed to load a value from the registry. Error occurred:{0}", exc.ToString());
        }

        return defaultValue;
    }

    private static object ReadRegistryValue(string valueName)
    {
        RegistryKey key = null;
        // An 8-byte pointer means a 64-bit process, which reads the WOW6432Node path explicitly.
        if (!(IntPtr.Size == 8))
        {
            key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Ellavan\\NOMBA");
        }
        else
        {
            key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Ellavan\\NOMBA");
        }

        // If the subkey is absent, key is null and this throws. Both callers catch that and return
        // their default.
        return key.GetValue(valueName);
    }
}
