/*
 * Builds a categorized collector-sessions object for the sessions root path, and builds a new one
 * only when forced or when the provided root path has changed. RefreshCoreIfNeeded reads the
 * current path and compares it with newestRootPath, the one piece of state kept between calls. On
 * a change it wires the raw-data file operators, the lock policy and two dictionary creation
 * policies, one for historical keys and one for zero keys, into the new instance. The static
 * methods register reader and writer creation policies in registries on PathSnapshotHolder,
 * adapting a path-taking policy to one that takes a parameter array.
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
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.Configuration;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Sessions.SnapshotHolder.Decorator;

namespace Ellavan.Common.Sit.Sessions.Factory
{
	public class LocalSessionsFactory : RefreshProviderBase<ICollectorSessionsExtended>
	{
		private readonly IProvider<string> sessionsRootPathProvider;
		private readonly ILockPolicy<string> lockPolicy;
		private readonly IFileOperators fileOperatorsForRawData;
		private readonly IFileOperators fileOperatorsForReadableData;
		private string newestRootPath;
		/// <summary>
		/// The serializable key types handed to every persistent dictionary these policies create;
		/// unlike the remote factory, this list includes ZeroSessionSnapshotKey, because zero-key
		/// dictionaries are built here too.
		/// </summary>
		private readonly Type[] rawDataCommonWritableObjectsTypes = new Type[] { typeof(ZeroSessionSnapshotKey), typeof(HistoricalSessionSnapshotKey), typeof(ItemKey), typeof(ContainerKey) };

		public LocalSessionsFactory(IProvider<string> sessionsRootPathProvider, ILockPolicy<string> lockPolicy, IFileOperators fileOperatorsForRawData, IFileOperators fileOperatorsForReadableData)
		{
			// Arguments are checked in parameter order, so the ArgumentNullException names the
			// first null one.
			if (sessionsRootPathProvider != null)
			{
				this.sessionsRootPathProvider = sessionsRootPathProvider;
				if (lockPolicy != null)
				{
					this.lockPolicy = lockPolicy;
					if (fileOperatorsForRawData != null)
					{
						this.fileOperatorsForRawData = fileOperatorsForRawData;
						this.fileOperatorsForReadableData = (fileOperatorsForReadableData ?? throw new ArgumentNullException("fileOperatorsForReadableData"));
						return;
					}
					throw new ArgumentNullException("fileOperatorsForRawData");
				}
				throw new ArgumentNullException("lockPolicy");
			}
			throw new ArgumentNullException("sessionsRootPathProvider");
		}

		protected override bool RefreshCoreIfNeeded(bool force, ICancellationToken cancellationToken, out ICollectorSessionsExtended instance)
		{
			string rootPath = sessionsRootPathProvider.Get();
			// newestRootPath starts as null and Equals(null) is false, so the first call always
			// builds. Example: the paths "A", "A", "B" build, skip and then build again. A null
			// path from the provider throws NullReferenceException here.
			if (force || !rootPath.Equals(newestRootPath))
			{
				// Both policies are only factories: each dictionary is created later for whatever
				// index path the sessions object passes in. Each one captures the readable-data
				// file operators and the shared type list.
				FunctionCreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>> catalogIndexPersistentDictionaryCreationPolicy = new FunctionCreationPolicy<string, IPersistentDictionary<HistoricalSessionSnapshotKey, int>>((string path) => new DataContractTempSerializerPersistentDictionary<HistoricalSessionSnapshotKey, int>(path, fileOperatorsForReadableData, rawDataCommonWritableObjectsTypes));
				FunctionCreationPolicy<string, IPersistentDictionary<ZeroSessionSnapshotKey, int>> zeroCatalogIndexPersistentDictionaryCreationPolicy = new FunctionCreationPolicy<string, IPersistentDictionary<ZeroSessionSnapshotKey, int>>((string path) => new DataContractTempSerializerPersistentDictionary<ZeroSessionSnapshotKey, int>(path, fileOperatorsForReadableData, rawDataCommonWritableObjectsTypes));
				instance = new CategorizedCollectorSessionsExtended(rootPath, fileOperatorsForRawData, lockPolicy, zeroCatalogIndexPersistentDictionaryCreationPolicy, catalogIndexPersistentDictionaryCreationPolicy);
				// The path is recorded only after construction succeeds, so a constructor that
				// throws leaves the old path in place and the next call tries again.
				newestRootPath = rootPath;
				return true;
			}
			// Returns false with a null instance when nothing changed and no rebuild was forced.
			instance = null;
			return false;
		}

		protected override void CheckInstanceCore(ICollectorSessionsExtended instance)
		{
			instance.ThrowIfNotAvailable();
		}

		/// <summary>
		/// Регистрация фабрики по производству устройств для чтения таблиц снимков.
		/// </summary>
		/// <typeparam name="TReader">Тип устройство чтения.</typeparam>
		/// <param name="readerCreationPolicy">Делегат создания.</param>
		public static void RegistrateSnapshotReaderCreationPolicy<TReader>(ICreationPolicy<string, TReader> readerCreationPolicy)
		{
			// Устройству чтения необходим путь к файлу.
			PathSnapshotHolder.ReaderCreationPolicy.Register(new FunctionCreationPolicy<object[], TReader>(parameters => readerCreationPolicy.Create((string)parameters[0])));
		}

		/// <summary>
		/// Регистрация фабрики по производству устройств для записи таблиц снимков.
		/// </summary>
		/// <typeparam name="TWriter">Тип устройство записи.</typeparam>
		/// <param name="writerCreationPolicy">Делегат создания.</param>
		public static void RegistrateSnapshotWriterCreationPolicy<TWriter>(ICreationPolicy<string, TWriter> writerCreationPolicy)
		{
			// Устройству записи необходим путь к файлу.
			PathSnapshotHolder.WriterCreationPolicy.Register(new FunctionCreationPolicy<object[], TWriter>(parameters => writerCreationPolicy.Create((string)parameters[0])));
		}
	}
}
