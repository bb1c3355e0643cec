/*
 * Wraps an ITracer so that every message, at each level, is prefixed with a bracketed tag built
 * from an operation key. Each public constructor first runs the private one, which rejects a null
 * tracer, and then builds the prefix for its kind of key.
 */
using System;

using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.OperationService.Tracer
{
	internal class TracerMessageDecorator : ITracer
	{
		private readonly string _templatePrefix;
		private readonly ITracer _log;

		public TracerMessageDecorator(ITracer log, CommonOperationKey templateKey)
			: this(log)
		{
			// With a null key the name is empty, which gives "[.CommonOperation] ".
			_templatePrefix = "[" + templateKey?.OperationName + ".CommonOperation] ";
		}

		public TracerMessageDecorator(ITracer log, ContainerOperationKey containerKey)
			: this(log)
		{
			// A null key makes both parts empty, which gives "[.] " without throwing.
			_templatePrefix = $"[{containerKey?.OperationName}.{containerKey?.ContainerKey.Id}] ";
		}

		public TracerMessageDecorator(ITracer log, ItemOperationKey itemKey)
			: this(log)
		{
			// The key and its nested parts are dereferenced directly here, so they must not be
			// null. For example, operation "Sync", container id 7 and item "a" give "[Sync.7.a] ".
			_templatePrefix = $"[{itemKey.OperationName}.{itemKey.ItemKey.Container.Id}.{itemKey.ItemKey.Name}] ";
		}

		private TracerMessageDecorator(ITracer log)
		{
			_log = log ?? throw new ArgumentNullException(nameof(log));
		}

		public void Error(string message)
		{
			// The prefix is placed ahead of the message, so a null message leaves only the prefix.
			_log.Error(_templatePrefix + message);
		}

		public void Warning(string message)
		{
			_log.Warning(_templatePrefix + message);
		}

		public void Info(string message)
		{
			_log.Info(_templatePrefix + message);
		}

		public void Debug(string message)
		{
			_log.Debug(_templatePrefix + message);
		}
	}
}
