/*
 * Builds the storage for a dump of PSMailbox records serialized as JSON text. CreateWriter pairs
 * the dump with seven binary key maps, each filled by a selector that reads one Guid or string key
 * from a mailbox. The static getters reopen that dump through one of those maps, and
 * CreateCollectionReader reads it in sequence. Writer and readers agree only through the shared
 * map-file names and identical serializer setup, so both sides must use the same path.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.ExchangeServer;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.MailboxPermissions
{
	public class MailboxStorageFactory
	{
		/// <summary>
		/// The trailing notes give each key's type, which becomes the map's T; a getter must read a
		/// map with the same T it was written with.
		/// </summary>
		private static readonly Func<PSMailbox, Guid> externalDirectoryKeySelector = mailbox => mailbox.ExternalDirectoryObjectId;//Guid
		private static readonly Func<PSMailbox, Guid> exchangeKeySelector = mailbox => mailbox.ExchangeObjectId;//Guid
		private static readonly Func<PSMailbox, string> nameKeySelector = mailbox => mailbox.Name;//string
		private static readonly Func<PSMailbox, string> displayNnameKeySelector = mailbox => mailbox.DisplayName;//string
		private static readonly Func<PSMailbox, string> identityKeySelector = mailbox => mailbox.Identity;//string
		private static readonly Func<PSMailbox, string> ownerUpnKeySelector = mailbox => mailbox.OwnerUPN;//string
		private static readonly Func<PSMailbox, string> sidKeySelector = mailbox => mailbox.Sid;//string
		private static readonly Func<PSMailbox, Guid> guidKeySelector = mailbox => mailbox.Guid;//Guid

		/// <summary>
		/// Stores the map as a binary file named fileName inside directoryPath. It uses no instance
		/// state.
		/// </summary>
		private MapCreator<T, PSMailbox> GetMapCreator<T>(string directoryPath, Func<PSMailbox, T> keySelector, string fileName)
		{
			return new MapCreator<T, PSMailbox>(keySelector, new DefaultBinaryMapStorage<T>(directoryPath, fileName));
		}

		/// <summary>
		/// Map files of the keys that MapperIndexesRegistry does not name.
		/// </summary>
		private const string DispNameMapIndex = "dispnamemap";
		/// <summary>
		/// These names are the files on disk; renaming one leaves maps already written under the
		/// old name unreadable by the getters.
		/// </summary>
		private const string ExternalIdMapIndex = "extidmap";
		private const string CommonIdMapIndex = "guidmap";

		/// <summary>
		/// Writes the mailbox dump with one map per lookup that the snapshots open (Get*Map below).
		/// </summary>
		public ITransactionalWriter<PSMailbox> CreateWriter(string filePath)
		{
			// filePath serves both as the dump location and as the directory of every map file,
			// matching GetMailboxDump's use of path.
			var mapCreators = new List<IMapCreator<PSMailbox>>
			{
				GetMapCreator(filePath, exchangeKeySelector, MapperIndexesRegistry.ExchIdMapIndex),
				GetMapCreator(filePath, ownerUpnKeySelector, MapperIndexesRegistry.UpnMapIndex),
				GetMapCreator(filePath, nameKeySelector, MapperIndexesRegistry.NameMapIndex),
				GetMapCreator(filePath, displayNnameKeySelector, DispNameMapIndex),
				GetMapCreator(filePath, sidKeySelector, MapperIndexesRegistry.SidMapIndex),
				GetMapCreator(filePath, externalDirectoryKeySelector, ExternalIdMapIndex),
				GetMapCreator(filePath, guidKeySelector, CommonIdMapIndex)
			};
			// The writer receives its own serializer instance; the format matches the readers
			// because GetMailboxSerializer always builds the same JSON converter.
			return new MultiMapedDumpTransactionaWriter<PSMailbox>(filePath, GetMailboxSerializer(), mapCreators);
		}

		public static IDataMap<Guid, PSMailbox> GetExchangeIdMap(string path)
		{
			return GetMailboxDump<Guid>(path, MapperIndexesRegistry.ExchIdMapIndex);
		}

		public static IDataMap<string, PSMailbox> GetUpnMap(string path)
		{
			return GetMailboxDump<string>(path, MapperIndexesRegistry.UpnMapIndex);
		}

		public static IDataMap<string, PSMailbox> GetNameMap(string path)
		{
			return GetMailboxDump<string>(path, MapperIndexesRegistry.NameMapIndex);
		}

		public static IDataMap<string, PSMailbox> GetDispNameMap(string path)
		{
			return GetMailboxDump<string>(path, DispNameMapIndex);
		}

		public static IDataMap<string, PSMailbox> GetSidMap(string path)
		{
			return GetMailboxDump<string>(path, MapperIndexesRegistry.SidMapIndex);
		}

		public static IDataMap<Guid, PSMailbox> GetExternalIdMap(string path)
		{
			// Reads the Guid map that externalDirectoryKeySelector filled, keyed by
			// ExternalDirectoryObjectId.
			return GetMailboxDump<Guid>(path, ExternalIdMapIndex);
		}

		public static IDataMap<Guid, PSMailbox> GetCommonIdMap(string path)
		{
			// The guidmap file holds the mailbox Guid property, not ExchangeObjectId, which has
			// its own map.
			return GetMailboxDump<Guid>(path, CommonIdMapIndex);
		}

		/// <summary>
		/// Reads the dump in stored order, with no key map involved.
		/// </summary>
		public static ICollectionReader<PSMailbox> CreateCollectionReader(string filePath)
		{
			return new SerializablePositionalCollectionReader<PSMailbox>(filePath, GetMailboxSerializer());
		}

		private static IDataMap<T, PSMailbox> GetMailboxDump<T>(string path, string filename)
		{
			// Passes path both as the dump location and as the map directory, mirroring
			// CreateWriter, so the given path must be the one the dump was written with.
			return new DumpMapProvider<T, PSMailbox>(path, GetMailboxSerializer(), new DefaultBinaryMapStorage<T>(path, filename)).GetDataMap();
		}

		private static ISerializer<PSMailbox> GetMailboxSerializer()
		{
			// A new serializer is built on every call; writer and readers share the format, not
			// the instance.
			return new TextSerializer<PSMailbox>(new JsonObjectTextConveter<PSMailbox>());
		}
	}
}
