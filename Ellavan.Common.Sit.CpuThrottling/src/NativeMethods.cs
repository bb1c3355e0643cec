// The Windows job-object and process calls that JobObjects and ProcessThrottler (_Obf_.cs) make,
// lost from the decompiled tree. Declared from the Windows API; off Windows they fail at run time
// and the callers' error path runs.
using System;
using System.Runtime.InteropServices;

internal static class NativeMethods
{
	[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
	internal static extern IntPtr CreateJobObject(ref SecurityAttributes attributes, string name);

	[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
	internal static extern IntPtr OpenJobObject(OpenFlags desiredAccess, bool inheritHandle, string name);

	[DllImport("kernel32.dll", SetLastError = true)]
	internal static extern bool AssignProcessToJobObject(IntPtr job, IntPtr process);

	[DllImport("kernel32.dll", SetLastError = true)]
	internal static extern bool SetInformationJobObject(IntPtr job, JobSetInfoType infoType, IntPtr info, int infoLength);

	[DllImport("kernel32.dll", SetLastError = true)]
	internal static extern bool QueryInformationJobObject(IntPtr job, JobQueryInfoType infoType, ref JobProcessIdList info, int infoLength, ref int returnLength);

	[DllImport("kernel32.dll", SetLastError = true)]
	internal static extern bool CloseHandle(IntPtr handle);

	[DllImport("ntdll.dll", EntryPoint = "NtSuspendProcess")]
	internal static extern int SuspendProcess(IntPtr process);

	[DllImport("ntdll.dll", EntryPoint = "NtResumeProcess")]
	internal static extern int ResumeProcess(IntPtr process);
}

/// <summary>SECURITY_ATTRIBUTES; a zeroed one gives the default security.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SecurityAttributes
{
	public int Length;
	public IntPtr SecurityDescriptor;
	public int InheritHandle;
}

/// <summary>Job object access rights.</summary>
[Flags]
internal enum OpenFlags : uint
{
	AssignProcess = 0x0001,
	Query = 0x0004
}

/// <summary>JOBOBJECTINFOCLASS values that are set.</summary>
internal enum JobSetInfoType
{
	CpuRateControlInformation = 15
}

/// <summary>JOBOBJECTINFOCLASS values that are queried.</summary>
internal enum JobQueryInfoType
{
	BasicProcessIdList = 3
}

/// <summary>JOB_OBJECT_CPU_RATE_CONTROL_* flags.</summary>
[Flags]
internal enum CpuRateFlags : uint
{
	Enable = 0x1,
	HardCap = 0x4
}

/// <summary>JOBOBJECT_CPU_RATE_CONTROL_INFORMATION; CpuRate is in hundredths of a percent.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct JobLimits
{
	public CpuRateFlags ControlFlags;
	public int CpuRate;
}

/// <summary>JOBOBJECT_BASIC_PROCESS_ID_LIST with room for 128 bytes of ids.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct JobProcessIdList
{
	public uint NumberOfAssignedProcesses;
	public uint NumberOfProcessIdsInList;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
	public byte[] ProcessIdList;
}
