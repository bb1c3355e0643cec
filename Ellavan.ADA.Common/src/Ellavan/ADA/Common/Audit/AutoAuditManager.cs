/*
 * Runs an automatic audit job on a background thread and later waits for it. StartAutoAudit()
 * reads the task's flags and stored settings, then builds the job's settings and error handler. It
 * hands these to the overload that starts the impersonated thread kept in _auditThread.
 * WaitForAutoAuditResults joins that thread with a timeout, so Start must come first; otherwise
 * waiting only traces that there is no thread. The Start and Wait methods catch and trace their
 * exceptions, so these calls do not throw to the caller.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Settings;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Impersonation;
namespace Ellavan.ADA.Common.Audit
{
	public class AutoAuditManager
	{
		private Thread _auditThread;
		private CTaskInfo _taskInfo;
		private ILogger _logger;
		public AutoAuditManager(CTaskInfo taskInfo, ILogger logger)
		{
			_taskInfo = taskInfo;
			_logger = logger;
		}

		public void StartAutoAudit()
		{
			Trace.TraceInformation("<StartAutoAudit>..");
			try
			{
				// Nothing runs unless at least one of the three auto-audit flags is set, and the
				// same test guards the parameterless wait.
				if (_taskInfo.ADAutoAuditEnabled || _taskInfo.EXCAutoAuditEnabledForProvider || _taskInfo.GPAutoAuditEnabledForProvider)
				{
					AutoAuditSettingsManager autoAuditSettingsManager = new AutoAuditSettingsManager(_taskInfo);
					// Two distinct AutoAuditSettings types are used here. The stored, fully
					// qualified one supplies MaxLogSizeKb, and the other is built from the task's
					// domain and processing account.
					Ellavan.ADA.Common.Settings.AutoAuditSettings settings = autoAuditSettingsManager.GetSettings();
					AutoAuditSettings auditSettings = new AutoAuditSettings(_taskInfo.DomainName, _taskInfo.DataProcessingAccount.UserName, _taskInfo.DataProcessingAccount.Password);
					auditSettings.ADAutoAuditEnabled = _taskInfo.ADAutoAuditEnabled;
					auditSettings.EXCAutoAuditEnabled = _taskInfo.EXCAutoAuditEnabledForProvider;
					auditSettings.GPAutoAuditEnabled = _taskInfo.GPAutoAuditEnabledForProvider;
					auditSettings.CollectSchema = _taskInfo.CollectSchema;
					auditSettings.MaxLogSize = settings.MaxLogSizeKb;
					AuditErrorHandler errorHandler = new AuditErrorHandler(_logger, new AuditErrorFilter(_taskInfo.DomainName));
					StartAutoAudit(auditSettings, errorHandler);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceInformation("<StartAutoAudit>.. exception occurred: {0}", ex.ToString());
			}
			Trace.TraceInformation("..<StartAutoAudit>");
		}

		public void StartAutoAudit(AutoAuditSettings auditSettings, IErrorHandler<ServiceRecord> errorHandler)
		{
			try
			{
				AutoAuditJob auditJob = new AutoAuditJob(_taskInfo, auditSettings, errorHandler);
				_auditThread = new Thread((ThreadStart)delegate
				{
					// Impersonation is entered on the new thread itself and disposed when RunAudit
					// returns or throws, so the job runs under that context.
					using (ImpersonatorSingleton.Instance.ImpersonateContext())
					{
						auditJob.RunAudit();
					}
				});
				_auditThread.Name = "AutoAudit manager";
				// A background thread, so it does not keep the process alive. Calling Start again
				// replaces _auditThread, and only the newest thread is waited on.
				_auditThread.IsBackground = true;
				_auditThread.Start();
			}
			catch (Exception ex)
			{
				Trace.TraceInformation("<StartAutoAudit>.. exception occurred: {0}", ex.ToString());
			}
		}

		public void WaitForAutoAuditResults()
		{
			try
			{
				if (_taskInfo.ADAutoAuditEnabled || _taskInfo.EXCAutoAuditEnabledForProvider || _taskInfo.GPAutoAuditEnabledForProvider)
				{
					WaitForAutoAuditResults(Singleton<RegistryKeysManager>.Instance.ManagementObjectKeys.AutoAuditThreadTimeout);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("<WaitForAutoAuditResults>.. exception occurred: {0}", ex.ToString());
			}
		}

		public void WaitForAutoAuditResults(int timeout)
		{
			Trace.TraceInformation("..<WaitForAutoAuditResults>");
			try
			{
				// A thread that already finished is no longer alive, so it takes the same path as
				// having no thread at all.
				if (_auditThread != null && _auditThread.IsAlive)
				{
					// Join waits up to timeout milliseconds. If the time runs out, the thrown
					// exception is caught below and only traced, and the thread keeps running.
					if (!_auditThread.Join(timeout))
					{
						throw new Exception(ADCR_AuditResourcesUI.ExceptionAutoauditThreadTimeout);
					}
					Trace.TraceInformation("<WaitForAutoAuditResults>.. - auto audit thread allocated");
				}
				else
				{
					Trace.TraceInformation("<WaitForAutoAuditResults>.. - auto audit thread is empty");
				}
			}
			catch (Exception ex)
			{
				Trace.TraceInformation("<WaitForAutoAuditResults>.. exception occurred: {0}", ex.ToString());
			}
			Trace.TraceInformation("..<WaitForAutoAuditResults>");
		}
	}
}
