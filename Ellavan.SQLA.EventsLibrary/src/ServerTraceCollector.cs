/*
 * Keeps one buffered trace reader per trace name for a server and drains them for a caller. Append
 * creates a reader the first time a trace name appears, then registers the init info and position
 * with that reader. ForEachEvent first drops readers with nothing pending, and drops and reports
 * as errors those whose check throws. It then dequeues every remaining reader until it reports
 * empty, passing each event and position to the callback. The dictionary has no locking here.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Common.ErrorReporting;

internal sealed class ServerTraceCollector : IEventSink
{
	private readonly IServer _server;
	private readonly string _codePagesPath;
	private readonly EventsTraceSettings _traceSettings;
	private readonly EventWriter _eventwriter;
	private readonly ConnectionFactory _connectionFactory;
	private readonly IEnumerable<ISqlEventHandler> _dynamicStrSources;
	private readonly CancellationToken _cancellation;
	private readonly ITraceConfigRw _traceConfig;
	private readonly Dictionary<string, IBufferedTraceEvents> _collectors = new Dictionary<string, IBufferedTraceEvents>();


	public ServerTraceCollector(IServer server, EventsTraceSettings traceSettings, string codePagesPath, EventWriter eventWriter, ConnectionFactory connectionFactory, ITraceConfigRw traceConfig, CancellationToken cancellation)
	{
		_server = server;
		_traceSettings = traceSettings;
		_codePagesPath = codePagesPath;
		_eventwriter = eventWriter;
		_connectionFactory = connectionFactory;
		_traceConfig = traceConfig;
		// One database name resolver is built per collector and shared with every reader it
		// creates.
		_dynamicStrSources = new DatabaseNameResolver[] { new DatabaseNameResolver(server, connectionFactory) };
		_cancellation = cancellation;
	}


	public void Append(TraceInitInfo initInfo, TracePosition traceposition, bool copyInitialEvents)
	{
		string traceName = initInfo.TraceName;

		// A repeated Append with the same trace name reuses the existing reader and only registers
		// again.
		if (!_collectors.ContainsKey(traceName))
		{
			_collectors.Add(traceName, new SqlTraceReader(traceName, _server, _traceSettings, _codePagesPath, _connectionFactory, _eventwriter, _traceConfig, _dynamicStrSources, _cancellation));
		}

		_collectors[traceName].Register(initInfo, traceposition, copyInitialEvents);

		Trace.TraceInformation(string.Format("instance:{0}. Added internal trace collector [trace id={1}, traceposition={2}, copy initial events={3}].", _server, traceName, initInfo, copyInitialEvents));
	}


	public void ForEachEvent(Action<SqlEvent, TraceCollectResult> reportFunc)
	{
		TraceCollectResult result;
		SqlEvent ev;

		var remove = new Dictionary<string, Exception>();
		var removeBusinesCollectors = new List<string>();

		foreach (var coll in _collectors.Values)
		{
			try
			{
				// A reader with nothing pending is dropped, so it is collected again only after a
				// later Append for its name.
				if (!coll.HasPending())
				{
					removeBusinesCollectors.Add(coll.GetKey());
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("instance:{0}. Trace id={1} was removed from the trace collectors group. Reason: {2}.", _server, coll.GetKey(), ex);
				remove.Add(coll.GetKey(), ex);
			}
		}

		// Removal is deferred to these loops because changing a Dictionary while enumerating its
		// Values throws.
		foreach (var item in remove)
		{
			if (_collectors.ContainsKey(item.Key))
				_collectors.Remove(item.Key);

			// A failed reader is reported with a null event and the exception attached.
			reportFunc(null, new TraceCollectResult(new TraceId(_server, item.Key), _server) { Error = item.Value });
		}

		foreach (var toremove in removeBusinesCollectors)
		{
			if (_collectors.ContainsKey(toremove))
				_collectors.Remove(toremove);
		}

		foreach (var coll in _collectors.Values)
		{
			bool queueOfCollectIsNotEmpty = true;
			// The callback runs after every dequeue attempt, including the last one that returns
			// false, so each reader produces one extra call carrying that attempt's out values.
			while (queueOfCollectIsNotEmpty)
			{
				try
				{
					queueOfCollectIsNotEmpty = coll.TryDequeue(out ev, out TracePosition position);
					result = new TraceCollectResult(new TraceId(_server, coll.GetKey()), _server) { TracePosition = position };
				}
				catch (Exception ex)
				{
					// An exception ends this reader's loop and reports a null event with the
					// error.
					Trace.TraceError("instance:{0}. Trace id={1} was removed from the trace collectors group.", _server, coll.GetKey());
					ev = null;
					result = new TraceCollectResult(new TraceId(_server, coll.GetKey()), _server) { Error = ex };
					queueOfCollectIsNotEmpty = false;
				}
				reportFunc(ev, result);
			}
		}

	}
}
