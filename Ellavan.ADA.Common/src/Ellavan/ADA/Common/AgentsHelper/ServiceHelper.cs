using System;
using System.ServiceProcess;
using System.Threading;

namespace Ellavan.ADA.Common.AgentsHelper
{
	/// <summary>
	/// Provides methods for managing a service on a specified machine and acts as wrapper for ServiceController class.
	/// </summary>
	public class ServiceHelper
	{
		private string _serverName = null;
		private string _serviceName = null;
		private ServiceController _service = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceHelper"/> class.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="serviceName">Name of the service.</param>
		public ServiceHelper(string serverName, string serviceName)
		{
			_serverName = serverName;
			_serviceName = serviceName;
			// The controller is bound to the named service on the named machine; every later call
			// goes through this one instance.
			_service = new ServiceController(_serviceName, _serverName);
		}

        /// <summary>
        /// Stops the service.
        /// </summary>
		public void StopService()
		{		
			// Refresh first so the pending-state check reads the current status rather than a
			// cached one.
			_service.Refresh();

			// Stop cannot be issued while a transition is in progress, so wait up to five minutes
			// for it to settle first.
			WaitForPendingState(new TimeSpan(0, 5, 0));

			// Stopping an already stopped service would throw, so only a running or paused service
			// is stopped.
			if (_service.Status != ServiceControllerStatus.Stopped)
			{
				_service.Stop();
				_service.WaitForStatus(ServiceControllerStatus.Stopped, 
					new TimeSpan(0, 3, 0));
			}			
		}

        /// <summary>
        /// Uninstalls the service.
        /// </summary>
		public void Uninstall()
		{
			StopService();
			// The controller is closed before removal so this instance holds no handle to the
			// service being deleted.
			_service.Close();
			ServiceInstallation.Execute(_serverName, _serviceName);
		}

        /// <summary>
        /// Determines whether the service is installed.
        /// </summary>
        /// <returns><c>true</c> if the service is installed; otherwise, <c>false</c>.</returns>
		public bool IsServiceInstalled()
		{
			return ServiceInstallation.IsServiceInstalled(_serverName, _serviceName);
		}

		private void WaitForPendingState(TimeSpan maximumWaitTime)
		{
			// Poll every 5 seconds; a 5-minute limit gives 300 / 5 = 60 attempts.
			int delayInSeconds = 5;
			TimeSpan delayTime = new TimeSpan(0, 0, delayInSeconds);
			int attempts = (int)maximumWaitTime.TotalSeconds / delayInSeconds;

			int currentAttempt = 0;

			// Every pending state, including StartPending, is waited on here.
			while (_service.Status == ServiceControllerStatus.ContinuePending ||
				_service.Status == ServiceControllerStatus.StartPending ||
				_service.Status == ServiceControllerStatus.PausePending ||
				_service.Status == ServiceControllerStatus.StopPending)
			{
				if (currentAttempt < attempts)
				{
					currentAttempt++;
					Thread.Sleep(delayTime);
					_service.Refresh();
				}
				else
				{
					// Thrown once all attempts are used and the service is still in a pending
					// state.
					throw new System.TimeoutException("The operation has timed out");
				}
			}
		}

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="waitForStatus">if set to <c>true</c> waits for service to be started.</param>
		public void RunService(bool waitForStatus)
		{
			// An empty argument array starts the service with no arguments.
			RunService(new string[] { }, waitForStatus);
		}

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="args">A <c>String</c> array that contains the arguments to pass to the service. </param>
        /// <param name="waitForStatus">if set to <c>true</c> waits for service to be started.</param>
		public void RunService(string[] args, bool waitForStatus)
		{
			_service.Refresh();

			// Start throws if a transition is still pending, so wait for a settled state first.
			WaitForPendingState(new TimeSpan(0, 5, 0));	

			_service.Start(args);

			if (waitForStatus)
			{
				_service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 3, 0));
			}
		}

        /// <summary>
        /// Gets the status of the service.
        /// </summary>
        /// <value>The status of the service.</value>
		public ServiceControllerStatus ServiceStatus
		{
			get
			{				
				// Status is cached by the controller, so each read refreshes it first.
				_service.Refresh();

				return _service.Status;
			}
		}		
	}
}
