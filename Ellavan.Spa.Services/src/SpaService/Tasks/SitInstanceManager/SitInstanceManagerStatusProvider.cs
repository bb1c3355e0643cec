/*
 * Reads and writes the snapshot manager's task state through a storage accessor, holding the lock
 * policy around every public call. GetInitialState converts a stored active state into a finished
 * one and writes the result back only when it changed. Missing storage reads as a default Idle
 * status, and every write stamps the current UTC time.
 */
using System;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
	public class SitInstanceManagerStatusProvider : ISitInstanceManagerStatusProvider
	{
		private ILockPolicy m_lockPolicy;

		private IStorageAccessor<SitInstanceManagerStatus> m_statusAccessor;

		private readonly ILog m_log = LogManager.GetCurrentClassLogger();

		public SitInstanceManagerStatusProvider(IStorageAccessor<SitInstanceManagerStatus> statusAccessor, ILockPolicy lockPolicy)
		{
			m_statusAccessor = statusAccessor;
			m_lockPolicy = lockPolicy;
		}

		public SitInstanceManagerStatus GetInitialState()
		{
			SitInstanceManagerStatus retVal;
			InstanceTaskStates tmpState;
			m_log.Info("Getting initial task state");
			using AutoLock locker = new AutoLock(m_lockPolicy);
			retVal = GetStateInternal();
			tmpState = ModifyTaskState(retVal);
			// Unchanged states such as Idle or Completed are returned without being written back,
			// which keeps their stored update time.
			if (tmpState == retVal.State)
			{
				return retVal;
			}
			SetStateInternal(tmpState);
			// The status is read again so the caller gets the newly stored update time.
			return GetStateInternal();
		}

		public SitInstanceManagerStatus GetState()
		{
			using AutoLock locker = new AutoLock(m_lockPolicy);
			return GetStateInternal();
		}

		/// <summary>
		/// Running and Waiting map to Failed and Canceling maps to Cancelled; every other state
		/// maps to itself.
		/// </summary>
		private InstanceTaskStates ModifyTaskState(SitInstanceManagerStatus status)
		{
			return status.State switch
			{
				InstanceTaskStates.Running => InstanceTaskStates.Failed, 
				InstanceTaskStates.Waiting => InstanceTaskStates.Failed, 
				InstanceTaskStates.Canceling => InstanceTaskStates.Cancelled, 
				_ => status.State, 
			};
		}

		/// <summary>
		/// Expects the caller to hold the lock; a null result from storage becomes a new default
		/// status and is not saved.
		/// </summary>
		private SitInstanceManagerStatus GetStateInternal()
		{
			SitInstanceManagerStatus status = m_statusAccessor.Get();
			if (status == null)
			{
				status = new SitInstanceManagerStatus();
			}
			m_log.Info("Current state of the task: " + status.ToString());
			return status;
		}

		public void SetState(InstanceTaskStates state)
		{
			using AutoLock locker = new AutoLock(m_lockPolicy);
			SetStateInternal(state);
		}

		/// <summary>
		/// A fresh status object is stored on every call, so the update time changes even when the
		/// state does not; the caller must hold the lock.
		/// </summary>
		private void SetStateInternal(InstanceTaskStates state)
		{
			System.DateTime UpdateTime = System.DateTime.UtcNow;
			SitInstanceManagerStatus status = new SitInstanceManagerStatus(state, UpdateTime);
			m_statusAccessor.Set(status);
			m_log.Info("set the task to a new state: " + status.ToString());
		}
	}
}
