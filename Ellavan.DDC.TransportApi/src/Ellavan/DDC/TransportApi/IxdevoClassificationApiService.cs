namespace Ellavan.DDC.TransportApi
{
    using System;
    using System.Threading;

    using Ellavan.CommonAPI.Interfaces;

    /// <summary>
    /// Provides a service for IXDEVO classification API operations.
    /// This class manages the lifecycle of the classification service and runs
    /// periodic refreshes of file access reports and scan information.
    /// </summary>
    public class IxdevoClassificationApiService : IDisposable
    {
        /// <summary>
        /// Logger instance for recording service activities and errors.
        /// </summary>
        private ILogWriter logWriter;
        
        /// <summary>
        /// Worker instance that performs the actual classification API operations.
        /// </summary>
        private MaintenanceWorker provider;
        
        /// <summary>
        /// Flag indicating whether the service has been stopped.
        /// </summary>
        private bool stopFlag;
        
        /// <summary>
        /// Background thread that processes classification API requests.
        /// </summary>
        private Thread backgroundThread;

        /// <summary>
        /// Event signaled to stop the background processing thread.
        /// </summary>
        private ManualResetEvent stopEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="IxdevoClassificationApiService"/> class.
        /// </summary>
        /// <param name="logWriter">Logger instance for recording service activities.</param>
        public IxdevoClassificationApiService(ILogWriter logWriter)
        {
            this.LogWriter = logWriter;
            this.Provider = new MaintenanceWorker(this.LogWriter);
        }

        /// <summary>
        /// Gets or sets the logger instance used by the service.
        /// </summary>
        private ILogWriter LogWriter
        {
            get => this.logWriter;
            set => this.logWriter = value;
        }

        /// <summary>
        /// Gets or sets the worker instance used for classification API operations.
        /// </summary>
        private MaintenanceWorker Provider
        {
            get => this.provider;
            set => this.provider = value;
        }

        /// <summary>
        /// Starts the classification API service and its background processing.
        /// </summary>
        public void Start ()
        {
            this.ServiceStart();
        }

        /// <summary>
        /// Stops the classification API service and signals the background thread to terminate.
        /// </summary>
        public void Stop ()
        {
            // Only the first call does anything, so Dispose can call Stop after an explicit Stop
            // without logging or signalling twice.
            if ( !this.stopFlag )
            {
                this.LogWriter.TraceInformation("Stopping IXDEVO Classification Transport");
                this.stopFlag = true;
                this.Provider.Stop();
                // Setting the event wakes the thread out of its 10 second wait at once. It is null
                // if Start was never called.
                this.stopEvent?.Set();
            }
        }

        /// <summary>
        /// Releases all resources used by the service, stopping the service and cleaning up the worker.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            // The worker is stopped before it is disposed.
            this.Provider.Dispose();
        }

        /// <summary>
        /// Initializes and starts the background thread for service processing.
        /// </summary>
        private void ServiceStart()
        {
            // The flag is cleared before the thread starts, so the loop runs at least one cycle.
            this.stopFlag = false;
            // The event starts unsignaled, so WaitOne blocks for the full interval until Stop sets
            // it.
            this.stopEvent = new ManualResetEvent(this.stopFlag);
            this.backgroundThread = new Thread(this.BackgroundThreadProc);
            this.backgroundThread.Start();
        }

        /// <summary>
        /// Processes a single cycle of service background tasks.
        /// Refreshes access reports and scan information, then releases the worker's resources.
        /// </summary>
        private void ServiceLoop ()
        {
            this.Provider.RefreshFARReport();
            this.Provider.RefreshScanInfo();
            // The worker is disposed after every cycle and the same instance is used again on the
            // next one.
            this.Provider.Dispose();
        }

        /// <summary>
        /// Main background thread procedure.
        /// Executes the service loop until the stop flag is set. An error in one cycle is logged
        /// and the next cycle still runs.
        /// </summary>
        private void BackgroundThreadProc()
        {
            try
            {
                this.LogWriter.TraceInformation("IXDEVO Classification Transport Started");

                while ( !this.stopFlag )
                {
                    // Each cycle runs to completion before the stop flag is checked again.
                    try
                    {
                        this.ServiceLoop();
                    }
                    catch ( Exception ex )
                    {
                        // A failed cycle is logged and the next one runs after the wait.
                        this.LogWriter.TraceError("IXDEVO Classification Transport Error: " + ex.ToString());
                    }
                    // This waits up to 10000 ms and returns early once Stop signals. The loop
                    // condition then sees the flag and exits.
                    this.stopEvent.WaitOne(10000);
                }

                this.LogWriter.TraceInformation("IXDEVO Classification Transport Stopped");
            }
            catch ( Exception ex )
            {
                // Any exception ends the thread. No further cycles run until Start is called
                // again.
                this.LogWriter.TraceError("IXDEVO Classification Transport Error: " + ex.ToString());
            }
        }
    }
}
