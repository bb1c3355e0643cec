/*
 * Turns Win32 error codes into readable text and reads HRESULT values from exceptions.
 * GetErrorMessage asks FormatMessage for the system text and falls back to a bracketed code.
 * HResult reads the exception's HResult property by reflection, choosing a public or non-public
 * lookup by the runtime's major version.
 */
using System;
using System.Reflection;

namespace Ellavan.ADA.Common.Utils
{
    public static class ExceptionHelper
    {
        public static string GetErrorMessage(int errorCode)
        {
            string errorMessage = string.Empty;
            const int flags = NativeAPI.FORMAT_MESSAGE_ALLOCATE_BUFFER |
                              NativeAPI.FORMAT_MESSAGE_IGNORE_INSERTS |
                              NativeAPI.FORMAT_MESSAGE_FROM_SYSTEM;
            IntPtr source = new IntPtr(0);
            IntPtr arguments = IntPtr.Zero;
            // A zero return is FormatMessage's failure signal; the text then becomes, for code
            // 12345, "[Error: 12345]".
            if (NativeAPI.FormatMessage(flags, ref source, errorCode, 0, 
                                        ref errorMessage,
                                        NativeAPI.FORMAT_MESSAGE_MAX_WIDTH_MASK, 
                                        ref arguments) == 0)
            {
                errorMessage = String.Format("[Error: {0}]", errorCode);
            }

            return errorMessage;
        }

        public static int HResult(Exception e, int defaultValue = -1)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            int result = defaultValue;
            PropertyInfo property = null;

            // A major version of 4 selects a public instance lookup and any other version a
            // non-public one; if the chosen lookup finds no property, defaultValue is returned.
            if (Environment.Version.Major == 4)
            {
                property = (e.GetType().GetProperty(
                    "HResult", BindingFlags.Instance | BindingFlags.Public));
            }
            else
            {
                property = (e.GetType().GetProperty(
                    "HResult", BindingFlags.Instance | BindingFlags.NonPublic));
            }
            

            if (property != null)
                result = (int)property.GetValue(e, null);

            return result;
        }
    }
}
