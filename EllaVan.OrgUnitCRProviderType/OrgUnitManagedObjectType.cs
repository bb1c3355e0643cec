// Part of EllaVan.OrgUnitCRProviderType, missing from the tree and written from its caller (137 PEN
// provider): the organizational-unit managed-object type. The console names a managed object's type
// after its descriptor's Name; the provider compares that name, lower-cased, with ObjectTypeName.
using System;
using System.Drawing;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.OrgUnitCRProviderType
{
    public static class OUTypeDescriptor
    {
        public const string DisplayName = "Organizational Unit";

        /// <summary>The type's name in lower case.</summary>
        public static readonly string ObjectTypeName = DisplayName.ToLowerInvariant();

        /// <summary>An id made for this tree: the product's own is not in it.</summary>
        public static readonly Guid ObjectTypeGuid = new Guid("5b0c3f7e-2d41-4c6a-9e83-0f1a6d2b7c94");
    }

    public class OrgUnitManagedObjectTypeDescriptor : IManagedObjectTypeDescriptor
    {
        public OrgUnitManagedObjectTypeDescriptor()
            : base(OUTypeDescriptor.ObjectTypeGuid, OUTypeDescriptor.DisplayName, SystemIcons.Application,
                "An organizational unit of a domain", 20)
        {
        }
    }
}
