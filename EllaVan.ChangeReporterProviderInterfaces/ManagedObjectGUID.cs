// Part of EllaVan.ChangeReporterProviderInterfaces as the providers use it (090, 089): the ids of the
// kinds of managed object a provider audits. 092 holds its own copy, whose values are hidden strings
// (its EncodedStrings); they are not decoded here. These are ids made for this tree, so that the
// console and its providers agree with each other.
using System;

public static class ManagedObjectGUID
{
    public static readonly string Domain = "253f823f-8ba9-4808-bf10-7c8ccd65bd93";
    public static readonly Guid DomainGuid = new Guid(Domain);
    public static readonly string ComputerCollection = "9d887f98-cd12-4462-9766-c8cd2fdfc8dd";
    public static readonly Guid ComputerCollectionGuid = new Guid(ComputerCollection);
}
