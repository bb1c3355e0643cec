using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Ellavan.Common.Services
{
    /// <summary>
    /// Represents an aggregate group of exceptions, so diagnostics can show them as one exception
    /// </summary>
    public class AggregateException : Exception
    {
        // collection to hold the exceptions
        private readonly List<Exception> _innerExceptions = new List<Exception>();

        /// <summary>
        /// Initializes a new instance of the AggregateException class.  This is the 
        /// default (empty) constructor.
        /// </summary>
        public AggregateException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AggregateException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public AggregateException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initialized a new instance of the AggregateException class with
        /// serialized data
        /// </summary>
        /// <param name="info">SerializationInfo with the information about the
        /// exception</param>
        /// <param name="context">StreamingContext with the contextual information
        /// about the source or destination (not used here)</param>
        protected AggregateException(SerializationInfo info,
                                        StreamingContext context)
                                        : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AggregateException class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public AggregateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }


        /// <summary>
        /// Initializes a new instance of the AggregateException class with a specified error
        /// message and a list of inner exceptions that are the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="exceptions">The collection of exceptions the describe the error.</param>
        /// <remarks>This is an overloaded constructor.  It needs to ensure that the proper
        /// constructor is called in the base parent classes.</remarks>
        /// <summary>
        /// Added for 115's MailboxPermissionsCollector, which hands over only the exceptions.
        /// </summary>
        public AggregateException(IEnumerable<Exception> exceptions)
            : this("One or more errors occurred.", exceptions)
        {
        }

        public AggregateException(string message,
                                    IEnumerable<Exception> exceptions)
            : base(message)
        {
            // A null sequence makes AddRange throw ArgumentNullException. The items are copied, so
            // later changes to the caller's sequence are not seen here. The other constructors
            // leave this list empty.
            _innerExceptions.AddRange(exceptions);
        }

        /// <summary>
        /// Allows iteration through the collection of exceptions that are inside this
        /// aggregate exception.
        /// </summary>
        public IList<Exception> InnerExceptions => _innerExceptions;

        /// <summary>
        /// Formats the message for use in display.
        /// </summary>
        /// <returns>A custom string representation of this exception.</returns>
        public override string ToString()
        {
            Exception exception = null;
            // Only the inner exceptions are written, each through its own ToString and joined with
            // no separator. This exception's own message and stack trace are left out, and with no
            // inner exceptions the result is empty.
            StringBuilder exceptionMessage = new StringBuilder();

            // InnerExceptions hands out the backing list itself, so exceptions added through it
            // after construction are included here too.
            foreach (var e in InnerExceptions)
            {
                exception = e;
                exceptionMessage.Append(exception);
            }
            return exceptionMessage.ToString();
        }
    }
}
