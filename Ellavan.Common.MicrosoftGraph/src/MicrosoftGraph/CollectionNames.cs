/*
 * Shared JSON property names, plus the odata type value that TreeCollector compares against to
 * recognise a group.
 */
namespace Ellavan.Common.MicrosoftGraph
{
    public class CollectionNames
    {
        public const string IdPropertyName = "id";
        public const string DisplayNamePropertyName = "displayName";

        public const string OdataTypePropertyName = "@odata.type";
        public const string GroupOdataTypeValue = "#microsoft.graph.group";
    }
}
