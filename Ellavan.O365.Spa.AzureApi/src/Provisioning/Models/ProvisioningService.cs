/*
 * These enums mirror the provisioning service's subscription status, provisioning status and SKU
 * target class. Only EnumMember values are serialized, and an incoming name with no matching
 * member fails deserialization.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = ServerSideNamespaces.MsoAdministration)]
    public enum SubscriptionStatus
    {
        [EnumMember]
        Enabled,

        [EnumMember]
        Warning,

        [EnumMember]
        Suspended,

        [EnumMember]
        Deleted,

        [EnumMember]
        LockedOut,

        [EnumMember]
        Other,

        // Named by 126's SpoLicenseCounter (neither is applied): LockedOut, and no status at all.
        // Not data members, so the wire form stays as above.
        Locked = LockedOut,
        /// <summary>
        /// Enabled is 0, so default(SubscriptionStatus) is Enabled, not None; -1 cannot clash with
        /// values 0 to 5.
        /// </summary>
        None = -1
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministration)]
    public enum ProvisioningStatus
    {
        /// <summary>
        /// As value 0, None is also default(ProvisioningStatus).
        /// </summary>
        [EnumMember]
        None,

        [EnumMember]
        Success,

        [EnumMember]
        Error,

        [EnumMember]
        PendingInput,

        [EnumMember]
        Disabled,

        [EnumMember]
        PendingActivation,

        [EnumMember]
        PendingProvisioning
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministration)]
    public enum SkuTargetClass
    {
        [EnumMember]
        NotAvailable,

        [EnumMember]
        User,

        [EnumMember]
        Tenant
    }
}
