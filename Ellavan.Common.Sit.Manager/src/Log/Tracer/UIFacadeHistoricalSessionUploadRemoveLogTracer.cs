/*
 * Logs the uploading and removal of a container's historical session for the UI facade. Each entry
 * carries the status time, converted with ToStringAttributeValue, and the container or item key.
 * Started and succeeded calls write Info entries. Failures write Error entries and return false.
 * Per-item upload failures take their trace level from the supplied status level and reject any
 * other level.
 */
using System;
using Ellavan.Common.Sit.Keys;
using StatusLevel = Ellavan.Common.Sit.StatusLevel;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using Ellavan.Common.Sit;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
	internal class UIFacadeHistoricalSessionUploadRemoveLogTracer : IHistoricalSessionUploadRemoveLog
	{
		private readonly ITracer tracer;


		public UIFacadeHistoricalSessionUploadRemoveLogTracer(ITracer tracer)
		{
			this.tracer = tracer;
		}


		#region IHistoricalSessionUploadRemoveLog

		public void UploadingHistoricalSessionStarted(ContainerKey containerKey, DateTime statusDateTime)
		{
			// The status time is argument 0 and the container key argument 1, so every resource
			// text in this class expects time first.
			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.UploadingHistoricalSessionStarted, statusDateTime.ToStringAttributeValue(), containerKey));
        }


		public void UploadingHistoricalSessionSucceded(ContainerKey containerKey, DateTime statusDateTime)
		{
			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.UploadingHistoricalSessionSucceded, statusDateTime.ToStringAttributeValue(), containerKey));
        }


		public bool UploadingHistoricalSessionFailed(ContainerKey containerKey, DateTime statusDateTime, Exception exception)
		{
			// After the time and container key, the line break and the exception follow as
			// arguments 2 and 3.
			tracer.Error(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.UploadingHistoricalSessionFailed, statusDateTime.ToStringAttributeValue(), containerKey, Environment.NewLine, exception));
			// Always false, whatever the exception; the same holds for the other failure methods
			// here.
			return false;
		}


		/// <summary>
		/// Chooses the trace level from statusLevel. Both branches use separate resource texts but
		/// the same argument order: time, item key, line break, exception.
		/// </summary>
		public bool UploadingItemHistoricalSessionFailed(ItemKey itemKey, DateTime statusDateTime, StatusLevel statusLevel, Exception exception)
		{
			switch (statusLevel)
			{
				case StatusLevel.Warning:
					tracer.Warning(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.UploadingItemHistoricalSessionWarning, statusDateTime.ToStringAttributeValue(), itemKey, Environment.NewLine, exception));
					break;

				case StatusLevel.Error:
					tracer.Error(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.UploadingItemHistoricalSessionFailed, statusDateTime.ToStringAttributeValue(), itemKey, Environment.NewLine, exception));
					break;

				default:
					// Any other level throws before anything is logged, so the caller gets
					// ArgumentOutOfRangeException instead of false.
					throw new ArgumentOutOfRangeException("statusLevel", statusLevel, null);
			}

			return false;
		}


		public void RemovingHistoricalSessionStarted(ContainerKey containerKey, DateTime statusDateTime)
		{
			// Same time-then-key argument order as the upload entries.
			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.RemovingHistoricalSessionStarted, statusDateTime.ToStringAttributeValue(), containerKey));
        }


		public void RemovingHistoricalSessionSucceded(ContainerKey containerKey, DateTime statusDateTime)
		{
			tracer.Info(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.RemovingHistoricalSessionSucceded, statusDateTime.ToStringAttributeValue(), containerKey));
        }


		public bool RemoveHistoricalSessionFailed(ContainerKey containerKey, DateTime statusDateTime, Exception exception)
		{
			// Mirrors UploadingHistoricalSessionFailed with the removal resource text.
			tracer.Error(string.Format(File.Log.Tracer.Manager.UIFacadeHistoricalSessionUploadRemoveLogTracer.RemoveHistoricalSessionFailed, statusDateTime.ToStringAttributeValue(), containerKey, Environment.NewLine, exception));
			// Returns false on every call.
			return false;
		}

		#endregion
	}
}
