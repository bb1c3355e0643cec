/*
 * Starts a process and supervises it: the process receives an argument string built by an
 * InstanceSignal, and the caller waits on both the process handle and that signal's event. Each
 * signal restarts a wait of maxNonRespondTime seconds; the process exiting ends the wait, and a
 * full period with neither kills the process. wasTerminated reports a kill or a nonzero exit code.
 */
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
    public class WatchDog
    {
        public static void StartProcessAndWait(string fileName, string args, int maxNonRespondTime,
            out bool wasTerminated)
        {
            Trace.TraceInformation("Starting process: " + fileName + " " + args);
            Process process;
            int res = 0;
            process = new Process();
            InstanceSignal signal = new InstanceSignal(maxNonRespondTime);
            signal.CreateEvent();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = signal.BuildArgument(args, res, false);
            process.Start();
            Trace.TraceInformation("Process started.");

            int i = 0;
            // ownsHandle is false, so closing the handle stays with the Process object.
            var processHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(process.Handle, false);
            var res2 = new WaitHandle[2];
            res2[0] = new ManualResetEvent(false);
            // Swapping the event's handle for the process handle lets WaitAny report process exit
            // as index 0.
            res2[0].SafeWaitHandle = processHandle;
            res2[1] = signal.GetEventHandle();
            do
            {
                // The timeout is in seconds, so 30 becomes 30000 ms; index 1 means a signal
                // arrived, and the loop waits again with a fresh full timeout.
                i = WaitHandle.WaitAny(res2, maxNonRespondTime * 1000);
            } while (i == 1);

            if (i == 0)
            {
                // res is still 0 here, so any nonzero exit code counts as terminated.
                if (res != process.ExitCode)
                {
                    wasTerminated = true;
                    res = 1;
                }
                else
                {
                    wasTerminated = false;
                    res = process.ExitCode;
                }
            }
            else
            {
                // Only the timeout result reaches this branch, since index 1 never leaves the
                // loop.
                Trace.TraceInformation("Delivered error condition.");
                process.Kill();
                wasTerminated = true;
                res = 1;
            }

            Trace.TraceInformation("Process finished");
        }

        public static void StartProcessAndWait(string fileName, string args, int maxNonRespondTime)
        {
            bool wasTerminated = false;
            StartProcessAndWait(fileName, args, maxNonRespondTime, out wasTerminated);
        }
    }
}
