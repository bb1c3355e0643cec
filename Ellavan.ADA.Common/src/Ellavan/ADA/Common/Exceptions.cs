// Written from their callers: the exceptions this assembly throws and catches by type. Each
// carries only what its callers read (the message, and for AuditConfigException the domain).
using System;

namespace Ellavan.ADA.Common
{
    /// <summary>The requested configuration database does not exist (DBServices).</summary>
    [Serializable]
    public class DatabaseNotExistsException : Exception
    {
        public DatabaseNotExistsException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The database holds another product's data (DBServices).</summary>
    [Serializable]
    public class IncompatibleDatabaseException : Exception
    {
        public IncompatibleDatabaseException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The auditing configuration of a domain cannot be used; the message format is given the
    /// domain's name.
    /// </summary>
    [Serializable]
    public class AuditConfigException : Exception
    {
        private readonly string _sourceDomain;

        public AuditConfigException(string messageFormat, string sourceDomain)
            : base(string.Format(messageFormat, sourceDomain))
        {
            _sourceDomain = sourceDomain;
        }

        public string GetSourceDomain()
        {
            return _sourceDomain;
        }
    }
}

namespace Ellavan.ADA.Common.Validation
{
    /// <summary>The local administrator check of an account failed (AccountWarnings).</summary>
    [Serializable]
    public class AccountWarningException : Exception
    {
        public AccountWarningException(string message)
            : base(message)
        {
        }
    }
}

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>An admin audit log result could not be read (AALResult).</summary>
    [Serializable]
    public class AALResultException : Exception
    {
        public AALResultException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace Ellavan.ADA.Common.IO.Serialization
{
    /// <summary>A changes dump names the types of an old product version (DumpVersionBinder).</summary>
    [Serializable]
    public class LegacyDumpException : Exception
    {
    }

    /// <summary>A changes dump names a type no version of the product wrote (DumpVersionBinder).</summary>
    [Serializable]
    public class UnsupportedTypeException : Exception
    {
    }

    /// <summary>A changes dump cannot be read.</summary>
    [Serializable]
    public class DumpReadException : Exception
    {
    }
}
