using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SCMLib.DcsShim;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 168 Ellavan.WSA.Host (the WSA host service) and 166 DcsShim (its data-collection shims), which
    /// register with the host's DcsShimMonitor over .NET Remoting on the loopback address.
    /// </summary>
    public class P168WsaHostTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "p168-" + Guid.NewGuid().ToString("N"));

        public P168WsaHostTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        private Process Start(string exeName, string arguments)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(P168WsaHostTests).Assembly.Location), exeName);
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
            {
                UseShellExecute = false, WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = dir;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            var process = Process.Start(info);
            process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
            return process;
        }

        private static void Stop(Process process)
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(10000);
            process.Dispose();
        }

        private static bool WaitUntil(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(200);
            }
            return true;
        }

        [Fact]
        public void Shim_RegistersItsPlanAndEndsWhenReplaced_AndWithoutPlanExitsUnregistered()
        {
            var monitor = new DcsShimMonitor(null);
            monitor.Start();
            try
            {
                using (var noPlan = Start("DcsShim.exe", "/Data"))
                    Assert.True(noPlan.WaitForExit(30000));
                Assert.Equal(0, monitor.Listener.Count);

                var shim = Start("DcsShim.exe", "mp_id=61 log_parent_id=7 /Event2");
                try
                {
                    var plan = new DcsShimData(DataType.Event2, "61", null, false);
                    Assert.True(WaitUntil(() => monitor.Listener.CheckState(plan, shim.Id), 30000));
                    Assert.False(shim.HasExited);

                    monitor.Listener.NotifyShimListener(new DcsShimInfo("other", shim.Id + 1), plan);
                    Assert.True(shim.WaitForExit(20000));
                }
                finally
                {
                    Stop(shim);
                }
            }
            finally
            {
                monitor.Stop();
                monitor.Join(10000);
            }
        }

        [Fact]
        public void ConsoleHost_ServesTheShimListener()
        {
            var host = Start("Ellavan.WSA.Host.exe", "--console");
            try
            {
                var plan = new DcsShimData(DataType.State, "62", null, true);
                bool Reachable()
                {
                    try
                    {
                        DcsShimListenerClient.Instance.NotifyShimListener(new DcsShimInfo("probe", 1), plan);
                        return DcsShimListenerClient.Instance.CheckState(plan, 1);
                    }
                    catch (System.Runtime.Remoting.RemotingException)
                    {
                        return false;
                    }
                }
                Assert.True(WaitUntil(Reachable, 40000));
            }
            finally
            {
                DcsShimListenerClient.Instance.UnRegisterClientChannel();
                Stop(host);
            }
        }

        [Fact]
        public void Listener_KeepsOneShimPerPlanAndDataType()
        {
            var listener = new DcsShimListener();
            var state = new DcsShimData(DataType.State, "70", null, true);
            var events = new DcsShimData(DataType.Event, "70", null, false);
            listener.NotifyShimListener(new DcsShimInfo("a", 100), state);
            listener.NotifyShimListener(new DcsShimInfo("b", 200), events);
            listener.NotifyShimListener(new DcsShimInfo("c", 300), state);

            Assert.False(listener.CheckState(state, 100));
            Assert.True(listener.CheckState(state, 300));
            Assert.True(listener.CheckState(events, 200));
            Assert.False(listener.CheckState(new DcsShimData(DataType.State, "71", null, true), 300));
        }
    }
}
