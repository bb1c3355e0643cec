/*
 * Opens a registry key under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER through the native
 * RegOpenKeyEx call. This lets the caller pass raw access flags, including the WOW64 flags that
 * choose the 32- or 64-bit view. The native handle is then wrapped in a managed RegistryKey using
 * reflection. The code reads the private hkey field of the hive key and calls the non-public
 * constructors of SafeRegistryHandle and RegistryKey, so it depends on those members existing with
 * these names and signatures. All the work happens in the constructor. Afterwards OpenedKey holds
 * the key on success; on failure it is null and ErrorCode and ErrorMessage describe the error.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;

namespace Ellavan.ADA.Common
{
    public class RegistryX64
    {
        #region Public Members - Public Enums, Accessors

        /// <summary>
        /// Access rights used when opening a registry key.
        /// </summary>
        [Flags]
        public enum ACCESS_REGISTRY
        {
            /// <summary>No access flag (Shared).</summary>
            None = 0,

            /// <summary>
            /// STANDARD_RIGHTS_REQUIRED
            /// </summary>
            STANDARD_RIGHTS_REQUIRED = 0x000F0000,

            /// <summary>
            /// READ_CONTROL
            /// </summary>
            READ_CONTROL = 0x00020000,

            /// <summary>
            /// SYNCHRONIZE
            /// </summary>
            SYNCHRONIZE = 0x00100000,

            /// <summary>
            /// STANDARD_RIGHTS_READ
            /// </summary>
            STANDARD_RIGHTS_READ = READ_CONTROL,

            /// <summary>
            /// STANDARD_RIGHTS_WRITE
            /// </summary>
            STANDARD_RIGHTS_WRITE = READ_CONTROL,

            /// <summary>
            /// STANDARD_RIGHTS_EXECUTE
            /// </summary>
            STANDARD_RIGHTS_EXECUTE = READ_CONTROL,

            /// <summary>
            /// STANDARD_RIGHTS_ALL
            /// </summary>
            STANDARD_RIGHTS_ALL = 0x001F0000,

            /// <summary>
            /// KEY_QUERY_VALUE
            /// </summary>
            KEY_QUERY_VALUE = 0x0001,

            /// <summary>
            /// KEY_SET_VALUE
            /// </summary>
            KEY_SET_VALUE = 0x0002,

            /// <summary>
            /// KEY_CREATE_SUB_KEY
            /// </summary>
            KEY_CREATE_SUB_KEY = 0x0004,

            /// <summary>
            /// KEY_ENUMERATE_SUB_KEYS
            /// </summary>
            KEY_ENUMERATE_SUB_KEYS = 0x0008,

            /// <summary>
            /// KEY_NOTIFY
            /// </summary>
            KEY_NOTIFY = 0x0010,

            /// <summary>
            /// KEY_CREATE_LINK
            /// </summary>
            KEY_CREATE_LINK = 0x0020,

            /// <summary>
            /// KEY_WOW64_32KEY
            /// </summary>
            KEY_WOW64_32KEY = 0x0200,

            /// <summary>
            /// KEY_WOW64_64KEY
            /// </summary>
            KEY_WOW64_64KEY = 0x0100,

            /// <summary>
            /// KEY_READ
            /// </summary>
            KEY_READ = (KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | STANDARD_RIGHTS_READ) & (~SYNCHRONIZE),

            /// <summary>
            /// KEY_ALL_ACCESS
            /// </summary>
            KEY_ALL_ACCESS = (KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_LINK | STANDARD_RIGHTS_ALL) & (~SYNCHRONIZE)
        }

        /// <summary>
        /// Returns a Win32 error code directly: 0 means success, and phkResult then holds a newly
        /// opened native key handle. The options argument is passed as 0.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegOpenKeyEx(IntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);

        /// <summary>
        /// Gets the opened key.
        /// </summary>
        /// <value>The opened key.</value>
        public RegistryKey OpenedKey
        {
            get { return openedKey; }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public int ErrorCode
        {
            get { return errorCode; }
        }
        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get { return errorMessage; }
        }
        #endregion

        #region Private Members


        /// <summary>
        /// Generates the safe handle.
        /// </summary>
        /// <param name="h">The native key handle.</param>
        /// <returns></returns>
        private SafeHandle genSafeHandle(IntPtr h)
        {
            SafeHandle sh;
            // Finds SafeRegistryHandle in the assembly that defines SafeHandle and calls its
            // non-public (IntPtr, bool) constructor. Passing true makes the safe handle own the
            // native key, so releasing it closes the key.
            Type t_SafeHandle = typeof (SafeHandle).Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            BindingFlags flgs = BindingFlags.NonPublic | BindingFlags.Instance;
            object[] prms = new object[2];
            prms[0] = h;
            prms[1] = true;
            sh = (SafeHandle)Activator.CreateInstance(t_SafeHandle, flgs, null, prms, null);

            return sh;
        }
        /// <summary>
        /// Gets the type of the registry key.
        /// </summary>
        /// <returns></returns>
        private FieldInfo getRegKeyType()
        {
            // GetField returns null if the running framework has no private instance field named
            // hkey; the constructor then fails when it reads the hive handle.
            return typeof (RegistryKey).GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);
        }


        #endregion

        #region Constructor
        /// <summary>
        /// Stays empty when the key opens; set only in the failure branch of the constructor.
        /// </summary>
        readonly string errorMessage = string.Empty;
        public RegistryX64(RegistryHive rh, string keyPath, ACCESS_REGISTRY AccessRegistryFlags)
        {
            Trace.TraceInformation("RegistryX64: open key");

            // Only LocalMachine and CurrentUser are mapped; any other hive leaves reg null, and
            // reading its handle below throws.
            regKeyType = getRegKeyType();
            if (rh == RegistryHive.LocalMachine)
                reg = Microsoft.Win32.Registry.LocalMachine;
            if (rh == RegistryHive.CurrentUser)
                reg = Microsoft.Win32.Registry.CurrentUser;

            // The raw handle of the hive root is the parent key that keyPath is opened relative
            // to.
            IntPtr RegKeyX32 = ((SafeHandle)(regKeyType.GetValue(reg))).DangerousGetHandle();
            IntPtr keyHandle = IntPtr.Zero;
            // The flags reach the native call as one int. For example, KEY_READ | KEY_WOW64_64KEY
            // is 0x20019 | 0x100 = 0x20119.
            int RC = RegOpenKeyEx(RegKeyX32, keyPath, 0, Convert.ToInt32(AccessRegistryFlags), out keyHandle);

            if (RC == 0)
            {
                safeHKey = genSafeHandle(keyHandle);
                // Wraps the owning safe handle in a RegistryKey through its non-public
                // constructor, passing the handle and true, so callers can use the ordinary
                // RegistryKey API on the opened key.
                openedKey = (RegistryKey)Activator.CreateInstance(typeof (RegistryKey), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] {safeHKey, true},null);
                Trace.TraceInformation("RegistryX64: open key ok");
            }
            else
            {
                Trace.TraceInformation("RegistryX64: open key fail error=" + RC.ToString());

                openedKey = null;
                // Keeps the nonzero return code, and HResultConvertToMessage turns it into text
                // for ErrorMessage.
                errorCode = RC;

                HResultConvertToMessage rm = new HResultConvertToMessage();
                errorMessage = rm.GetMessage(errorCode);

                Trace.TraceInformation("RegistryX64: errorMessage = '{0}'", errorMessage);

                if (!string.IsNullOrEmpty(keyPath))
                    Trace.TraceInformation("RegistryX64: open key fail keypath = '{0}'", keyPath);
                else
                    Trace.TraceInformation("RegistryX64: open key fail keypath EMPTY");
                }
        }
        /// <summary>
        /// Owns the native key handle that openedKey wraps; both are null when opening fails.
        /// </summary>
        SafeHandle safeHKey;
        RegistryKey openedKey;
        RegistryKey reg;
        FieldInfo regKeyType;
        /// <summary>
        /// Remains 0 on success, matching the native success code.
        /// </summary>
        int errorCode = 0;
        #endregion



    }
}
