/*
 * String keys for object properties and one fixed object Guid; Sid is the key AicObjectSidReader
 * passes to GetPropertyValue when reading an object's identity.
 */
using System;

namespace Ellavan.ADA.AicIntegration
{
    internal static class AicPropertyNames
    {
        public const string IsMemberLocked = @"isMemberLocked";
        public const string IsMemberDisabled = @"isMemberDisabled";

        public const string PrimaryGroupPrincipals = @"PrimaryGroupPrincipals";

        public const string CustomSid = @"CustomSid";
        public const string NetBiosName = @"NetBiosName";
        public const string FullyQualifiedDomainName = @"FullyQualifiedDomainName";
        public const string DistinguishedName = @"DistinguishedName";

        public static readonly Guid DomainInfoObjectId = new Guid(@"{7B849883-61E8-F2D7-5232-6CC782092335}");

        public const string Sid = @"Sid";
    }
}
