/*
 * Copies records from a navigable reader and saves the reader's position after each record into a
 * position data set. Before copying, it can resume the reader from a position already stored
 * there.
 */
using System;
using System.Globalization;
using Common.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
	internal static class DataSetUtils
	{
		public static void CopyByUsingPos<T, TPosition, TPosition2>(INavigableDataSetReader<T, TPosition> reader, INavigableDataSet<TPosition, TPosition2> writer, Action<IDataSetReader<T>> copy, ILog log)
		{
			// The position is taken before GetNextRecord moves the writer, so appends return to
			// the spot where the stored position was read.
			TPosition2 position = ((INavigable<TPosition2>)writer).GetPosition();
			if (!((IDataSetReader<TPosition>)writer).IsEof())
			{
				TPosition nextRecord = ((IDataSetReader<TPosition>)writer).GetNextRecord();
				log.Trace(string.Format(CultureInfo.InvariantCulture, global::e.ek(662712630), nextRecord));
				((INavigable<TPosition>)reader).SetPosition(nextRecord);
			}
			else
			{
				log.Trace(global::e.ek(662712576));
			}
			CopyData(reader, writer, copy, position, log);
		}

		public static void CopyData<T, TPosition, TPosition2>(INavigableDataSetReader<T, TPosition> reader, INavigableDataSetWriter<TPosition, TPosition2> writer, Action<IDataSetReader<T>> copy, TPosition2 t2Position, ILog log)
		{
			// copy must advance the reader, or this loop never reaches EOF. The writer is reset to
			// t2Position before every append, so each saved position starts from the same place.
			while (!((IDataSetReader<T>)reader).IsEof())
			{
				copy(reader);
				TPosition position = ((INavigable<TPosition>)reader).GetPosition();
				((INavigable<TPosition2>)writer).SetPosition(t2Position);
				((IDataSetWriter<TPosition>)writer).AppendRecord(position);
				if (log.IsTraceEnabled)
				{
					log.Trace(string.Format(CultureInfo.InvariantCulture, global::e.ek(662712786), position));
				}
			}
		}
	}
}
