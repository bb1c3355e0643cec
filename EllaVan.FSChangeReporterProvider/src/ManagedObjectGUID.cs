/*
 * Publishes four decoded GUID strings together with their parsed Guid values as static fields.
 */
using System;

public static class ManagedObjectGUID
{
    public static readonly string Domain = EncodedStrings.DecodeString(-606314012);
    /// <summary>
    /// Static fields initialize in declaration order, so each Guid parses the string declared just
    /// above it; text that is not in GUID format throws and fails type initialization.
    /// </summary>
    public static readonly Guid DomainGuid = new Guid(Domain);
    public static readonly string ComputerCollection = EncodedStrings.DecodeString(-606314031);
    public static readonly Guid ComputerCollectionGuid = new Guid(ComputerCollection);
    public static readonly string OrganizationUnit = EncodedStrings.DecodeString(-606314050);
    public static readonly Guid OrganizationUnitGuid = new Guid(OrganizationUnit);
    public static readonly string VirtualServer = EncodedStrings.DecodeString(-606314133);
    public static readonly Guid VirtualServerGuid = new Guid(VirtualServer);
}
