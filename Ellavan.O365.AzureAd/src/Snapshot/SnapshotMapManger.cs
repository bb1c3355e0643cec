/*
 * Creates and loads index maps for Azure AD snapshot files. A map's file name is built from a
 * snapshot base path, a per-type name part from the type table, and a caller-supplied suffix.
 * CreateMap pairs a key selector with binary map storage for writing. GetMap wires the snapshot
 * file, a text serializer, the same kind of storage and a per-type collection handler into a
 * DumpMapProvider, yielding a map from keys to file positions. Both paths throw for types missing
 * from their tables.
 */
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAd.Resources;
using System;
using System.Collections.Generic;
using System.IO;


namespace Ellavan.O365.AzureAd.Snapshot
{
	public class SnapshotMapManger
	{
		public static readonly string MapExtension = ".map";

		/// <summary>
		/// Interface and concrete types that describe the same object kind share one name part, so
		/// IGraphGroup and Group maps get the same name. A type absent here makes TryGetMapping
		/// throw NotImplementedException.
		/// </summary>
		private static readonly Dictionary<Type, string> _nameMappings = new Dictionary<Type, string>
		{
			{ typeof(IGraphGroup),                      TechnicalResources.SnapshotMapExtensionGroup                     },
			{ typeof(IGraphGroupExpandedMembers),       TechnicalResources.SnapshotMapExtensionGroup                     },
			{ typeof(IGraphUser),                       TechnicalResources.SnapshotMapExtensionUser                      },
			{ typeof(IGraphUserExpandedManager),        TechnicalResources.SnapshotMapExtensionUser                      },
			{ typeof(IGraphDirectoryRole),              TechnicalResources.SnapshotMapExtensionDirectoryRole             },
			{ typeof(IGraphDirectoryRoleExpandedMembers), TechnicalResources.SnapshotMapExtensionDirectoryRole           },
			{ typeof(IGraphDirectoryRoleTemplate),      TechnicalResources.SnapshotMapExtensionDirectoryRoleTemplate     },
			{ typeof(ISubscribedSku),                   TechnicalResources.SnapshotMapExtensionSku                       },
			{ typeof(IServicePrincipal),                TechnicalResources.SnapshotMapExtensionServicePrincipal          },

			{ typeof(Group),                TechnicalResources.SnapshotMapExtensionGroup                    },
			{ typeof(User),                 TechnicalResources.SnapshotMapExtensionUser                     },
			{ typeof(Sku),                  TechnicalResources.SnapshotMapExtensionSku                      },
			{ typeof(DirectoryRole),        TechnicalResources.SnapshotMapExtensionDirectoryRole            },
			{ typeof(DirectoryRoleTemplate),    TechnicalResources.SnapshotMapExtensionDirectoryRoleTemplate},
		};

		/// <summary>
		/// The map name is derived from the snapshot file name passed in, whereas GetMap rebuilds
		/// its base path from the snapshot directory and the formatted snapshot time.
		/// </summary>
		internal static IMapCreator<T> CreateMap<TKey, T>(string snapshotFileName, Func<T, TKey> keyFunc, string mapNameAddon) where T : Common.AzureApi.IGraphObject
		{
			var mapFullName = GenerateMapName<T>(snapshotFileName, mapNameAddon);

			var mapCreator = new MapCreator<TKey, T>(keyFunc, GetMapStorage<TKey>(mapFullName));

			return mapCreator;
		}

		internal static IFileDataMap<TKey, T> GetMap<TKey, T>(AzureSnapshotInfo snapshotInfo, Func<string, T> deserializeFunction, string mapNameAddon)
		{
			return GetMap<TKey, T>(snapshotInfo, new ObjectTextConverterWrap<T>(deserializeFunction), mapNameAddon);
		}

		internal static IFileDataMap<TKey, T> GetMap<TKey, T>(AzureSnapshotInfo snapshotInfo, IObjectTextConverter<T> converter, string mapNameAddon)
		{
			// The base path is the snapshot directory joined with the snapshot time formatted by
			// DateTimeToUtcUnderscoreStringWithoutMs; GenerateMapName then places the map beside
			// it.
			var mapFullName = GenerateMapName<T>(Path.Combine(snapshotInfo.SnapshotDirectory, snapshotInfo.SnapshotTime.DateTimeToUtcUnderscoreStringWithoutMs()), mapNameAddon);

			// The provider reads the snapshot at snapshotInfo.Path, decodes entries with the text
			// serializer, and keeps the index in the named map storage.
			var dumpMapProvider = new DumpMapProvider<TKey, T>(
				snapshotInfo.Path,
				GetSerializer<T>(converter),
				GetMapStorage<TKey>(mapFullName));

			var collectionHandler = GetCollectionHandler<T>();

			// The collection handler chosen for T decides how entries for the same object are
			// combined while the position map is built.
			var result = dumpMapProvider.GetFilePositionDataMap(collectionHandler);

			return result;
		}

		/// <summary>
		/// The storage holds, for each key, a list of long positions; the ".map" extension is
		/// passed separately from the name.
		/// </summary>
		internal static IObjectStorage<Dictionary<Key, List<long>>> GetMapStorage<Key>(string mapFullName)
		{
			var result = new DefaultBinaryMapStorage<Key>(mapFullName, MapExtension);

			return result;
		}

		internal static ISerializer<T> GetSerializer<T>(IObjectTextConverter<T> converter)
		{
			var result = new TextSerializer<T>(converter);

			return result;
		}

		internal static string GenerateMapName<T>(string fileName, string additionalInfo)
		{
			var nameMapping = TryGetMapping<T>();

			return GenerateMapName(fileName, nameMapping, additionalInfo);
		}

		internal static string GenerateMapName(string fileName, string nameMapping, string additionalInfo)
		{
			// Worked example: fileName "C:\s\snap.txt", name part "G" and addon "_objectId"
			// produce "C:\s\snap_mapG_map_objectId", because "_map" is added both here and in the
			// two-argument overload.
			return GenerateMapName(fileName, nameMapping + "_map" + additionalInfo);
		}

		internal static string GenerateMapName(string snapshotfullName, string mapName)
		{
			// Only the directory and the extension-less file name of the snapshot are kept, so the
			// snapshot's extension never appears in the map name.
			var snapshotDirectory = Path.GetDirectoryName(snapshotfullName);

			var snapshotName = Path.GetFileNameWithoutExtension(snapshotfullName);

			var result = Path.Combine(snapshotDirectory, snapshotName + "_map" + mapName);

			return result;
		}

		private static string TryGetMapping<T>()
		{
			var type = typeof(T);

			if (_nameMappings.TryGetValue(type, out var name))
			{
				return name;
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Group and DirectoryRole get an ExpandCollectionHandler, which is given a selector for
		/// the Members list of Guids and an action that appends a batch of Guids to it. User, Sku
		/// and DirectoryRoleTemplate get a UniqueCollectionHandler keyed on ObjectId. Any other T,
		/// including the interface types in the name table, throws.
		/// </summary>
		public static ICollectionHandler<T> GetCollectionHandler<T>()
		{
			ICollectionHandler<T> result = null;

			var type = typeof(T);
			switch (type)
			{
				// The expand cases assign result and break to the null check below, while the
				// unique cases return directly.
				case Type _ when type == typeof(Group):
					result = (ICollectionHandler<T>)new ExpandCollectionHandler<Group, Guid>(
						e => e.Members,
						(e, p) => e.Members.AddRange(p));
					break;
				case Type _ when type == typeof(DirectoryRole):
					result = (ICollectionHandler<T>)new ExpandCollectionHandler<DirectoryRole, Guid>(
						e => e.Members,
						(e, p) => e.Members.AddRange(p));
					break;
				case Type _ when type == typeof(User):
					return (ICollectionHandler<T>)new UniqueCollectionHandler<User, Guid>(e => e.ObjectId);
				case Type _ when type == typeof(Sku):
					return (ICollectionHandler<T>)new UniqueCollectionHandler<Sku, Guid>(e => e.ObjectId);
				case Type _ when type == typeof(DirectoryRoleTemplate):
					return (ICollectionHandler<T>)new UniqueCollectionHandler<DirectoryRoleTemplate, Guid>(e => e.ObjectId);
			}

			// result stays null only when no case matched the type.
			if (result == null)
			{
				throw new Exception(string.Format(TechnicalResources.TypeNotImplementedEx, type));
			}

			return result;
		}
	}
}
