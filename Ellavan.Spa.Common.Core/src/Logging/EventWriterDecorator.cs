/*
 * Base for decorators of a LogEventInfo writer: each public member calls a protected virtual hook
 * that by default forwards to the wrapped writer, so a subclass overrides only the steps it
 * changes.
 */
using System;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Logging
{
	/// <summary>
	/// Simple decorator for IDataSetWriter
	/// </summary>
	public abstract class EventWriterDecorator : IDataSetWriter<LogEventInfo>
	{
		private readonly IDataSetWriter<LogEventInfo> target;

		public EventWriterDecorator( IDataSetWriter<LogEventInfo> target )
		{
			if( target == null ) throw new ArgumentNullException( "target" );
			this.target=target;
		}

		public void AppendRecord( LogEventInfo record )
		{
			AppendRecordDecorated( record );
		}

		public void Dispose()
		{
			DisposeDecorated();
		}

		public void Flush()
		{
			FlushDecorated();
		}

		protected virtual void AppendRecordDecorated( LogEventInfo record )
		{
			target.AppendRecord( record );
		}

		/// <summary>
		/// By default, disposing the decorator also disposes the wrapped writer.
		/// </summary>
		protected virtual void DisposeDecorated()
		{
			target.Dispose();
		}

		protected virtual void FlushDecorated()
		{
			target.Flush();
		}

	}
}
