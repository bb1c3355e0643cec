// Written from its callers (120's EventsHelper): the resources of Ellavan.Spa.Common, whose .resx is
// missing from the tree. The texts are plain texts written here (the product's own are not to be had).
namespace Ellavan.Spa.Common.Properties
{
    public static class Resources
    {
        /// <summary>Logged in place of an error message that is empty.</summary>
        public static string EventsHelper_DefaultValueForAnEmptyErrorMsg => "No error message was given.";
    }
}
