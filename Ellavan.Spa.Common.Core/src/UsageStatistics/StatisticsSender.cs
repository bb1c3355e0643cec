/*
 * Sends a statistics object through a sender built by a factory from the collector statistics
 * library. The factory's messages and any send failure are logged through a logger that prefixes
 * each message with the container id.
 */
using System;
using Ellavan.Spa.Common.Logs;
using Common.Logging;

namespace Ellavan.Spa.Common.Core.UsageStatistics
{
	public class StatisticsSender<T>
	{
		public StatisticsSender(Guid containerId)
		{
			this.logger = CreateLogger(containerId);
		}

		public void Send(T statistics)
		{
			try
			{
				// A new factory and sender are created on every call, and any exception from them
				// is logged as a warning and not rethrown.
				new Ellavan.Common.CollectorStatistics.StatisticsSenderToAuditCoreFactory
				(
					LogMessageDebugAction,
					LogMessageInfoAction,
					null //ignore log errors
				)
				.CreateSender()
				.Send(statistics);
			}
			catch (Exception exception)
			{
				this.logger.Warn($"Failed to send a service statistics, exception: {exception}");
			}
		}

		private void LogMessageInfoAction(string message)
		{
			this.logger.Info("Service StatisticsSender. " + message);
		}

		private void LogMessageDebugAction(string message)
		{
			this.logger.Info("Service StatisticsSender. " + message);
		}

		private static ILog CreateLogger(Guid containerId)
		{
			// The lambda prefixes its input with the container id in the form "ContainerId. {id} -
			// {message}".
			return new LogMessageDecorator(LogManager.GetCurrentClassLogger(), _ => $"ContainerId. {containerId} - {_}");
		}

		private readonly ILog logger;
	}
}
