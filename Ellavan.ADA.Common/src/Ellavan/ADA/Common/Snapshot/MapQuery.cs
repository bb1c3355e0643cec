/*
 * Holds a read-only list of MapRow entries, each carrying a long Position. The rows come from
 * either a caller's list or a single row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellavan.ADA.Common.Snapshot
{
    public class MapQuery
    {
        public MapQuery(IList<MapRow> rows)
        {
            // ReadOnlyCollection wraps the given list rather than copying it, so later changes to
            // that list show through Rows.
            SetRows(new ReadOnlyCollection<MapRow>(rows));
        }

        public MapQuery(MapRow row)
        {
            // The single row is placed in a new one-element list, so Rows.Count is 1.
            var collection = new ReadOnlyCollection<MapRow>(new System.Collections.Generic.List<MapRow>
                                                                {
                                                                    row
                                                                });
            SetRows(collection);
        }

        public ReadOnlyCollection<MapRow> Rows { get; private set; }

        void SetRows(ReadOnlyCollection<MapRow> value)
        {
            Rows = value;
        }

    }

    public struct MapRow
    {
        public long Position { get; set; }
    }
}
