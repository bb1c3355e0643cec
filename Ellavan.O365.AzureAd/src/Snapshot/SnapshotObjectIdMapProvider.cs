/*
 * Fixes snapshot maps to be keyed by object id: the creator parses each object's ObjectId into a
 * Guid, and both the creator and the readers name the map with the "_objectId" suffix.
 */
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    class SnapshotObjectIdMapProvider
    {
        public static readonly string ObjectIdMapSuffix = "_objectId";

        internal static IMapCreator<T> GetCreator<T>(string snapshot) where T : Common.AzureApi.IGraphObject
        {
            // new Guid(string) throws FormatException when an ObjectId is not in a Guid format,
            // which stops map creation.
            var result = SnapshotMapManger.CreateMap<Guid, T>(snapshot, e => new Guid(e.ObjectId), ObjectIdMapSuffix);

            return result;
        }

        internal static IFileDataMap<Guid, T> GetMap<T>(AzureSnapshotInfo snapshotInfo, IObjectTextConverter<T> converter) where T : AzureAdObject
        {
            return SnapshotMapManger.GetMap<Guid, T>(snapshotInfo, converter, ObjectIdMapSuffix);
        }

        internal static IFileDataMap<Guid, T> GetMap<T>(AzureSnapshotInfo snapshotInfo, Func<string, T> deserializeFunction) where T : AzureAdObject
        {
            return SnapshotMapManger.GetMap<Guid, T>(snapshotInfo, deserializeFunction, ObjectIdMapSuffix);
        }
    }
}
