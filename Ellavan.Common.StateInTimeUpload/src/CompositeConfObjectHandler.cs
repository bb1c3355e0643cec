/*
 * Passes one configuration object to a list of handlers, calling each in the order they were
 * supplied; a null handler sequence gives a composite that does nothing.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using System.Collections.Generic;

#pragma warning disable ASPARTOF_INLINE2 // Disable __AsParameterGetInlined2 warnings in this file


namespace Ellavan.Common.StateInTimeUpload
{
	public class CompositeConfObjectHandler : IConfObjectHandler
	{
		private readonly List<IConfObjectHandler> _handlers = new List<IConfObjectHandler>();

		public CompositeConfObjectHandler(IEnumerable<IConfObjectHandler> handlers)
		{
			if (handlers != null)
				_handlers.AddRange(handlers);
		}

		public void Process(IConfRepObject confObject)
		{
			// Handlers run one after another, so an exception from one stops the ones after it.
			foreach (IConfObjectHandler handler in _handlers)
				handler.Process(confObject);
		}
	}
}
