/*
 * Enumerates kinds of securable objects with fixed explicit numbers. Unknown is 0, so
 * default(SecurableObjectType) and any unassigned field of this type read as Unknown. Casting an
 * unlisted integer such as 26 still compiles and yields an unnamed value.
 */
using System;

namespace Ellavan.SQLA.Sit.ObjectModel
{
    public enum SecurableObjectType
    {
        Unknown = 0,
        Server = 1,
        AvailabilityGroup = 2,
        Database = 3,
        EndPoint = 4,
        ServerPrincipal = 5,
        Assembly = 6,
        AsymmetricKey = 7,
        Certificate = 8,
        Contract = 9,
        DatabaseScopedCredential = 10,
        DatabasePrincipal = 11,
        FullTextCatalog = 12,
        FullTextStopList = 13,
        MessageType = 14,
        RemoteServiceBinding = 15,
        Route = 16,
        Schema = 17,
        SearchPropertyList = 18,
        Service = 19,
        SymmetricKey = 20,
        ObjectOrColumn = 21,
        Type = 22,
        XmlSchemaCollection = 23,
        ExternalLanguage = 24,
        ServerCredential = 25
    }
}
