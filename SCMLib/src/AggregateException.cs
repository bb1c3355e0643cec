using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace SCMLib
{
    /// <summary>
    /// AggregateException - Class that represents multiple Exceptions
    /// this class is not available in .Net CF, so we implement it for usages in SCMLib
    /// </summary>
    [Serializable]
    public class AggregateException : Exception
    {
        /// <summary>
        /// Backing list for both InnerExceptions and Message; the read-only wrapper is a view over
        /// this list, not a copy.
        /// </summary>
        private List<Exception> _exceptions;
        protected const string InnerExceptionParameter = "InnerExceptionParameter";

        private ReadOnlyCollection<Exception> _innerExceptions;
        #region ctor

        public AggregateException()
        {
            // Every constructor goes through Initialize, so _exceptions and InnerExceptions are
            // never null, even with no inner exceptions.
            Initialize(Array.Empty<Exception>());
        }

        public AggregateException(string message)
            : base(message)
        {
            Initialize(Array.Empty<Exception>());
        }

        public AggregateException(string message, Exception innerException)
            : base(message, innerException)
        {
            // The single inner exception is stored both as Exception.InnerException and as the
            // only entry of InnerExceptions.
            Initialize(new[] { innerException });
        }

        public AggregateException(string message, IEnumerable<Exception> innerExceptions)
            : base(message)
        {
            // Copies the sequence once, so later changes to the caller's enumerable do not show up
            // in this exception.
            Initialize(new List<Exception>(innerExceptions).ToArray());
        }

        public AggregateException(IEnumerable<Exception> innerExceptions)
            : this("One or more errors occurred.", innerExceptions)
        {
        }

        public AggregateException(string message, params Exception[] innerExceptions)
            : base(message)
        {
            Initialize(innerExceptions);
        }

        protected AggregateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the array written under the same key by GetObjectData; the key names must stay
            // in step.
            var innerExceptions = (Exception[])info.GetValue("InnerExceptions", typeof(Exception[]));
            Initialize(innerExceptions);
        }
        #endregion

        /// <summary>Gets a message that describes the exception.</summary>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override string Message
        {
            get
            {
                // The built text is the base message followed by at most three inner messages, one
                // per line.
                StringBuilder exceptionMessagesStringBuilder = new StringBuilder();
                exceptionMessagesStringBuilder.AppendLine(base.Message);
                //According to this: https://msdn.microsoft.com/en-us/library/ee874362(v=vs.110).aspx
                //We need to append every Exception that we have until a depth of 3,
                //if the depth is bigger then 3, we append a line saying that more exceptions follow
                //So, I decided that the following will be the structure:
                //BaseException.Message()
                //Exception1.Message()
                //Exception2.Message()
                //Exception3.Message()
                //+ more exceptions
                int counter = 0;
                foreach (Exception exception in _exceptions)
                {
                    // The counter is tested before it is incremented, so entries 0, 1 and 2 are
                    // appended and the fourth stops the loop. With five inner exceptions, three
                    // messages are shown.
                    if (counter++ >= 3)
                    {
                        break;
                    }
                    exceptionMessagesStringBuilder.AppendLine(exception.Message);

                }
                // Uses the same limit of three as the loop; changing one without the other shows
                // the marker wrongly or drops it.
                if (_exceptions.Count > 3)
                {
                    exceptionMessagesStringBuilder.AppendLine("+ more exceptions");
                }
                return exceptionMessagesStringBuilder.ToString();
            }
        }
        /// <summary>
        /// Gets the ReadOnlyCollection&lt;T&gt; of Exception instances that caused the current exception.
        /// </summary>
        public ReadOnlyCollection<Exception> InnerExceptions
        {
            get { return _innerExceptions; }
        }

        private void SetInnerExceptions(ReadOnlyCollection<Exception> value)
        {
            this._innerExceptions = value;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The array is stored under the key that the serialization constructor reads back.
            info.AddValue("InnerExceptions", _exceptions.ToArray());
        }

        public override string ToString()
        {
            Exception ex;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(base.ToString());
            stringBuilder.AppendLine("Inner Exceptions:");
            // Unlike Message, this lists every inner exception with its full ToString, not just
            // the first three.
            foreach (var subException in InnerExceptions)
            {
                ex = subException;
                stringBuilder.AppendLine(ex.ToString());
            }
            stringBuilder.AppendLine("</AggregateException>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Method that initializes our list and sets our inner exceptions list.
        /// This method is used for all constructors.
        /// </summary>
        /// <param name="innerExceptions"></param>
        private void Initialize(Exception[] innerExceptions)
        {
            // A fresh list is built, so a params array passed by the caller is not shared with
            // this instance.
            this._exceptions = new List<Exception>(innerExceptions);
            SetInnerExceptions(new ReadOnlyCollection<Exception>(_exceptions));
        }
    }
}
