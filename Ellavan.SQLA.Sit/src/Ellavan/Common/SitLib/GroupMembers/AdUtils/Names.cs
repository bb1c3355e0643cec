// Stands in for named constants lost from Ellavan.SQLA.Sit and the group-members library: the
// archive table names of three kinds (SitEntityNames) and the directory attribute the membership
// gatherer asks for (AdConstants). The names are plain in the code; each text is the plain meaning
// of its name.
internal static class SitEntityNames
{
    internal const string EndPointReader = "EndPoint";
    internal const string SearchPropertyListReader = "SearchPropertyList";
    internal const string SymmetricKeyReader = "SymmetricKey";
}

namespace Ellavan.Common.SitLib.GroupMembers.AdUtils
{
    internal static class AdConstants
    {
        internal static class IAttributes
        {
            /// <summary>The directory attribute of a user's job title.</summary>
            internal const string JobTitle = "title";
        }
    }
}
