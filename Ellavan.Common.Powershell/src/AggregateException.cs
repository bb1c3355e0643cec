/*
 * A custom exception that holds a list of inner exceptions next to the usual message and single
 * inner exception, and prints that list when turned into text.
 */
namespace Ellavan.Common.Powershell;

using global::System;
using global::System.Collections.Generic;
using global::System.Runtime.Serialization;
using global::System.Text;

public class AggregateException : Exception
{
    private List<Exception> _exceptions = new List<Exception>();

    public AggregateException()
    {
    }

    public AggregateException(string message) : base(message)
    {
    }

    protected AggregateException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public AggregateException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// The sequence is copied into the private list when the exception is built, so later changes
    /// to the caller's sequence are not seen here.
    /// </summary>
    public AggregateException(string message, IEnumerable<Exception> exceptions) : base(message)
    {
        _exceptions.AddRange(exceptions);
    }

    /// <summary>
    /// Returns the live list, so entries added or removed through this property change what
    /// ToString prints.
    /// </summary>
    public IList<Exception> InnerExceptions
    {
        get
        {
            return _exceptions;
        }
    }

    /// <summary>
    /// Appends the text of each inner exception with no separator and leaves out this exception's
    /// own message; an empty list gives an empty string.
    /// </summary>
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        foreach (Exception inner in InnerExceptions)
        {
            stringBuilder.Append(inner);
        }

        return stringBuilder.ToString();
    }
}
