/*
 * Exception for a named database operation that failed. Its three constructors combine the
 * operation name with an explanation, an inner exception, or both, into one message.
 */
using System;

using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.SIT.Database
{
    [Serializable]
    public class DbOperationException : DbExceptionBase
    {
        public DbOperationException(string errorExplanation, string operation)
            : base("Failed to perform operation: '{0}'{NL}Error explanation: '{1}'".AsFormat(operation, errorExplanation))
        { }

        public DbOperationException(Exception innerException, string operation)
            : base("Failed to perform operation: '{0}'".AsFormat(operation), innerException)
        { }

        public DbOperationException(string errorExplanation, Exception innerException, string operation)
            : base("Failed to perform operation: '{0}'{NL}Error explanation: '{1}'".AsFormat(operation, errorExplanation), innerException)
        { }
    }
}
