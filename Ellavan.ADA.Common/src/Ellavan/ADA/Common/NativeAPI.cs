// Win32 declarations used by ExceptionHelper, the account validation (AccountChecker, AccountUtils) and 026's COM security set-up;
// the class is not in the first commit, so it is written from its callers (members called only).
using System;
using System.Runtime.InteropServices;

namespace Ellavan.ADA.Common
{
	public static class NativeAPI
	{
		public const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
		public const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
		public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
		public const int FORMAT_MESSAGE_MAX_WIDTH_MASK = 0x000000FF;

		public const int ERROR_LOGON_TYPE_NOT_GRANTED = 1385;
		public const int SECURITY_BUILTIN_DOMAIN_RID = 0x20;
		public const int DOMAIN_ALIAS_RID_ADMINS = 0x220;

		public enum LogonType
		{
			LOGON32_LOGON_INTERACTIVE = 2,
			LOGON32_LOGON_NETWORK = 3,
			LOGON32_LOGON_BATCH = 4,
			LOGON32_LOGON_SERVICE = 5,
			LOGON32_LOGON_UNLOCK = 7,
			LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
			LOGON32_LOGON_NEW_CREDENTIALS = 9
		}

		public enum SECURITY_IMPERSONATION_LEVEL
		{
			SecurityAnonymous,
			SecurityIdentification,
			SecurityImpersonation,
			SecurityDelegation
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SidIdentifierAuthority
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public byte[] Value;
		}

		// COM security of the process (026's InitializationManager, for a service account): the
		// values of the Windows RPC_C_AUTHN_LEVEL, RPC_C_IMP_LEVEL and EOLE_AUTHENTICATION_CAPABILITIES.
		public enum RpcAuthnLevel
		{
			Default = 0,
		}

		public enum RpcImpLevel
		{
			Identify = 2,
		}

		[Flags]
		public enum EoAuthnCap
		{
			DYNAMIC = 0x10,
			STATIC_CLOAKING = 0x20,
		}

		[DllImport("ole32.dll")]
		public static extern int CoInitializeSecurity(IntPtr pVoid, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1,
			RpcAuthnLevel level, RpcImpLevel impers, IntPtr pAuthList, EoAuthnCap dwCapabilities, IntPtr pReserved3);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int FormatMessage(int dwFlags, ref IntPtr lpSource, int dwMessageId, int dwLanguageId,
			ref string lpBuffer, int nSize, ref IntPtr arguments);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
			int dwLogonType, int dwLogonProvider, out IntPtr phToken);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool DuplicateToken(IntPtr existingTokenHandle, int impersonationLevel, out IntPtr duplicateTokenHandle);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool AllocateAndInitializeSid(ref SidIdentifierAuthority pIdentifierAuthority, byte nSubAuthorityCount,
			int dwSubAuthority0, int dwSubAuthority1, int dwSubAuthority2, int dwSubAuthority3,
			int dwSubAuthority4, int dwSubAuthority5, int dwSubAuthority6, int dwSubAuthority7, out IntPtr pSid);

		[DllImport("advapi32.dll")]
		public static extern IntPtr FreeSid(IntPtr pSid);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CheckTokenMembership(IntPtr tokenHandle, IntPtr sidToCheck, out bool isMember);
	}
}
