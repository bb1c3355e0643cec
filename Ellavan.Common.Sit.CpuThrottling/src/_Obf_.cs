/*
 * Caps CPU use on Windows in two ways: by setting a hard CPU rate on a job object, and by sampling
 * a set of processes and suspending or resuming them all together. ProcessThrottler keeps its
 * process table and sample history local to each throttle call. Each call loops in the same order:
 * refresh the table, drop exited processes, measure usage, then suspend or resume, until the token
 * is signalled. Its finally block resumes anything left suspended. CpuThrottlingService holds the
 * latest settings and pushes them to a CpuLimiter only between Start and Stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Ellavan.Common.Sit.Cancellation;

/// <summary>
/// Thin wrappers over the native job-object calls that turn a failed call into a Win32Exception
/// carrying the last Win32 error code.
/// </summary>
internal sealed class JobObjects
{
    internal static readonly Version Windows8Version = new Version(6, 2);
    internal static readonly Version Windows10Version = new Version(10, 0);
    /// <summary>
    /// CpuRate is in hundredths of a percent, so 25 becomes 2500. At 100 or more the control flags
    /// stay zero, so no hard cap is switched on.
    /// </summary>
    internal static void SetCpuRateLimit(IntPtr job, int ratePercent)
    {
        var limits = new JobLimits();
        if (ratePercent < 100) limits.ControlFlags = CpuRateFlags.Enable | CpuRateFlags.HardCap;
        limits.CpuRate = ratePercent * 100; GCHandle handle = default(GCHandle);
        try
        {
            // Pins limits so the native call reads from a fixed address. The finally block frees
            // the handle even when the call throws.
            handle = GCHandle.Alloc(limits, GCHandleType.Pinned);
            if (!NativeMethods.SetInformationJobObject(job, JobSetInfoType.CpuRateControlInformation, handle.AddrOfPinnedObject(), Marshal.SizeOf(limits)))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        } finally { if (handle.IsAllocated) handle.Free(); }
    }
    internal static IntPtr CreateJob(string name)
    {
        SecurityAttributes attributes = default(SecurityAttributes); var job = NativeMethods.CreateJobObject(ref attributes, name);
        if (job == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
        return job;
    }
    internal static IntPtr OpenNamedObject(string name, OpenFlags access)
    {
        var job = NativeMethods.OpenJobObject(access, false, name);
        if (job == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
        return job;
    }
    internal static void AssignProcessToJob(IntPtr job, IntPtr process)
    {
        if (!NativeMethods.AssignProcessToJobObject(job, process)) throw new Win32Exception(Marshal.GetLastWin32Error());
    }
}

/// <summary>
/// Holds the clamped settings under one lock, so they can be changed from another thread while a
/// throttle loop reads them on every pass.
/// </summary>
internal sealed class ProcessThrottler
{
    private readonly int currentProcessId;
    private int throttlingRate, sampleInterval, historySize;
    private readonly object sync = new object();
    public ProcessThrottler(int throttlingRate, int sampleInterval, int historySize)
    {
        currentProcessId = Process.GetCurrentProcess().Id;
        SetThrottlingRate(throttlingRate); SetSampleInterval(sampleInterval); SetHistorySize(historySize);
    }
    public int GetThrottlingRate()
    {
        lock (sync) { return throttlingRate; }
    }
    /// <summary>
    /// Out-of-range values are clamped rather than rejected: 0 becomes 1 and 150 becomes 100. The
    /// other two setters only enforce a floor of 1.
    /// </summary>
    public void SetThrottlingRate(int value)
    {
        lock (sync)
        {
            if (value < 1) throttlingRate = 1;
            else if (value > 100) throttlingRate = 100;
            else throttlingRate = value;
        }
    }
    public int GetSampleInterval()
    {
        lock (sync) { return sampleInterval; }
    }
    public void SetSampleInterval(int value)
    {
        lock (sync)
        {
            if (value < 1) sampleInterval = 1;
            else sampleInterval = value;
        }
    }
    public int GetHistorySize()
    {
        lock (sync) { return historySize; }
    }
    public void SetHistorySize(int value)
    {
        lock (sync)
        {
            if (value < 1) historySize = 1;
            else historySize = value;
        }
    }
    /// <summary>
    /// Blocks the caller until the token is signalled or every listed process has exited. The break
    /// on an empty table ends the loop without waiting for cancellation.
    /// </summary>
    public void ThrottleProcesses(IEnumerable<int> processIds, ICancellationToken token)
    {
        if (processIds == null) throw new ArgumentNullException(ResourceLoader.GetString(1670482412));
        if (token == null) throw new ArgumentNullException(ResourceLoader.GetString(1670482327));
        bool running = true; Dictionary<int, Process> processes = new Dictionary<int, Process>(); Queue<CpuSample>
           samples = new Queue<CpuSample>(historySize);
        try
        {
            AddProcesses(processes, processIds);
            do
            {
                if (processes.Count == 0) break;
                RemoveExited(processes); var usage = MeasureUsage(processes.Values, samples);
                UpdateSuspension(processes.Values, usage, ref running);
            }
            while (!token.WaitHandle.WaitOne(GetSampleInterval()));
        } finally { ResumeAll(processes, running); }
    }
    public void ThrottleByName(string jobName, ICancellationToken token)
    {
        ThrottleByName(jobName, true, token);
    }
    /// <summary>
    /// Unlike ThrottleByName, the job's membership is read again on every pass, so processes that
    /// join the job later are throttled too.
    /// </summary>
    public void ThrottleByName(string jobName, bool throwIfMissing, ICancellationToken token)
    {
        if (String.IsNullOrEmpty(jobName)) throw new ArgumentNullException(ResourceLoader.GetString(1670482306));
        if (token == null) throw new ArgumentNullException(ResourceLoader.GetString(1670482317));
        bool running = true; var processes = new Dictionary<int, Process>(); Queue<CpuSample>
        samples = new Queue<CpuSample>(historySize); IntPtr job = IntPtr.Zero;
        try
        {
            do
            {
                // When throwIfMissing is false, a missing job is retried on each pass until it
                // exists.
                if (job == IntPtr.Zero)
                {
                    job = OpenJob(jobName);
                    if (job == IntPtr.Zero && throwIfMissing)
                    {
                        var error = Marshal.GetLastWin32Error();
                        throw new InvalidOperationException(String.Format(ResourceLoader.GetString(1670482360), jobName, error));
                    }
                }

                if (job != IntPtr.Zero)
                {
                    var processIds = GetProcessIds(job);
                    AddProcesses(processes, processIds); RemoveExited(processes);
                    var usage = MeasureUsage(processes.Values, samples);
                    UpdateSuspension(processes.Values, usage, ref running);
                }
            } while (!token.WaitHandle.WaitOne(GetSampleInterval()));
        } finally { ResumeAll(processes, running); if (job != IntPtr.Zero) NativeMethods.CloseHandle(job); }
    }
    private IntPtr OpenJob(string jobName)
    {
        OpenFlags access = OpenFlags.Query;
        bool inheritHandle = false;
        return NativeMethods.OpenJobObject(access, inheritHandle, jobName);
    }
    /// <summary>
    /// Reads the job's process ID list into a fixed buffer. The bytes after the 8-byte header hold
    /// one ID per IntPtr.Size bytes.
    /// </summary>
    private IEnumerable<int> GetProcessIds(IntPtr job)
    {
        int index, multiplier, slot;
        JobProcessIdList list; list = default(JobProcessIdList);
        list.ProcessIdList = new byte[128];
        int size = Marshal.SizeOf(list), returned = 0;
        int headerSize = 8;
        if (!NativeMethods.QueryInformationJobObject(job, JobQueryInfoType.BasicProcessIdList, ref list, size, ref returned))
        {
            int error = Marshal.GetLastWin32Error();
            // Error 234 (ERROR_MORE_DATA) means the job holds more IDs than the buffer can take.
            if (error == 234)
            {
                throw new InvalidOperationException(ResourceLoader.GetString(1670482247));
            }
            else throw new Win32Exception(error);
        }
        var ids = new int[(int)list.NumberOfProcessIdsInList]; slot = 0; multiplier = 1;
        for (index = 0; index < returned - headerSize; index++)
        {
            // Bytes are combined little-endian. On a 64-bit process, the bytes 10 27 00 00 00 00
            // 00 00 give 0x2710, which is 10000.
            ids[slot] += list.ProcessIdList[index] * multiplier; multiplier *= 256;
            if ((index + 1) % IntPtr.Size == 0) { slot++; multiplier = 1; }
        }
        return ids;
    }
    /// <summary>
    /// Failures to open a process are swallowed, so IDs of processes that have already ended are
    /// simply skipped.
    /// </summary>
    private void AddProcesses(Dictionary<int, Process> processes, IEnumerable<int> processIds)
    {
        int processId; Process process; foreach (int id in processIds)
        {
            try
            {
                processId = id;
                // The process's own ID is skipped so the throttler never suspends the process
                // running this loop. IDs already in the table are not opened again.
                if (processId == currentProcessId) continue; if (processes.ContainsKey(processId))
                    continue; Process found = Process.GetProcessById(processId);
                processes.Add(processId, process = found);
            }
            catch { }
        }
    }
    /// <summary>
    /// running is false only when the last action was a suspend, so live processes are resumed only
    /// then. Every entry is disposed either way.
    /// </summary>
    private void ResumeAll(Dictionary<int, Process> processes, bool running)
    {
        Process process = null;
        foreach (Process item in processes.Values)
        {
            process = item;
            if (!running && !process.HasExited)
            {
                NativeMethods.ResumeProcess(process.Handle);
            }
            process.Dispose();
        }
    }
    /// <summary>
    /// Exited IDs are gathered first and removed afterwards, because removing entries from a
    /// Dictionary while enumerating it throws.
    /// </summary>
    private void RemoveExited(Dictionary<int, Process> processes)
    {
        KeyValuePair<int, Process> entry = default; var exited = new List<int>(processes.Count);
        foreach (KeyValuePair<int, Process> item in processes)
        {
            entry = item;
            if (entry.Value.HasExited)
            {
                exited.Add(entry.Key);
            }
        }

        foreach (int id in exited)
        {
            processes[id].Dispose();
            processes.Remove(id);
        }
    }
    /// <summary>
    /// Suspend happens only above the rate and resume only below it. Usage exactly equal to the
    /// rate leaves the current state as it is.
    /// </summary>
    private void UpdateSuspension(IEnumerable<Process> processes, long usage, ref bool running)
    {
        Process process;
        if (usage > GetThrottlingRate() && running)
        {
            foreach (Process item in processes)
            {
                if ((process = item).HasExited) continue;
                NativeMethods.SuspendProcess(process.Handle);
            }
            running = false;
        }
        if (usage < GetThrottlingRate() && !running)
        {
            foreach (Process item in processes)
            {
                if (!item.HasExited) NativeMethods.ResumeProcess(item.Handle);
            }

            running = true;
        }
    }
    /// <summary>
    /// Returns a percentage of the whole machine's CPU capacity, averaged over the sample window,
    /// or 0 until enough samples exist.
    /// </summary>
    private long MeasureUsage(IEnumerable<Process> processes, Queue<CpuSample> samples)
    {
        // The time base is TickCount times the core count, which approximates the CPU milliseconds
        // all cores could have supplied.
        var size = GetHistorySize(); var sample = new CpuSample(); sample.SetProcessCount(Environment.TickCount * Environment.ProcessorCount);
        CpuSample oldest; long usage, timeDelta;
        Process process; foreach (Process item in processes)
        {
            if (!(process = item).HasExited) sample.SetCpuTime(sample.GetCpuTime() + Convert.ToInt64(process.TotalProcessorTime.TotalMilliseconds));
        }
        samples.Enqueue(sample);
        if (samples.Count < size) return 0;
        while (samples.Count > size + 1) samples.Dequeue();
        oldest = samples.Dequeue();
        usage = 0; var cpuDelta = sample.GetCpuTime() - oldest.GetCpuTime();
        timeDelta = sample.GetProcessCount() - oldest.GetProcessCount();
        // A zero time span yields 0 rather than dividing by zero. With a history size of 1, the
        // sample is compared with itself, so the result is always 0.
        if (timeDelta != 0) usage = cpuDelta * 100 / timeDelta;
        return usage;
    }
    /// <summary>
    /// One reading: the scaled tick value stored by SetProcessCount, and the summed processor time
    /// of the live processes in milliseconds.
    /// </summary>
    internal sealed class CpuSample
    {
        private int processCount; private long cpuTime;
        public int GetProcessCount() { return processCount; }
        public void SetProcessCount(int value) { processCount = value; }
        public long GetCpuTime() { return cpuTime; }
        public void SetCpuTime(long value) { cpuTime = value; }
    }
}

namespace Ellavan.Common.Sit.CpuThrottling
{
    using Ellavan.Common.Sit.CpuThrottling.Throttle;

    /// <summary>
    /// Until Start runs, settings passed to Put are only stored. The defaults are Auto mode at 100
    /// percent.
    /// </summary>
    public class CpuThrottlingService : ICpuThrottlingService, Service.IService, IDisposable, Consumer.IConsumer<CpuThrottlingSettings>
    {
        private readonly Tracer.ITracer tracer;
        private bool started;
        private CpuLimiter limiter;
        private CpuThrottlingSettings currentSettings;
        public CpuThrottlingService(Tracer.ITracer tracer)
        {
            this.tracer = tracer ?? throw new ArgumentNullException(ResourceLoader.GetString(1670482388));
            currentSettings = new CpuThrottlingSettings(CpuThrottlingMode.Auto, 100);
        }

        /// <summary>
        /// Settings passed here take effect at once while started. Otherwise they are applied by
        /// the next Start.
        /// </summary>
        public void Put(CpuThrottlingSettings settings)
        {
            currentSettings = settings;
            if (started)
                limiter.ApplyThrottle(settings.ThrottlingRatePercent, settings.Mode, tracer);
        }

        public void Start()
        {
            if (!started)
            {
                // A fresh CpuLimiter is created on every Start, because Stop disposes the old one
                // and clears it.
                limiter = new CpuLimiter();
                limiter.ApplyThrottle(currentSettings.ThrottlingRatePercent, currentSettings.Mode, tracer);
                started = true;
            }
        }

        public void Stop()
        {
            if (started)
            {
                limiter.Dispose();
                limiter = null;
                started = false;
            }
        }
        /// <summary>
        /// Stop checks started, so calling Dispose more than once does nothing after the first
        /// call.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
