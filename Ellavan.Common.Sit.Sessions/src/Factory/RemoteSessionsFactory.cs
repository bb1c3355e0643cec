/*
 * Builds collector sessions over a remote root path and, when the configuration asks for it, wraps
 * them so that work runs under a custom account. RefreshCoreIfNeeded reads both the root path and
 * the RemoteSessionsConfiguration. It rebuilds when forced or when either value differs from the
 * last one it used; both are stored in fields after a successful build. The impersonation token is
 * not fetched at build time: a policy asks the ImpersonationCache for it each time the decorator
 * needs one. The static method registers a reader-decorator factory with
 * SnapshotHolderImpersonatingDecorator.
 */
using System;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.PersistentDictionary;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.RefreshableProvider;
using Ellavan.Common.Sit.Sessions.CollectorSessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Decorator;
using Ellavan.Common.Sit.Sessions.Configuration;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Sessions.SnapshotHolder.Decorator;

namespace Ellavan.Common.Sit.Sessions.Factory
{
	public class RemoteSessionsFactory : RefreshProviderBase<ICollectorSessions>
	{
		private readonly IProvider<string> sessionsRootPathProvider;
		private readonly IProvider<RemoteSessionsConfiguration> remoteSessionsConfigurationProvider;
		private readonly ILockPolicy<string> lockPolicy;
		private readonly IFileOperators fileOperatorsForRawData;
		private readonly IFileOperators fileOperatorsForReadableData;
		private readonly ImpersonationCache impersonationCache;
		private string newestRootPath;
		private RemoteSessionsConfiguration newestRemoteSessionsConfiguration;
		/// <summary>
		/// Key types for the historical-key dictionaries; ZeroSessionSnapshotKey is absent because
		/// this factory builds no zero-key dictionaries.
		/// </summary>
		private readonly Type[] rawDataCommonWritableObjectsTypes = new Type[] { typeof(HistoricalSessionSnapshotKey), typeof(ItemKey), typeof(ContainerKey) };

		public RemoteSessionsFactory(IProvider<string> sessionsRootPathProvider, IProvider<RemoteSessionsConfiguration> remoteSessionsConfigurationProvider, ILockPolicy<string> lockPolicy, IFileOperators fileOperatorsForRawData, IFileOperators fileOperatorsForReadableData, ImpersonationCache impersonationCache)
		{
			// The first three arguments are checked in nested order and the last three inline, so
			// the exception always names the first null argument.
			if (sessionsRootPathProvider != null)
			{
				this.sessionsRootPathProvider = sessionsRootPathProvider;
				if (remoteSessionsConfigurationProvider != null)
				{
					this.remoteSessionsConfigurationProvider = remoteSessionsConfigurationProvider;
					if (lockPolicy != null)
					{
						this.lockPolicy = lockPolicy;
						this.fileOperatorsForRawData = (fileOperatorsForRawData ?? throw new ArgumentNullException("fileOperatorsForRawData"));
						this.fileOperatorsForReadableData = (fileOperatorsForReadableData ?? throw new ArgumentNullException("fileOperatorsForReadableData"));
						this.impersonationCache = (impersonationCache ?? throw new ArgumentNullException("impersonationCache"));
						return;
					}
					throw new ArgumentNullException("lockPolicy");
				}
				throw new ArgumentNullException("remoteSessionsConfigurationProvider");
			}
			throw new ArgumentNullException("sessionsRootPathProvider");
		}

		protected override bool RefreshCoreIfNeeded(bool force, ICancellationToken cancellationToken, out ICollectorSessions collectorSessions)
		{
			string rootPath = sessionsRootPathProvider.Get();
			RemoteSessionsConfiguration remoteSessionsConfiguration = remoteSessionsConfigurationProvider.Get();
			// A configuration change is detected through RemoteSessionsConfiguration.Equals, so
			// that type's equality decides what counts as a change. A null configuration throws
			// NullReferenceException here.
			if (force || !rootPath.Equals(newestRootPath) || !remoteSessionsConfiguration.Equals(newestRemoteSessionsConfiguration))
			{
				FunctionCreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>> catalogIndexPersistentDictionaryCreationPolicy = new FunctionCreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>>((string path) => new DataContractTempSerializerPersistentDictionary<HistoricalSessionSnapshotKey, int>(path, fileOperatorsForReadableData, rawDataCommonWritableObjectsTypes));
				ICollectorSessions rawCollectorSessions = new CatalogCollectorSessions(rootPath, fileOperatorsForRawData, lockPolicy, catalogIndexPersistentDictionaryCreationPolicy);
				if (remoteSessionsConfiguration.UseCustomAccount)
				{
					// The lambda captures this call's configuration, so later configuration
					// changes do not reach an instance built earlier. They take effect only after
					// a rebuild.
					FunctionCreationPolicy<ImpersonationToken> impersonationtokenCreationPolicy = new FunctionCreationPolicy<ImpersonationToken>(() => impersonationCache.Get(new ImpersonationParameters(remoteSessionsConfiguration.CustomAccountName, remoteSessionsConfiguration.CustomAccountPassword)));
					collectorSessions = new CollectorSessionsImpersonationDecorator(rawCollectorSessions, impersonationtokenCreationPolicy);
				}
				else
				{
					collectorSessions = rawCollectorSessions;
				}
				// Both values are recorded only after the whole build succeeds.
				newestRootPath = rootPath;
				newestRemoteSessionsConfiguration = remoteSessionsConfiguration;
				return true;
			}
			// No change and no force means no new instance.
			collectorSessions = null;
			return false;
		}
		protected override void CheckInstanceCore(ICollectorSessions instance)
		{
			instance.ThrowIfNotAvailable();
		}

		/// <summary>
		/// Регистрация фабрики декорирования устройств для чтения таблиц снимков.
		/// </summary>
		/// <typeparam name="TReader">Тип устройство чтения.</typeparam>
		/// <param name="impersonationDecoratorCreationDelegate">Делегат создания.</param>
		public static void RegistrateSnapshotReaderImpersonationDecoratorCreationPolicy<TReader>(Func<TReader, ICreationPolicy<ImpersonationToken>, TReader> impersonationDecoratorCreationDelegate)
		{
			// The registered policy expects parameters[0] to be the reader and parameters[1] the
			// token policy. Other types there make the casts throw InvalidCastException.
			SnapshotHolderImpersonatingDecorator.ReaderDecoratorCreationPolicyBinder.Register(FunctionCreationPolicy.Create<object[], TReader>(parameters => impersonationDecoratorCreationDelegate((TReader)parameters[0], (ICreationPolicy<ImpersonationToken>)parameters[1])));
		}
	}
}
