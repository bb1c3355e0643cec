using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Ellavan.Common.Compression.Resources;

namespace Ellavan.Common.Compression
{
	/// <summary>
	/// Aggregates exceptions into one exception
	/// </summary>
	public class AggregateException : Exception
	{
		private readonly ReadOnlyCollection<Exception> exceptionsReadOnlyCollection;

		/// <summary>
		/// Initializes a new instance of the AggregateException class.
		/// </summary>
		/// <param name="exceptions">The collection of exceptions to aggregate.</param>
		/// <param name="message">An optional message.</param>
		public AggregateException(IEnumerable<Exception> exceptions, string message = null)
			: base(message ?? CompressionResource.OneOrMoreExceptionsOccured)
		{
			// A null sequence is rejected here, while an empty one is accepted and yields an
			// exception with no inner entries.
			if (exceptions == null)
			{
				throw new ArgumentNullException("exceptions");
			}
			// The incoming sequence is copied into a new list, so later changes to the caller's
			// collection do not show up in Exceptions.
			this.exceptionsReadOnlyCollection = new List<Exception>(exceptions).AsReadOnly();
		}

		/// <summary>
		/// The collection of aggregated exceptions.
		/// </summary>
		public ReadOnlyCollection<Exception> Exceptions
		{
			get
			{
				return this.exceptionsReadOnlyCollection;
			}
		}
		/// <summary>
		/// The error message.
		/// </summary>
		public override string Message
		{
			get
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine(base.Message);
				// Each inner message goes on its own line, prefixed with its zero-based index, for
				// example "(0): " then "(1): ".
				for (Int32 i = 0; i < Exceptions.Count; i++)
				{
					stringBuilder.Append(String.Format("({0}): ", i));
					stringBuilder.AppendLine(Exceptions[i].Message);
				}
				return stringBuilder.ToString();
			}
		}
		/// <summary>
		/// Prepresents the exception as a string.
		/// </summary>
		/// <returns>A string represenation of the exception.</returns>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(base.ToString());
			// The full text of every inner exception, stack trace included, follows the outer one,
			// so nested details are not lost.
			for (Int32 i = 0; i < Exceptions.Count; i++)
			{
				stringBuilder.Append(String.Format("({0}): ", i));
				stringBuilder.AppendLine(Exceptions[i].ToString());
			}
			return stringBuilder.ToString();
		}
	}
}
