// The base of the Teams collectors' own exceptions (TeamsCollectorException,
// HandledTeamsCollectorException, 132's DbExceptionBase), missing from the tree; written from its callers.
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Teams.Common
{
    [Serializable]
    public abstract class TeamsExceptionBase : Exception
    {
        protected TeamsExceptionBase()
        {
        }

        protected TeamsExceptionBase(string message) : base(message)
        {
        }

        protected TeamsExceptionBase(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected TeamsExceptionBase(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
