/*
 * Abstract base for database exceptions, passing message, inner exception and serialization data
 * unchanged to TeamsExceptionBase, so one catch of this type handles every subclass.
 */
using Ellavan.O365.Teams.Common;
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Teams.SIT.Database
{
    [Serializable]
    public abstract class DbExceptionBase : TeamsExceptionBase
    {
        protected DbExceptionBase(string message) : base(message)
        {
        }

        protected DbExceptionBase(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that rebuilds the [Serializable] exception from
        /// SerializationInfo; serializable subclasses chain to it.
        /// </summary>
        protected DbExceptionBase(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
