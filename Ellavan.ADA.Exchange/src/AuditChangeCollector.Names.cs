// Added: the names AuditChangeCollector reads, lost from the tree (no file holds Schema or StringNames).
// The object types are 011's TypeManager names. The attribute names are written from the member names
// (no value stands anywhere); the omit key joins object type and full property name as 011's
// ActiveDirectoryToExchange keys the same Exchange property list ("type.fullPropertyName").
using Ellavan.ADA.Common;

internal static class StringNames
{
    public const string ObjType_User = TypeManager.User;
    public const string ObjType_Contact = TypeManager.Contact;
}

internal sealed class Schema
{
    public static readonly Schema That = new Schema();

    public readonly FilterAttibuteNames FilterAttibutes = new FilterAttibuteNames();

    internal sealed class FilterAttibuteNames
    {
        public readonly string MsExchExtraRecipientAddressesAttributeName = "msExchExtraRecipientAddresses";
        public readonly string FilterAttibuteOmit = "filterAttributeOmit";
        public readonly string FilterAttibuteOmitDetails = "filterAttributeOmitDetails";
        public readonly string FilterAttibutePathFormat = "{0}.{1}";
        public readonly string ExtensionAttribPropertyPrefx = "extension_";
    }
}
