/*
 * Exception that carries the DeflateOperationCode of a deflate step that failed. Each constructor
 * stores the code next to the usual message, inner exception or serialization data, and the
 * read-only OperationCode property returns it to callers.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.Common.Compression.Zlib.Deflate.Interop;

namespace Ellavan.Common.Compression.Zlib.Deflate
{
    /// <summary>
    /// The exception that can be thrown if deflate operation was not success.
    /// </summary>
    public class DeflateOperationException : Exception
    {
        #region constructors

        /// <summary>
        /// Set once in every constructor and never changed afterwards.
        /// </summary>
        private readonly DeflateOperationCode operationCode;

        public DeflateOperationException(DeflateOperationCode operationCode)
        {
            this.operationCode = operationCode;
        }

        public DeflateOperationException(DeflateOperationCode operationCode, string message) : base(message)
        {
            this.operationCode = operationCode;
        }

        public DeflateOperationException(DeflateOperationCode operationCode, string message, Exception innerException) : base(message, innerException)
        {
            this.operationCode = operationCode;
        }

        /// <summary>
        /// The code comes from the parameter, not from info; the base constructor restores only the
        /// standard Exception data.
        /// </summary>
        protected DeflateOperationException(DeflateOperationCode operationCode, SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.operationCode = operationCode;
        }
        #endregion

        /// <summary>
        /// Gets the deflate operation code.
        /// </summary>
        public DeflateOperationCode OperationCode
        {
            get { return operationCode; }
        }

    }
}
