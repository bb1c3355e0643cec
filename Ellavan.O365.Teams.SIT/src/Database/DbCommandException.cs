using System;
using System.Data;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.SIT.Database
{
    /// <summary>
    /// A database command that failed (DbCommandRunner), with the command text and type it ran.
    /// </summary>
    [Serializable]
    public class DbCommandException : DbExceptionBase
    {
        public DbCommandException(Exception innerException, string commandText, CommandType commandType)
            : base("Failed to run {0} command: '{1}'".AsFormat(commandType, commandText), innerException)
        { }
    }
}
