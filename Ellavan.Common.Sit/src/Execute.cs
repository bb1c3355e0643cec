using System;
using Ellavan.Common.Sit.Tracer;
using System.Collections.Generic;

namespace Ellavan.Common.Sit
{
	/// <summary>
	/// Provides methods to execute code while handling and logging exceptions
	/// </summary>
	public static class Execute
	{
		/// <summary>
		/// Executes the specified delegate and swallows any exceptions that might be thrown, logging them to the tracer.
		/// </summary>
		public static void NoThrow(Action action, ITracer tracer)
		{
			try
			{
				action();
			}
			catch (Exception x)
			{
				// Only the text of the exception is kept; the tracer must be non-null or the catch
				// itself throws.
				tracer.Error(x.ToString());
			}
		}

		/// <summary>
		/// Every element is processed even after failures; the collected exceptions are thrown
		/// together at the end as one AggregateException, in element order.
		/// </summary>
		public static void ForAll<T>(IEnumerable<T> elements, Action<T> action)
		{
			var exceptions = new List<Exception>();

			foreach (var element in elements)
				try
				{
					action(element);
				}
				catch (Exception x)
				{
					exceptions.Add(x);
				}
			if (!exceptions.IsEmpty())
				throw new AggregateException(exceptions);
		}
	}
}
