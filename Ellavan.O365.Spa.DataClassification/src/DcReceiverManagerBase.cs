/*
 * Owns one data-classification receiver per managed object and keeps it in step with incoming
 * configuration. UpdateConfiguration builds or accepts a configuration; the first becomes current
 * at once, later ones wait as pending until a polling GetDcReceiverIfEnabled call compares them
 * with the current one. Changes to the enable flags or REST API settings restart the receiver
 * through Stop and StartReceiver when the caller supplies a start action, while changes to
 * receiver tuning settings only push new settings to the running receiver. A shared source
 * selector and omit set, created on first configuration, back the source and omit methods, and
 * each accepted source change resets the receiver's sources.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Common;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;
using Ellavan.O365.Spa.Core.DataClassification.Model;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.DataClassification
{
	/// <summary>
	/// Create may return null; StartReceiver treats that as a failed start, leaving the manager
	/// inactive with no receiver.
	/// </summary>
	public interface IDcReceiverFactory
	{
		/// <summary>
		/// Creates new dc receiver. 
		/// </summary>
		/// <param name="containerSettings">contains configuration for DC receiver creation</param>
		ISpDcReceiver Create(IDataClassificationConfiguration containerSettings);
	}

	/// <summary>
	/// This class is abstract base class for SharePoint, SharePoint Online and Teams container manager
	/// </summary>
	/// 
	public abstract class DcReceiverManagerBase<TOmitList> : ISpSourceHolder, IOmitHolder<TOmitList>,
		IDcReceiverHealthDataProviderManager, IDisposable
    {
        private readonly ILog _logger;

        /// <summary>
        /// Builds a receiver from the current configuration whenever StartReceiver starts or
        /// restarts one.
        /// </summary>
        private readonly IDcReceiverFactory _dcReceiverFactory;


        /// <summary>
		/// Stores path to the version of received data to validate it. 
		/// </summary>
		private readonly string _ixdevoVersionsFileName;

        /// <summary>
        /// Private lock created per instance in the constructor, distinct from the owner-supplied
        /// _lockPolicy that DcReceiverLockPolicy exposes; several methods hold both at once.
        /// </summary>
        private readonly ILockPolicy _dcReceiverLockPolicy;

        /// <summary>
        /// feature flag of configuration logging
        /// </summary>
        private readonly bool _logConfiguration;

        /// <summary>
        /// flag of dc receiver activity. Access should be synchronized with _dcReceiverLockPolicy.
        /// </summary>
        private volatile bool _receiverIsActive;

        /// <summary>
        /// flag of dc receiver stopping. Access should be synchronized with _dcReceiverLockPolicy. 
        /// </summary>
        private volatile bool _receiverNotStarted;

		/// <summary>
		/// Stores data classification configuration. Access should be synchronized with _dcReceiverLockPolicy.
		/// </summary>
		private IDataClassificationConfiguration _lastConfiguration;

		/// <summary>
		/// Stores next data classification configuration. Access should be synchronized with _dcReceiverLockPolicy.
		/// </summary>
		private IDataClassificationConfiguration _nextConfiguration;

		/// <summary>
		/// An instance of DC receiver. Access should be synchronized with _dcReceiverLockPolicy.
		/// </summary>
		private ISpDcReceiver _dcReceiver;

		// Check and omit list operations

		/// <summary>
		/// Sets of source unspecific omit functions.
		/// </summary>
		private SpDocumentOmitBase<TOmitList> _documentOmit;

        /// <summary>
        /// Sets of source specific omit functions.
        /// </summary>
        private SpSourceSelector _sourceSelector;

        /// <summary>
        /// Set from the configuration's source selector each time StartReceiver gets past its
        /// enable checks; null when that selector does not implement IItemsByScUrlProvider, and
        /// Stop leaves it unchanged.
        /// </summary>
        private IItemsByScUrlProvider _itemByScUrlProvider;
        public IItemsByScUrlProvider ItemByScUrlProvider => _itemByScUrlProvider;

		private void SetItemByScUrlProvider(IItemsByScUrlProvider value)
		{
			_itemByScUrlProvider = value;
		}
		/// <summary>
		/// Non-empty, as the constructor requires; exposed as ManagedObjectId.
		/// </summary>
		private readonly string managedObject;

		/// <summary>
		/// Lock policy supplied by the owner of the manager.
		/// </summary>
		private readonly ILockPolicy _lockPolicy;

		/// <summary>
		/// Factory, lock policy and versions file name must be non-null and managedObject
		/// non-empty, as the Throw helpers check; the logger is stored without a check.
		/// </summary>
		public DcReceiverManagerBase(IDcReceiverFactory dcReceiverFactory, string managedObject, string ixdevoVersionsFileName,
			ILockPolicy lockPolicy, ILog logger, bool enableConfigurationLogging)
		{
			_lockPolicy = Throw.IfNullElseReturn(lockPolicy, nameof(lockPolicy));
			_ixdevoVersionsFileName = Throw.IfNullElseReturn(ixdevoVersionsFileName, nameof(ixdevoVersionsFileName));
			this.managedObject = Throw.IfNullOrEmptyElseReturn(managedObject, nameof(managedObject));
			_dcReceiverFactory = Throw.IfNullElseReturn(dcReceiverFactory, nameof(dcReceiverFactory));
			_dcReceiverLockPolicy = new MonitorResourceLock();
			_logger = logger;
			_logConfiguration = enableConfigurationLogging;
		}

		/// <summary>
		/// Manager managedObject URL.
		/// </summary>
		public string ManagedObjectId => managedObject;

		/// <summary>
		/// Returns the owner's lock, not the private _dcReceiverLockPolicy; GetDcReceiverIfEnabled,
		/// IsClassifierEnabled, Stop and StartReceiver all hold it.
		/// </summary>
		public ILockPolicy DcReceiverLockPolicy => _lockPolicy;

		/// <summary>
		/// Polling entry point that applies pending configuration and returns the receiver to use,
		/// or null. Only callers that pass startDcReceiver can start or restart a receiver; the
		/// action runs once the new receiver is created and marked active.
		/// </summary>
		public ISpDcReceiver GetDcReceiverIfEnabled(Action startDcReceiver = null)
		{
			ISpDcReceiver result;
			using (new AutoLock(DcReceiverLockPolicy))
			{
				// No configuration has arrived yet, so any running receiver is stopped and no
				// receiver is offered.
				if (_lastConfiguration == null)
				{
					_logger.Info("DcReceiverManagerBase::GetDcReceiverIfEnabled");

					Stop();

					_receiverIsActive = false;

					result = null;
				}
				else
				{
					// ConfigutationChanged may promote the pending configuration, so it runs only
					// when a start action is supplied; true means the consumer settings changed
					// and the receiver must be rebuilt.
					var receiverIsRestarted = startDcReceiver != null && ConfigutationChanged();

					// Starts a receiver when a restart is needed or none exists yet, for example
					// on the first poll after the first configuration arrives.
					if (startDcReceiver != null
						&& (receiverIsRestarted || _dcReceiver == null))
					{
						StartReceiver(startDcReceiver, receiverIsRestarted);
					}
					else
					{
						// ReceiverConfigChanged makes the pending configuration current before
						// returning true, so the settings passed below are already the new ones;
						// because it is evaluated before the null check, that promotion happens
						// even with no receiver.
						if (!HasConsumerConfigurationChanged()
							&& ReceiverConfigChanged()
							&& _dcReceiver != null)
                        {
                            using (new AutoLock(_dcReceiverLockPolicy))
                            {
                                _dcReceiver.UpdateSettings(_lastConfiguration.DcReceiverConfiguration.Settings);
                                _logger.Info("DcReceiverManagerBase::GetDcReceiverIfEnabled, settings are updated");
                            }
                        }
                    }

					// Set by StopCallback once an asynchronous stop of the current receiver
					// completes, and cleared only in StartReceiver, right after the factory is
					// called.
					if (_receiverNotStarted)
					{
						_logger.Info("DcReceiverManagerBase::GetDcReceiverIfEnabled, Receiver stopping, returning null, to prevent api reply to old requests");
						result = null;
					}
					else
					{
						if (_dcReceiver == null)
						{
							_logger.Info("DcReceiverManagerBase::GetDcReceiverIfEnabled, DC receiver is not ready. Maybe it's waiting for something?");
						}
						result = _dcReceiver;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Health-data callers pass no start action, so they never start or restart a receiver,
		/// although pending tuning settings can still be applied.
		/// </summary>
		ISpDcReceiver IDcReceiverHealthDataProviderManager.GetDcReceiverIfEnabled() => GetDcReceiverIfEnabled();
		/// <summary>
		/// The same selector and omit set, created on the first call, are passed to every
		/// configuration built here.
		/// </summary>
		public void UpdateConfiguration(IACNode ddcNode, IACNode collectorsNode)
		{
			using (new AutoLock(_dcReceiverLockPolicy))
			{
				if (_sourceSelector == null)
				{
					_sourceSelector = new SpSourceSelector(new TenantInfoFactory());
				}

				if (_documentOmit == null)
				{
					_documentOmit = CreateDocumentOmit();
				}

				var validator = new IxdevoVersionValidator(_ixdevoVersionsFileName);

				// Builds the configuration from the two configuration nodes, using the shared
				// selector, omit set and an IXDEVO version validator on _ixdevoVersionsFileName.
				var configuration = SensitiveConfigurationReader.GetDataClassificationConfiguration(
					ddcNode, collectorsNode,
					_sourceSelector, _documentOmit, validator, _logger);

				// Reinitialize configuration.
				SetNextConfiguration(configuration);
			}
		}

		/// <summary>
		/// Takes a ready-made configuration but still creates the shared selector and omit set,
		/// which the source and omit methods need before they do anything.
		/// </summary>
		public void UpdateConfiguration(IDataClassificationConfiguration dataClassificationConfiguration)
		{
			using (new AutoLock(_dcReceiverLockPolicy))
			{
				if (_sourceSelector == null)
				{
					_sourceSelector = new SpSourceSelector(new TenantInfoFactory());
				}

				if (_documentOmit == null)
				{
					_documentOmit = CreateDocumentOmit();
				}

				SetNextConfiguration(dataClassificationConfiguration);
			}
		}

		/// <summary>
		/// True only after StartReceiver created a receiver and before a stop clears
		/// _receiverIsActive or StopCallback sets _receiverNotStarted.
		/// </summary>
		public bool IsClassifierEnabled()
		{
			using (new AutoLock(DcReceiverLockPolicy))
			{
				var result = _receiverIsActive && !_receiverNotStarted;
				return result;
			}
		}

		/// <summary>
		/// Returns the applied configuration, null before the first update; a pending configuration
		/// is not visible here until promoted.
		/// </summary>
		public IDataClassificationConfiguration GetConfiguration()
		{
			using (new AutoLock(_dcReceiverLockPolicy))
			{
				return _lastConfiguration;
			}
		}

		/// <summary>
		/// Returns false until the first UpdateConfiguration creates the selector; when the
		/// selector accepts the source, the running receiver, if any, reloads its sources.
		/// </summary>
		public bool AddSource(String tenantName, HostItemKey itemKey)
		{
			if (_sourceSelector == null)
			{
				return false;
			}

			if (this._sourceSelector.AddSource(tenantName, itemKey))
			{
				_dcReceiver?.ResetSources();
				return true;
			}

			return false;
		}

		public bool RemoveSource(HostItemKey itemKey)
		{
			if (_sourceSelector == null)
			{
				return false;
			}

			if (!this._sourceSelector.RemoveSource(itemKey))
			{
				this._logger.Info("Trying to remove not existing source will not restart ixdevo receiver, file = " + itemKey.ItemValue);
				return false;
			}

			_dcReceiver?.ResetSources();
			this._logger.Info("Resetting ixdevo receiver after removing source, file = " + itemKey.ItemValue);
			return true;
		}

		/// <summary>
		/// Returns the keys the selector dropped, or an empty array before the first
		/// UpdateConfiguration.
		/// </summary>
		public System.Collections.Generic.IReadOnlyCollection<HostItemKey> RemoveObsoleteItems(
			System.Collections.Generic.IReadOnlyList<HostItemKey> currentItemKeys)
		{
			if (_sourceSelector == null)
			{
				_logger.Info("Sources are not initialized");
				return Array.Empty<HostItemKey>();
			}

			var removedItems = _sourceSelector.RemoveObsoleteItems(currentItemKeys);
			// Resets sources once for the whole batch rather than per removed item.
			if (removedItems.Count > 0)
			{
				_dcReceiver?.ResetSources();
			}

			HostItemKey itemKey = default;

			foreach (var removedItem in removedItems)
			{
				itemKey = removedItem;
				_logger.Info("Resetting ixdevo receiver after removing source, file = " + itemKey.ItemValue);
			}

			return removedItems;
		}
		public bool UpdateSourcePatterns(HashSet<String> patterns, HostItemKey itemKey)
		{
			if (_sourceSelector == null)
			{
				return false;
			}

			if (this._sourceSelector.UpdateSourcePatterns(patterns, itemKey))
			{
				_dcReceiver?.ResetSources();
				return true;
			}

			return false;
		}
		public void UpdateOmits(TOmitList omits, HostItemKey itemKey)
		{
			// Does nothing before the first UpdateConfiguration; the field is read once into a
			// local so the null check and the call use the same instance.
			var documentOmit = _documentOmit;
			if (documentOmit == null)
			{
				return;
			}

			documentOmit.UpdateOmits(omits, itemKey);
		}

		public void RemoveOmits(HostItemKey itemKey)
		{
			var documentOmit = _documentOmit;
			if (documentOmit == null)
			{
				return;
			}

			documentOmit.RemoveOmits(itemKey);
		}
		/// <summary>
		/// Requests an asynchronous stop, waits briefly for it to finish, then drops the receiver
		/// either way; also used by Dispose and before every start.
		/// </summary>
		public void Stop()
		{
			using (new AutoLock(DcReceiverLockPolicy))
			{
				var receiver = _dcReceiver;
				if (_receiverIsActive)
				{
					receiver?.StopAsync(() =>
					{
						// The callback may run after this manager has moved on: if it still holds
						// this receiver, StopCallback marks the manager stopped; otherwise only
						// the old receiver is disposed, so a newer receiver's flags are untouched.
						if (ReferenceEquals(_dcReceiver, receiver))
						{
							StopCallback();
						}
						else
						{
							receiver.Dispose();
						}
					});
				}

				const int maxIterations = 10;
				const int idleMilliseconds = 100;
				// Waits up to 10 × 100 ms, about one second, for StopCallback to clear
				// _receiverIsActive; the field is volatile so this loop sees the write made on the
				// callback's thread.
				for (var iteration = 0; _receiverIsActive && (iteration < maxIterations); iteration++)
				{
					Thread.Sleep(idleMilliseconds);
				}

				// If the stop has not completed within the wait, the manager still marks itself
				// inactive and forgets the receiver; a later callback then finds a different
				// reference and only disposes the old receiver.
				_receiverIsActive = false;
				_dcReceiver = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// Start receiver using last _lastConfiguration
		/// </summary>
		private void StartReceiver(Action startDcReceiver, bool receiverIsRestarted)
		{
			// Stop takes DcReceiverLockPolicy again while it is already held here, so that lock
			// must allow re-entry by the same thread.
			using (new AutoLock(_dcReceiverLockPolicy))
			using (new AutoLock(DcReceiverLockPolicy))
			{
				// Any existing receiver is stopped first, so the manager holds at most one
				// receiver.
				Stop();

				// Do not start dc receiver in case nothing to receive using data classification service.
				if (!_lastConfiguration.ClassifierConfiguration.Enabled
					|| !_lastConfiguration.ClassifierConfiguration.EnabledForSearch
					|| string.IsNullOrEmpty(_lastConfiguration.ClassifierConfiguration.Host)
					|| string.IsNullOrEmpty(_lastConfiguration.ClassifierConfiguration.UserName))
				{
					// While no receiver exists each poll with a start action retries this start,
					// so logging only on a restart keeps a disabled configuration from logging on
					// every poll.
					if (receiverIsRestarted)
					{
						_logger.Info("DcReceiverManagerBase::GetDcReceiverIfEnabled: Stop receiver: Nothing to receive from classification service.");
					}

					_receiverIsActive = false;

					return;
				}

                // The as cast yields null when the selector is not an IItemsByScUrlProvider.
                SetItemByScUrlProvider(_lastConfiguration.DcReceiverConfiguration.SourceSelector as IItemsByScUrlProvider);

                _dcReceiver = _dcReceiverFactory.Create(_lastConfiguration);
				// Clears the flag set by a completed stop, so GetDcReceiverIfEnabled offers the
				// new receiver.
				_receiverNotStarted = false;

				if (_dcReceiver == null)
				{
					// Do not start dc receiver in case of some unknown error.
					// The error should be logged in derived/creation method.

					_receiverIsActive = false;

					_logger.Info("DcReceiverManagerBase::GetDcReceiverIfEnabled: Classifier cannot be created");
					return;
				}

				_receiverIsActive = true;

				_logger.Info("DcReceiverManagerBase::GetDcReceiverIfEnabled: Start receiving");

				// Runs last, after _dcReceiver and _receiverIsActive are set, and still under both
				// locks.
				startDcReceiver();

				return;
			}
		}

		/// <summary>
		/// The first configuration becomes current immediately and is logged; later ones replace
		/// any earlier pending one, so only the latest update waits in _nextConfiguration.
		/// </summary>
		private void SetNextConfiguration(IDataClassificationConfiguration configuration)
		{
			if (_lastConfiguration == null)
			{
				_lastConfiguration = configuration;

				if (_logConfiguration)
				{
					configuration.LogConfiguration(_logger);
				}
			}
			else
			{
				_nextConfiguration = configuration;
			}
		}

        /// <summary>
        /// Called once, from the first UpdateConfiguration, under the private lock.
        /// </summary>
        protected abstract SpDocumentOmitBase<TOmitList> CreateDocumentOmit();
        /// <summary>
        /// Compare new configuration with previous, take new configuration if something changes
        /// </summary>
        /// <returns>true if receiver needs restart, returned here if something in new configuration is changed</returns>
        private bool ConfigutationChanged()
		{
			// Returns true only for consumer changes, for which the caller rebuilds the receiver.
			// Example: if only Host differs, AreClassificationApiParametersChanged holds, the new
			// configuration becomes current and false is returned, so the running receiver is
			// kept.
			using (new AutoLock(_dcReceiverLockPolicy))
			{
				if (_nextConfiguration == null)
				{
					return false;
				}

				// Checked first, so AreClassificationApiParametersChanged is reached only with
				// both configurations present.
				if (HasConsumerConfigurationChanged())
				{
					if (_logConfiguration)
					{
						_nextConfiguration.LogConfiguration(_logger);
					}

					// Promotion leaves _nextConfiguration pointing at the same object, so later
					// calls compare it with itself.
					_lastConfiguration = _nextConfiguration;

					return true;
				}
				else if (AreClassificationApiParametersChanged())
				{
					// Settings are pushed only if tuning values differ; ReceiverConfigChanged has
					// already made the new configuration current by then, so the assignment below
					// repeats it.
					if (ReceiverConfigChanged())
					{
						_dcReceiver?.UpdateSettings(_lastConfiguration.DcReceiverConfiguration.Settings);
					}

					if (this._logConfiguration)
					{
						this._nextConfiguration.LogConfiguration(this._logger);
					}

					_lastConfiguration = _nextConfiguration;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true if any api parameter is not equal to api parameter in current configuration
		/// </summary>
		private bool AreClassificationApiParametersChanged() =>
			_lastConfiguration.ClassifierConfiguration.Host != _nextConfiguration.ClassifierConfiguration.Host
			|| _lastConfiguration.ClassifierConfiguration.UserName
				!= _nextConfiguration.ClassifierConfiguration.UserName;

		/// <summary>
		/// Returns true if any config parameter is not equal to config parameter in current configuration
		/// </summary>
		private bool HasConsumerConfigurationChanged()
		{
			// False when nothing is pending, true when no configuration is current yet; otherwise
			// compares the enable flags, UseRestApi and the REST API settings by Equals.
			return _nextConfiguration != null &&
				   (
					   _lastConfiguration == null
					   || _lastConfiguration.ClassifierConfiguration.Enabled != _nextConfiguration.ClassifierConfiguration.Enabled
					   || _lastConfiguration.ClassifierConfiguration.EnabledForSearch != _nextConfiguration.ClassifierConfiguration.EnabledForSearch
					   || _lastConfiguration.ClassifierConfiguration.UseRestApi != _nextConfiguration.ClassifierConfiguration.UseRestApi
					   || !_lastConfiguration.RestApiConfiguration.Equals(_nextConfiguration.RestApiConfiguration));
		}

		/// <summary>
		/// Compare receiver configuration with previous, returns true if configuration changed, take new configuration if something changes
		/// </summary>
		/// <returns>true if receiver needs settings update, returned here if something in new config is changed</returns>
		private bool ReceiverConfigChanged()
		{
			// Tuning values the running receiver can take through UpdateSettings; a difference in
			// any of them makes the pending configuration current.
			if (_nextConfiguration == null) return false;

			using (new AutoLock(_dcReceiverLockPolicy))
			{
				// VacuumRatio uses a tolerance of the new ratio times double.Epsilon, the smallest
				// positive double, so the tolerance is effectively zero: 0.2 against 0.25 differ
				// by 0.05 and count as changed.
				if (_lastConfiguration == null
					|| _lastConfiguration.DcReceiverConfiguration.Settings.ReConsumeInterval != _nextConfiguration.DcReceiverConfiguration.Settings.ReConsumeInterval
					|| _lastConfiguration.DcReceiverConfiguration.Settings.EmptySourceReadInterval != _nextConfiguration.DcReceiverConfiguration.Settings.EmptySourceReadInterval
					|| _lastConfiguration.DcReceiverConfiguration.Settings.OldDataDeleteInterval != _nextConfiguration.DcReceiverConfiguration.Settings.OldDataDeleteInterval
					|| _lastConfiguration.DcReceiverConfiguration.Settings.OldDataRetention != _nextConfiguration.DcReceiverConfiguration.Settings.OldDataRetention
					|| _lastConfiguration.DcReceiverConfiguration.Settings.SourceListUpdateInterval != _nextConfiguration.DcReceiverConfiguration.Settings.SourceListUpdateInterval
					|| Math.Abs(_lastConfiguration.DcReceiverConfiguration.Settings.VacuumRatio - _nextConfiguration.DcReceiverConfiguration.Settings.VacuumRatio) > _nextConfiguration.DcReceiverConfiguration.Settings.VacuumRatio * double.Epsilon
					|| _lastConfiguration.DcReceiverConfiguration.Settings.DocumentReadPageSize != _nextConfiguration.DcReceiverConfiguration.Settings.DocumentReadPageSize
					|| _lastConfiguration.DcReceiverConfiguration.Settings.DocumentRemoveBatchSize != _nextConfiguration.DcReceiverConfiguration.Settings.DocumentRemoveBatchSize
					|| _lastConfiguration.DcReceiverConfiguration.Settings.DocumentSearchBatchSize != _nextConfiguration.DcReceiverConfiguration.Settings.DocumentSearchBatchSize
					|| _lastConfiguration.DcReceiverConfiguration.Settings.DocumentStoreBatchSize != _nextConfiguration.DcReceiverConfiguration.Settings.DocumentStoreBatchSize
					|| _lastConfiguration.DcReceiverConfiguration.Settings.DbExclusiveLock != _nextConfiguration.DcReceiverConfiguration.Settings.DbExclusiveLock
					|| _lastConfiguration.DcReceiverConfiguration.Settings.ThrowBusyException != _nextConfiguration.DcReceiverConfiguration.Settings.ThrowBusyException)
				{
					if (_logConfiguration)
					{
						_nextConfiguration.LogConfiguration(_logger);
					}

					_lastConfiguration = _nextConfiguration;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Completion path for stopping the current receiver: disposes it and sets the flags that
		/// end Stop's wait loop and make GetDcReceiverIfEnabled return null until the next
		/// StartReceiver.
		/// </summary>
		private void StopCallback()
		{
			_dcReceiver?.Dispose();
			this._receiverNotStarted = true;
			this._receiverIsActive = false;

			_logger.Info("DcReceiverManagerBase::Stop: Done");
		}
	}
}
