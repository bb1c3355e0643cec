/*
 * Writes one Graph object to the snapshot: each map creator records the object against the
 * writer's current position, then the formatted text is written as one record.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	public class GraphObjectSnapshotSerializer<T> where T : IGraphObject
	{
		private readonly IGraphObjectFormatter<T> _Formatter;
		protected readonly List<IMapCreator<T>> mapCreators;

		public GraphObjectSnapshotSerializer(IEnumerable<IMapCreator<T>> creators, IGraphObjectFormatter<T> formatter = null)
		{
			mapCreators = new List<IMapCreator<T>>();
			mapCreators.AddRange(creators);
			_Formatter = formatter ?? new GraphObjectSnapshotFormatter<T>();
		}

		public void WriteObject(AzureAdSnapshotWriter stream, T obj)
		{
			foreach (var mapCreator in mapCreators)
			{
				// Positions are taken before WriteRecord, so each map entry points at the start of
				// this object's record.
				mapCreator.Append(obj, stream.GetPosition());
			}

			var formattedRecord = _Formatter.Format(obj);

			stream.WriteRecord(formattedRecord);
		}
	}
}
