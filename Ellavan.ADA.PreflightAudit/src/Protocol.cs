using System;
using System.Security.Cryptography;

namespace Ellavan.ADA.PreflightAudit
{
    /// <summary>
    /// Services protocols
    /// </summary>
    internal static class Protocol
    {
        /// <summary>
        /// Domain name
        /// </summary>
        internal const string DomainName = "DomainName";
        /// <summary>
        /// Parameter name of the requested audit configuration; the constant's spelling differs
        /// from its value.
        /// </summary>
        internal const string Configration = "Configuration";

        /// <summary>
        /// Account information (echo)
        /// </summary>
        internal const string AccountInfo = "SecurityInfo";

        /// <summary>
        /// Data (echo)
        /// </summary>
        internal const string ResponseData = "ResponseData";

        /// <summary>
        /// Exception code (echo)
        /// </summary>
        internal const string ExceptionCode = "ExceptionCode";

        /// <summary>
        /// Exception info (echo)
        /// </summary>
        internal const string ExceptionInfo = "ExceptionInfo";

        /// <summary>
        /// Error Description
        /// </summary>
        internal const string ErrorDescription = "ErrorDescription";

    }

    /// <summary>
    /// Flag values, so a rule may be both Node and Attribute.
    /// </summary>
    [Flags]
    internal enum SchemaSyntax
    {
        Node = 1,
        Attribute = 2,
    }
}
