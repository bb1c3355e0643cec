/*
 * Runs the state-in-time transport flow again and again on a background thread, as long as the
 * loaded configuration enables it. The constructor reads the default configuration file from a
 * directory stored in the registry and builds one CoreTransportFlow. Start launches the loop; each
 * pass waits up to ten seconds, then starts the flow, waits on it and disposes it. Stop sets a
 * shared flag, stops the flow and signals the event, and Dispose calls Stop and then joins the
 * thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.StateInTimeDataProvider.CoreTransport;

namespace Ellavan.ADA.StateInTimeDataProvider
{
    public class StateInTimeStorageManager : IDisposable
    {
        private readonly CoreTransportFlow coreTransportFlow;
        private readonly SitConfigurationProvider sitConfigurationProvider;
        private readonly SitConfigurationContainer sitConfigurationContainer;
        /// <summary>
        /// Written by Stop on the caller's thread and read by the loop thread; it ends the loop and
        /// keeps Stop's body from running twice.
        /// </summary>
        private bool isServiceNeedToStop;
        private Thread processingThread;
        private ManualResetEvent manualResetEvent;

        public StateInTimeStorageManager()
        {
            this.sitConfigurationProvider = new SitConfigurationProvider();
            this.sitConfigurationContainer = this.GetConfigurationContainer();
            this.coreTransportFlow = new CoreTransportFlow();
        }

        private SitConfigurationContainer GetConfigurationContainer()
        {
            try
            {
                // Any failure while reading the registry path or the file, or while parsing it,
                // falls back to a default container whose service flag is true.
                string defaultConfig = this.ReadDefaultConfigFile();
                Trace.TraceInformation("Configuration data was loaded successfully.");
                // Passes "CommonSettings" as the name, so LoadConfig looks under CommonSettings
                // and then a child also named CommonSettings.
                return this.sitConfigurationProvider.Load(defaultConfig, "CommonSettings");
            }
            catch (Exception)
            {
                Trace.TraceInformation("Fail to load configuration data from default configuration file.");
            }

            return new SitConfigurationContainer();
        }

        public void Start()
        {
            if (!this.sitConfigurationContainer.IsSitServiceEnable)
            {
                Trace.TraceInformation("SiT service is disabled in the configuration file.");
                return;
            }

            this.StartThreadWithServiceLoop();
        }

        private void StartThreadWithServiceLoop()
        {
            this.isServiceNeedToStop = false;
            // Created unsignalled, since the flag is false here; Stop sets it, so the ten-second
            // wait in ServiceLoop ends at once.
            this.manualResetEvent = new ManualResetEvent(this.isServiceNeedToStop);
            this.processingThread = new Thread(this.ServiceLoop);
            this.processingThread.Start();
        }

        private void TryToPrepareAndCommit()
        {
            this.coreTransportFlow.Start();
            // Start resets the flow's event, so a Stop that came before it would leave Wait (and
            // the Join in Dispose) blocked for good; the flag set by that Stop is checked instead.
            if (!this.isServiceNeedToStop)
                this.coreTransportFlow.Wait();
            this.coreTransportFlow.Dispose();
        }

        public void Stop()
        {
            if (!this.isServiceNeedToStop)
            {
                Trace.TraceInformation("SiT;SITStorageManager;Stop");
                this.isServiceNeedToStop = true;
                this.coreTransportFlow.Stop();
                // Uses the null-conditional operator because Stop can run before Start, or when
                // the service is disabled and no event was created.
                this.manualResetEvent?.Set();
            }
        }

        private string ReadDefaultConfigFile()
        {
            string directoryPath = RegistryMethods.GetRegistryKey(string.Empty, string.Empty, 
                "SOFTWARE\\Ellavan\\StealthAUDIT\\Provider\\Active Directory");
            string defaultConfigPath = Path.Combine(directoryPath, "SEMA_Default_Config.xml");
            return File.ReadAllText(defaultConfigPath);
        }

        public void Dispose()
        {
            this.Stop();
            // Blocks until ServiceLoop finishes its current pass and sees the flag.
            this.processingThread?.Join();
            this.coreTransportFlow.Dispose();
        }

        private void ServiceLoop()
        {
            try
            {
                string startMessage = "SiT;SITStorageManager;ServiceLoop: Starting";

                do
                {
                    Trace.TraceInformation(startMessage);
                    // Pauses between passes for at most 10000 ms and returns early once Stop has
                    // set the event; after that, every later wait returns at once.
                    this.manualResetEvent.WaitOne(10000);
                    this.TryToPrepareAndCommit();
                } while (!this.isServiceNeedToStop);

                string endMessage = "SiT;SITStorageManager;ServiceLoop: Ending";
                Trace.TraceInformation(endMessage);
            }
            catch (Exception ex)
            {
                Trace.TraceError("SiT;SITStorageManager;ServiceLoop Exception: " + ex.ToString());
            }
        }
    }
}
