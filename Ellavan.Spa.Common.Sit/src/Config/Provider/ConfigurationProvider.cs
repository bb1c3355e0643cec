/*
 * Three IConfigurationProvider implementations that can be stacked. ConfigurationProvider holds
 * the configuration and audit archive root nodes and, on every Get, builds common and
 * per-container configuration from them through the extractor. ConfigurationProviderCache wraps a
 * provider, keeps the results of its last Refresh and logs what changed.
 * ConfigurationProviderInitializationEventDecorator blocks reads and refreshes until both root
 * nodes have been set once. Node updates flow inward through the Set methods, while consumers call
 * Refresh and then Get; each layer reaches the inner provider through explicit interface casts.
 */
using Common.Logging;
using System;
using System.Linq;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config.Extractor;

namespace Ellavan.Spa.Common.Sit.Config.Provider
{
	internal partial class ConfigurationProvider: IConfigurationProvider
	{
		private readonly IConfigurationExtractor configurationExtractor;

		/// <summary>
		/// Null until the matching Set runs; Get hands whatever is held, null included, to the
		/// extractor.
		/// </summary>
		private IAuditArchiveRootNode auditArchiveRootNode;

		private IConfigurationRootNode configurationRootNode;

		/// <summary>
		/// Consulted by every Set, Get and Refresh through CheckDisposed.
		/// </summary>
		private bool disposed;

		public ConfigurationProvider(IConfigurationExtractor configurationExtractor)
		{
			this.configurationExtractor = Throw.IfNullElseReturn(configurationExtractor, "configurationExtractor");
		}

		public void Set(IConfigurationRootNode configurationRootNode)
		{
			// The previous node is disposed before the new one is stored, so a replaced node must
			// not be used afterwards by the caller.
			this.CheckDisposed();
			((IDisposable)this.configurationRootNode)?.Dispose();
			this.configurationRootNode = configurationRootNode;
		}

		public void Set(IAuditArchiveRootNode auditArchiveRootNode)
		{
			this.CheckDisposed();
			((IDisposable)this.auditArchiveRootNode)?.Dispose();
			this.auditArchiveRootNode = auditArchiveRootNode;
		}

		/// <summary>
		/// Releases both held nodes; the null-conditional calls skip a node that was never set.
		/// </summary>
		private void DisposeNodes()
		{
			((IDisposable)this.configurationRootNode)?.Dispose();
			((IDisposable)this.auditArchiveRootNode)?.Dispose();
		}

		private void CheckDisposed()
		{
			if(this.disposed)
			{
				throw new ObjectDisposedException(null);
			}
		}

		CommonConfiguration IProvider<CommonConfiguration>.Get()
		{
			this.CheckDisposed();
			// Nothing is cached here: each call re-runs extraction on the current nodes, so the
			// result reflects the latest Set. Common configuration is built from both nodes.
			return this.configurationExtractor.GetCommonConfiguration(this.configurationRootNode, this.auditArchiveRootNode);
		}

		void IRefreshableProvider<CommonConfiguration>.Refresh()
		{
			// Nothing to reload, because Get already reads the live nodes; the call only enforces
			// the disposed check.
			this.CheckDisposed();
		}

		System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> IProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>.Get()
		{
			this.CheckDisposed();
			// Container configuration is built from the configuration root node alone; the audit
			// archive node is not passed.
			return this.configurationExtractor.GetContainerConfiguration(this.configurationRootNode);
		}

		void IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>.Refresh()
		{
			this.CheckDisposed();
		}
	}

	internal class ConfigurationProviderCache: IConfigurationProvider
	{
		private readonly ILog log;
		private readonly IConfigurationProvider configurationProvider;
		/// <summary>
		/// Chooses between comparing only targetGuid and comparing every id found in either
		/// dictionary.
		/// </summary>
		private readonly bool logPass;
		private readonly Guid targetGuid;

		/// <summary>
		/// Snapshots from the last Refresh; each stays null until its Refresh has run once.
		/// </summary>
		private CommonConfiguration commonConfiguration;
		private System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> containerConfigurations;

		/// <summary>
		/// Lost from the file; written from its caller (126's container process, which logs only
		/// its own container): the cache that compares and logs the target container alone.
		/// </summary>
		public ConfigurationProviderCache(IConfigurationProvider configurationProvider, ILog log, Guid targetGuid)
			: this(configurationProvider, log, true, targetGuid)
		{
		}

		private ConfigurationProviderCache(
			IConfigurationProvider configurationProvider,
			ILog log,
			bool logPass,
			Guid targetGuid)
		{
			this.configurationProvider = Throw.IfNullElseReturn(configurationProvider, "configurationProvider");
			this.log = Throw.IfNullElseReturn(log, "log");
			this.logPass = logPass;
			this.targetGuid = targetGuid;
		}

		CommonConfiguration IProvider<CommonConfiguration>.Get()
		{
			// Returns the stored snapshot without touching the inner provider, so Refresh must run
			// first to load or update it.
			return this.commonConfiguration;
		}

		void IRefreshableProvider<CommonConfiguration>.Refresh()
		{
			// The inner provider is refreshed before it is read, then the snapshot is swapped and
			// compared with the previous one, which is null on the first call.
			IRefreshableProvider<CommonConfiguration> provider = this.configurationProvider;
			provider.Refresh();
			CommonConfiguration oldConfiguration = this.commonConfiguration;
			this.commonConfiguration = ((IProvider<CommonConfiguration>)provider).Get();
			this.LogCommonConfiguration(oldConfiguration, this.commonConfiguration);
		}

		System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> IProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>.Get()
		{
			return this.containerConfigurations;
		}

		void IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>.Refresh()
		{
			IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>> provider = this.configurationProvider;
			provider.Refresh();
			var oldConfiguration = this.containerConfigurations;
			this.containerConfigurations = ((IProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>)provider).Get();
			this.LogContainerConfiguration(oldConfiguration, this.containerConfigurations);
		}

		private void LogCommonConfiguration(CommonConfiguration oldCommonConfiguration, CommonConfiguration newCommonConfiguration)
		{
			// Equality is decided by comparing public properties through reflection; only a
			// difference produces the Info entry.
			if(!ReflectionEqualityComparer.GetEqualsCheckingPublicProperties(oldCommonConfiguration, newCommonConfiguration))
			{
				// Describes the field, which Refresh has already replaced, so it is the same
				// object as newCommonConfiguration.
				this.log.Info($"Common configuration was changed to {Environment.NewLine}" +
							  $"{ReflectionLogger.GetObjectPublicPropertiesDescription(this.commonConfiguration, typeof(CommonConfiguration))}");
			}
		}

		private void LogContainerConfiguration(System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> oldContainerConfigurations, System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> newContainerConfigurations)
		{
			// Missing dictionaries become empty ones. On the first Refresh every container present
			// is therefore reported as added instead of failing on null.
			oldContainerConfigurations = oldContainerConfigurations ?? new System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>();
			newContainerConfigurations = newContainerConfigurations ?? new System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>();
			// With logPass set, only the container identified by targetGuid is compared; the
			// public constructor always passes true.
			if(this.logPass)
			{
				this.LogContainerConfiguration(oldContainerConfigurations, newContainerConfigurations, this.targetGuid);
				return;
			}
			// Otherwise each id in either dictionary is checked once. For old {A, B} and new {B,
			// C}, A is reported deleted, C added, and B only if its properties differ.
			foreach(Guid key in oldContainerConfigurations.Keys.Union(newContainerConfigurations.Keys))
			{
				this.LogContainerConfiguration(oldContainerConfigurations, newContainerConfigurations, key);
			}
		}

		private void LogContainerConfiguration(System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> oldContainerConfigurations, System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> newContainerConfigurations, Guid targetGuid)
		{
			// TryGetValue leaves the out value null when the id is absent, which the deleted and
			// added branches below rely on.
			oldContainerConfigurations.TryGetValue(targetGuid, out ContainerConfiguration oldValue);
			newContainerConfigurations.TryGetValue(targetGuid, out ContainerConfiguration newValue);
			if(ReflectionEqualityComparer.GetEqualsCheckingPublicProperties(oldValue, newValue))
			{
				return;
			}

			// A missing new value is tested first, so any differing pair whose new side is null is
			// reported as deleted.
			if(newValue == null)
			{
				this.log.Info($"Container configuration with id {targetGuid} was deleted");
			}
			else if(oldValue == null)
			{
				this.log.Info($"Container configuration with id {targetGuid} was added" +
							  $"{Environment.NewLine}{ReflectionLogger.GetObjectPublicPropertiesDescription(newValue, typeof(ContainerConfiguration))}");
			}
			else
			{
				this.log.Info($"Container configuration with id {targetGuid} was changed to" +
							  $"{Environment.NewLine}{ReflectionLogger.GetObjectPublicPropertiesDescription(newValue, typeof(ContainerConfiguration))}");
			}
		}

		/// <summary>
		/// Node updates pass straight to the inner provider; the cache does not refresh itself, so
		/// Get keeps returning the old snapshot until Refresh is called.
		/// </summary>
		public void Set(Ellavan.Spa.Common.Core.Configurations.Nodes.IConfigurationRootNode configurationRootNode)
		{
			((IHolder<Ellavan.Spa.Common.Core.Configurations.Nodes.IConfigurationRootNode>)this.configurationProvider).Set(configurationRootNode);
		}

		public void Set(Ellavan.Spa.Common.Core.Configurations.Nodes.IAuditArchiveRootNode auditArchiveRootNode)
		{
			((IHolder<Ellavan.Spa.Common.Core.Configurations.Nodes.IAuditArchiveRootNode>)this.configurationProvider).Set(auditArchiveRootNode);
		}

		/// <summary>
		/// Disposal is delegated to the inner provider; the cached snapshots stay in place.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)this.configurationProvider).Dispose();
		}
	}

	internal partial class ConfigurationProviderInitializationEventDecorator : IConfigurationProvider
	{
		/// <summary>
		/// Created unsignalled and signalled once both root nodes have been set. Nothing shown
		/// resets it, so once open it stays open.
		/// </summary>
		private readonly System.Threading.ManualResetEvent initializationEvent;
		private readonly IConfigurationProvider configurationProvider;

		private bool disposed;
		/// <summary>
		/// Volatile, so a flag written by one thread's Set is visible to another thread's Set when
		/// it checks both flags.
		/// </summary>
		private volatile bool configurationRootNodeInitialized;
		private volatile bool auditArchiveRootNodeInitialized;

		/// <summary>
		/// Chains to the private constructor so the event exists before the inner provider is
		/// stored; a null provider throws ArgumentNullException.
		/// </summary>
		public ConfigurationProviderInitializationEventDecorator(IConfigurationProvider configurationProvider) : this()
		{
			this.configurationProvider = configurationProvider ?? throw new ArgumentNullException("configurationProvider");
		}

		private ConfigurationProviderInitializationEventDecorator()
		{
			this.initializationEvent = new System.Threading.ManualResetEvent(false);
		}

		void IHolder<Ellavan.Spa.Common.Core.Configurations.Nodes.IConfigurationRootNode>.Set(Ellavan.Spa.Common.Core.Configurations.Nodes.IConfigurationRootNode configurationRootNode)
		{
			this.CheckDisposed();
			((IHolder<Ellavan.Spa.Common.Core.Configurations.Nodes.IConfigurationRootNode>)this.configurationProvider).Set(configurationRootNode);
			// The node is forwarded before the flag is raised, so readers released by the event
			// find it already stored in the inner provider.
			this.SetConfigurationRootNodeInitializationEvent();
		}

		void IHolder<Ellavan.Spa.Common.Core.Configurations.Nodes.IAuditArchiveRootNode>.Set(Ellavan.Spa.Common.Core.Configurations.Nodes.IAuditArchiveRootNode auditArchiveRootNode)
		{
			this.CheckDisposed();
			((IHolder<Ellavan.Spa.Common.Core.Configurations.Nodes.IAuditArchiveRootNode>)this.configurationProvider).Set(auditArchiveRootNode);
			this.SetAuditArchiveConfigurationRootNodeInitializationEvent();
		}

		void IRefreshableProvider<CommonConfiguration>.Refresh()
		{
			this.CheckDisposed();
			// Blocks with no timeout until both nodes are set; if one never arrives, the caller
			// waits indefinitely.
			this.WaitForAllNodesInitialization();
			((IRefreshableProvider<CommonConfiguration>)this.configurationProvider).Refresh();
		}

		void IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>.Refresh()
		{
			this.CheckDisposed();
			this.WaitForAllNodesInitialization();
			((IRefreshableProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>)this.configurationProvider).Refresh();
		}

		CommonConfiguration IProvider<CommonConfiguration>.Get()
		{
			this.CheckDisposed();
			this.WaitForAllNodesInitialization();
			return ((IProvider<CommonConfiguration>)this.configurationProvider).Get();
		}

		System.Collections.Generic.Dictionary<Guid, ContainerConfiguration> IProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>.Get()
		{
			this.CheckDisposed();
			this.WaitForAllNodesInitialization();
			return ((IProvider<System.Collections.Generic.Dictionary<Guid, ContainerConfiguration>>)this.configurationProvider).Get();
		}

		private void SetConfigurationRootNodeInitializationEvent()
		{
			this.configurationRootNodeInitialized = true;
			this.TryToSetMainInitializationEvent();
		}

		private void SetAuditArchiveConfigurationRootNodeInitializationEvent()
		{
			this.auditArchiveRootNodeInitialized = true;
			this.TryToSetMainInitializationEvent();
		}

		private void TryToSetMainInitializationEvent()
		{
			// Whichever Set completes the pair opens the gate. Setting the configuration root
			// first gives flags (true, false) and no signal; the later audit archive Set makes
			// both true and releases every waiter. Later Sets signal the already-set event again.
			if(this.configurationRootNodeInitialized && this.auditArchiveRootNodeInitialized)
			{
				this.initializationEvent.Set();
			}
		}

		private void WaitForAllNodesInitialization()
		{
			this.initializationEvent.WaitOne();
		}

		private void CleanupInitializationEvent()
		{
			// Releases the wait handle; a wait after this throws ObjectDisposedException instead
			// of blocking.
			this.initializationEvent.Dispose();
		}

		private void CheckDisposed()
		{
			// Every Get, Refresh and Set in this decorator starts with this check before
			// forwarding or waiting.
			if(this.disposed)
			{
				throw new ObjectDisposedException(null);
			}
		}
	}
}
