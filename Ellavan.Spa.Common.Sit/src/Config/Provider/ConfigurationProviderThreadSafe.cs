/*
 * Wraps another configuration provider and forwards every holder, provider, refresh and dispose
 * call to it, each call inside its own lock policy. Every forwarded call builds an AutoLock from
 * the policy for that operation, makes the call on the wrapped provider, and disposes the AutoLock
 * in a finally block. All seven policies start as NoLockPolicy and can be replaced through their
 * setters, so the instance adds no locking until callers assign other policies.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.Spa.Common.Sit.Config.Provider
{
	internal class ConfigurationProviderThreadSafe : IConfigurationProvider, IConfigurationNodesHolder, IHolder<IConfigurationRootNode>, IHolder<IAuditArchiveRootNode>, IDisposable, IRefreshableProvider<CommonConfiguration>, IProvider<CommonConfiguration>, IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>, IProvider<Dictionary<Guid, ContainerConfiguration>>
	{
		/// <summary>
		/// The wrapped provider, fixed at construction and the target of every forwarded call.
		/// </summary>
		private readonly IConfigurationProvider provider;

		/// <summary>
		/// There is one policy field per operation, so each kind of call can be guarded separately.
		/// Giving several properties the same policy instance makes those operations go through
		/// that one policy.
		/// </summary>
		private ILockPolicy setConfigurationRootNodeLockPolicy;

		private ILockPolicy setAuditArchiveRootNodeLockPolicy;

		private ILockPolicy getCommonConfigurationLockPolicy;

		private ILockPolicy refreshCommonConfigurationLockPolicy;

		private ILockPolicy getContainerConfigurationLockPolicy;

		private ILockPolicy refreshContainerLockPolicy;

		private ILockPolicy disposeLockPolicy;

		public ILockPolicy SetConfigurationRootNodeLockPolicy
		{
			get
			{
				return setConfigurationRootNodeLockPolicy;
			}
			set
			{
				setConfigurationRootNodeLockPolicy = value;
			}
		}

		public ILockPolicy SetAuditArchiveRootNodeLockPolicy
		{
			get
			{
				return setAuditArchiveRootNodeLockPolicy;
			}
			set
			{
				setAuditArchiveRootNodeLockPolicy = value;
			}
		}

		public ILockPolicy GetCommonConfigurationLockPolicy
		{
			get
			{
				return getCommonConfigurationLockPolicy;
			}
			set
			{
				getCommonConfigurationLockPolicy = value;
			}
		}

		public ILockPolicy RefreshCommonConfigurationLockPolicy
		{
			get
			{
				return refreshCommonConfigurationLockPolicy;
			}
			set
			{
				refreshCommonConfigurationLockPolicy = value;
			}
		}

		public ILockPolicy GetContainerConfigurationLockPolicy
		{
			get
			{
				return getContainerConfigurationLockPolicy;
			}
			set
			{
				getContainerConfigurationLockPolicy = value;
			}
		}

		public ILockPolicy RefreshContainerLockPolicy
		{
			get
			{
				return refreshContainerLockPolicy;
			}
			set
			{
				refreshContainerLockPolicy = value;
			}
		}

		public ILockPolicy DisposeLockPolicy
		{
			get
			{
				return disposeLockPolicy;
			}
			set
			{
				disposeLockPolicy = value;
			}
		}

		/// <summary>
		/// Chains to the private constructor first, so all seven policies are already set to
		/// NoLockPolicy before the wrapped provider is stored.
		/// </summary>
		public ConfigurationProviderThreadSafe(IConfigurationProvider configurationProvider)
			: this()
		{
			provider = Throw.IfNullElseReturn(configurationProvider, "\u0003\u1c7e\udbfd\udc271\ud8a5\udc6e\ubd58\u1dba\brセ侎\u303eᩓ盖ኣ䫽⠋");
		}

		private ConfigurationProviderThreadSafe()
		{
			SetConfigurationRootNodeLockPolicy = new NoLockPolicy();
			SetAuditArchiveRootNodeLockPolicy = new NoLockPolicy();
			GetCommonConfigurationLockPolicy = new NoLockPolicy();
			RefreshCommonConfigurationLockPolicy = new NoLockPolicy();
			GetContainerConfigurationLockPolicy = new NoLockPolicy();
			RefreshContainerLockPolicy = new NoLockPolicy();
			DisposeLockPolicy = new NoLockPolicy();
		}

		public void Set(IConfigurationRootNode node)
		{
			// The AutoLock is created before the try block, so if its constructor throws, the
			// finally block is not entered and the wrapped Set is not called.
			AutoLock autoLock = new AutoLock(SetConfigurationRootNodeLockPolicy);
			try
			{
				((IHolder<IConfigurationRootNode>)provider).Set(node);
			}
			finally
			{
				// Runs even when the wrapped Set throws, so a failure cannot leave the AutoLock
				// undisposed.
				autoLock.Dispose();
			}
		}

		public void Set(IAuditArchiveRootNode node)
		{
			AutoLock autoLock = new AutoLock(SetAuditArchiveRootNodeLockPolicy);
			try
			{
				((IHolder<IAuditArchiveRootNode>)provider).Set(node);
			}
			finally
			{
				autoLock.Dispose();
			}
		}

		/// <summary>
		/// Implemented explicitly because the class also implements
		/// IProvider&lt;Dictionary&lt;Guid, ContainerConfiguration&gt;&gt;, whose Get differs only
		/// by return type. Callers must reach this one through an
		/// IProvider&lt;CommonConfiguration&gt; reference.
		/// </summary>
		CommonConfiguration IProvider<CommonConfiguration>.Get()
		{
			AutoLock autoLock = new AutoLock(GetCommonConfigurationLockPolicy);
			try
			{
				CommonConfiguration commonConfiguration = ((IProvider<CommonConfiguration>)provider).Get();
				// The result is fetched under the policy, but finally disposes the AutoLock before
				// the caller receives it, so the caller's use of the returned object happens
				// outside the lock.
				return commonConfiguration;
			}
			finally
			{
				autoLock.Dispose();
			}
		}

		/// <summary>
		/// Explicit for the same reason as Get: both IRefreshableProvider interfaces declare a
		/// parameterless void Refresh, so each needs its own explicit implementation.
		/// </summary>
		void IRefreshableProvider<CommonConfiguration>.Refresh()
		{
			AutoLock autoLock = new AutoLock(RefreshCommonConfigurationLockPolicy);
			try
			{
				((IRefreshableProvider<CommonConfiguration>)provider).Refresh();
			}
			finally
			{
				autoLock.Dispose();
			}
		}

		/// <summary>
		/// Same pattern as the CommonConfiguration Get, but under
		/// GetContainerConfigurationLockPolicy. The dictionary reference comes straight from the
		/// wrapped provider and is handed back after the AutoLock is disposed.
		/// </summary>
		Dictionary<Guid, ContainerConfiguration> IProvider<Dictionary<Guid, ContainerConfiguration>>.Get()
		{
			AutoLock autoLock = new AutoLock(GetContainerConfigurationLockPolicy);
			try
			{
				Dictionary<Guid, ContainerConfiguration> dictionary = ((IProvider<Dictionary<Guid, ContainerConfiguration>>)provider).Get();
				return dictionary;
			}
			finally
			{
				autoLock.Dispose();
			}
		}

		void IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>.Refresh()
		{
			AutoLock autoLock = new AutoLock(RefreshContainerLockPolicy);
			try
			{
				((IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>>)provider).Refresh();
			}
			finally
			{
				autoLock.Dispose();
			}
		}

		/// <summary>
		/// Forwards disposal to the wrapped provider under DisposeLockPolicy; the policy objects
		/// themselves are not disposed here.
		/// </summary>
		public void Dispose()
		{
			AutoLock autoLock = new AutoLock(DisposeLockPolicy);
			try
			{
				((IDisposable)provider).Dispose();
			}
			finally
			{
				autoLock.Dispose();
			}
		}
	}
}
