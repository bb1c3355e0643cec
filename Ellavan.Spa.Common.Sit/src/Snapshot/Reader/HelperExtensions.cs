// Written from its callers (126's snapshot readers call Helper's header-discarding decoration as an
// extension of the stream creation policy): the same method in extension form.
using System.IO;

namespace Ellavan.Spa.Common.Sit.Snapshot.Reader
{
    internal static class HelperExtensions
    {
        public static IContextCreationPolicy<StreamReader, string> DecorateStreamCreationPolicyWithHeaderDiscarding(this IContextCreationPolicy<StreamReader, string> creationPolicy)
        {
            return Helper.DecorateStreamCreationPolicyWithHeaderDiscarding(creationPolicy);
        }
    }
}
