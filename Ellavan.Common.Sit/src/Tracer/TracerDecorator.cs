/*
 * Decorates an ITracer by prepending a fixed header, naming a common key, a container or an item,
 * to every message and forwarding it at the same level. The header is built once per instance and
 * ends in \r\n, so the original message starts on its own line.
 */
using System;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.Tracer
{
    public class TracerDecorator : ITracer
    {
        private readonly string _prefix;
        private readonly ITracer _tracer;

        public TracerDecorator(ITracer tracer, string commonKey) : this(tracer)
        {
            _prefix = "Common: { Key: " + commonKey + " }\r\n";
        }

        public TracerDecorator(
            ITracer tracer,
            string scope,
            ContainerKey containerKey) : this(tracer)
        {
            // Doubled braces are literal braces in String.Format; with scope "Sync" and container
            // Id 7 this yields "[ Scope: Sync ] Container: { Id: 7 }" followed by a line break.
            _prefix = String.Format(
                "[ Scope: {0} ] Container: {{ Id: {1} }}\r\n",
                scope,
                containerKey.Id);
        }

        public TracerDecorator(
            ITracer tracer,
            ContainerKey containerKey) : this(tracer)
        {
            // The null-conditional lets a null key through, giving "Container: { Id:  }"; the
            // other key overloads read their key directly.
            _prefix = String.Format(
                "Container: {{ Id: {0} }}\r\n",
                containerKey?.Id);
        }

        public TracerDecorator(
            ITracer tracer,
            string scope,
            ItemKey itemKey) : this(tracer)
        {
            _prefix = String.Format(
                "[ Scope: {0} ] Item: {{ ContainerId: {1}, Name: {2} }}\r\n",
                scope,
                itemKey.Container.Id,
                itemKey.Name);
        }

        public TracerDecorator(
            ITracer tracer,
            ItemKey itemKey) : this(tracer)
        {
            _prefix = String.Format(
                "Item: {{ ContainerId: {0}, Name: {1} }}\r\n",
                itemKey.Container.Id,
                itemKey.Name);
        }

        private TracerDecorator(ITracer tracer)
        {
            // Every public constructor chains here first, so the wrapped tracer is checked for
            // null before any prefix is built.
            _tracer = tracer ?? throw new ArgumentNullException("tracer");
        }

		public void Error(string message)
		{
			_tracer.Error(_prefix + message);
		}

		public void Warning(string message)
		{
			_tracer.Warning(_prefix + message);
		}

		public void Info(string message)
		{
			_tracer.Info(_prefix + message);
		}

	    public void Debug(string message)
	    {
			_tracer.Debug(_prefix + message);
	    }
	}
}
