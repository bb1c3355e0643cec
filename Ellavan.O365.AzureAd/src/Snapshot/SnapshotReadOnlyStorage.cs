/*
 * Provides read-only lookup of object properties stored one line per object in a snapshot file.
 * The constructor opens the file for shared reading. On the first lookup, a FileBasedSnapshotMap
 * scans the stream to index each object id to a position. Each later lookup seeks the same reader
 * to the indexed position and parses that line through StorageStringConvertor into an
 * ObjectPropertiesContext. Every lookup shares one reader and its position.
 */
using Ellavan.AzureAd.Snapshot;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class SnapshotReadOnlyStorage : IObjectPropertiesReadOnlyStorage, IDisposable
    {
        private IDictionary<Guid, SnapshotMapData> _snapshotMap;
        private PositionableStreamReader _stream;
        private string snapshotFileName;
		private FileStream snapshotFileStream;

        public SnapshotReadOnlyStorage(string snapshotFileName)
        {
            this.snapshotFileName = snapshotFileName;
			this.snapshotFileStream = new FileStream(snapshotFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            // The encoding is detected from the opened file stream before the reader wraps it.
            this._stream = new PositionableStreamReader(snapshotFileStream, snapshotFileStream.DetectEncoding(), false);
        }

        private IDictionary<Guid, SnapshotMapData> GetSnapshotMap()
        {
            if (_snapshotMap == null)
            {
                GenerateSnapshotMap();
            }
            return _snapshotMap;
		}

        /// <summary>
        /// The snapshot time is parsed from the file name, not read from the file's contents.
        /// </summary>
        public DateTime SnapshotDateTime => Ellavan.Auditing.Services.DateTimeFileRepositoryManager.GetFileDateTime(snapshotFileName);

		public IObjectPropertiesContext GetObjectProperties(Guid guid)
		{
		    TraceHelper.TraceVerbose("Search object properties by id. Id: " + guid.ToString());
			// Unknown ids return null instead of throwing; the first call here triggers building
			// the map.
			if (!GetSnapshotMap().TryGetValue(guid, out SnapshotMapData data))
			{
				return null;
			}
            var result = new ObjectPropertiesContext(guid);
            // The shared reader's position is reset before every read, so each lookup starts at
            // the indexed line regardless of earlier reads or map scanning.
            _stream.Position = data.Position;
            var opProperties = StorageStringConvertor.ConvertFromStorageString(_stream.ReadLine());
            foreach (var property in opProperties)
            {
                result.UpdatePropertyValue(property.Key, property.Value);
            }
            return result;
		}

        public IEnumerable<IObjectPropertiesContext> StorageObjects
        {
            get
            {
                // Each yielded item costs a seek and a line parse, and items come in the map's
                // enumeration order.
                foreach (var item in GetSnapshotMap())
                {
                    yield return GetObjectProperties(item.Key);
                }
            }
        }

		public bool Contains(Guid objectId)
		{
            return GetSnapshotMap().ContainsKey(objectId);
		}

        private void GenerateSnapshotMap()
        {
            Trace.TraceInformation("Generate snapshot map from " + snapshotFileName);
            // The map is built by scanning the same reader used for lookups, which leaves its
            // position wherever the scan ended.
            ISnapshotMap snapshotMap = new FileBasedSnapshotMap(_stream);
            this._snapshotMap = snapshotMap.CreateMap();               
            Trace.TraceInformation("Snapshot map has been generated from " + snapshotFileName);
        }
		/// <summary>
		/// Disposes the file stream and then the reader that wraps it.
		/// </summary>
		public void Dispose()
		{
			if (this.snapshotFileStream != null)
			{
				this.snapshotFileStream.Dispose();
			}
			if (this._stream != null)
			{
			    this._stream.Dispose();
			}
		}
    }
}
