using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Ellavan.Interop.Security
{
    /// <summary>
    /// Sequential Unicode layout: native code sees two wide-string pointers, then the password
    /// pointer. Keep the field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SecurityInfo
    {
        public String AccountName;
        public String DomainName;
        /// <summary>
        /// Unmanaged Unicode copy of the password from SecureStringToGlobalAllocUnicode. Zero when
        /// no password was given.
        /// </summary>
        public IntPtr Password;
    }

    /// <summary>
    /// SecurityToken służy wykorzystaniu w systemie NLA tokenu ustanowionego po stronie C#, wysłanego do C++.
    /// </summary>
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    public class SecurityToken : SafeHandle
    {
        /// <summary>
        /// Managed copy of the struct, so ReleaseHandle can find the password buffer without
        /// reading the unmanaged block.
        /// </summary>
        private SecurityInfo _securityInfo;

        /// <summary>
        /// SafeHandle interop needs a parameterless constructor. The handle starts at zero, which
        /// counts as invalid, so ReleaseHandle never runs for it.
        /// </summary>
        public SecurityToken()
            : base(IntPtr.Zero, true)
        {
        }

        private SecurityToken(IntPtr handle)
            : base(IntPtr.Zero, true)
        {
            this.SetHandle(handle);
        }

        /// <summary>
        /// Metoda fabrykujaca, tworzy obiekt SecurityToken.
        /// Informacje o obiekcie, który był wykorzystywany do ustanawiania 
        /// kontekstu bezpieczeństwa wykorzystywane później przez klienta
        /// w niektórych systemach (NLA) (stąd wymóg trzymania go w obiekcie, jest on zwalniany razem z tokenem).
        /// </summary>
        /// <param name="accountName">Nazwa konta</param>
        /// <param name="password">Haslo (w formie SecureString)</param>
        /// <param name="domainName">Domena</param>
        /// <returns>Utworzony uchwyt znaku bezpieczeństwa.</returns>
        public static SecurityToken Create(String accountName, SecureString password, String domainName)
        {
            IntPtr passptr = IntPtr.Zero;
            IntPtr structptr = IntPtr.Zero;
            SecurityToken tok = null;
            try
            {
                // A null password leaves passptr at zero, and the struct then carries a null
                // pointer.
                if (null != password)
                    passptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(password);

                SecurityInfo si = new SecurityInfo()
                {
                    AccountName = accountName,
                    DomainName = domainName,
                    Password = passptr
                };

                // The struct and the password live in separate unmanaged blocks. The token owns
                // both.
                structptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(SecurityInfo)));
                // fDeleteOld is false because AllocHGlobal has just returned a fresh block with
                // nothing to destroy.
                System.Runtime.InteropServices.Marshal.StructureToPtr(si, structptr, false);

                tok = new SecurityToken(structptr);
                tok.SetSecurityInfo(si);
            }
            catch
            {
                // Wipe the password bytes before freeing them, so the plain text does not stay in
                // memory.
                if (passptr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(passptr);

                if (structptr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(structptr);

                throw;
            }
            return tok;
        }

        /// <summary>
        /// Only zero is treated as invalid.
        /// </summary>
        public override Boolean IsInvalid
        {
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
            [System.Runtime.ConstrainedExecution.PrePrepareMethod]
            get { return IntPtr.Zero == handle; }
        }

        /// Wymagane przy wymianie handle między modułami.
        public IntPtr GetHandle()
        {
            // Raw pointer with no reference taken. It is valid only until the token is released.
            return handle;
        }

        /// <summary>
        /// Informacje o obiekcie SecurityToken.
        /// </summary>
        public SecurityInfo SecurityInfo
        {
            get { return _securityInfo; }
        }

        /// <summary>
        /// Informacje o obiekcie SecurityToken.
        /// </summary>
        /// <param name="securityInfo"></param>
        private void SetSecurityInfo(SecurityInfo securityInfo)
        {
            _securityInfo = securityInfo;
        }

        /// <summary>
        /// Zwalnianie zasobów - tokenu a także informacji użytych przez ten obiekt do tworzenia
        /// (n.p hasło dostępu).
        /// </summary>
        protected override Boolean ReleaseHandle()
        {
            // The password pointer comes from the managed copy, so it does not matter that the
            // struct block is freed afterwards.
            System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(SecurityInfo.Password);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
