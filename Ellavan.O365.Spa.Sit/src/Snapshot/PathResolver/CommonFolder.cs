// The other halves of the four path resolvers, lost from the tree: the name of a snapshot's common
// folder ("Common", as in 147's UncompressedPathResolver), a constant so that the static path
// tables built from it never see it unset.
namespace Ellavan.O365.Spa.Sit.Snapshot.PathResolver
{
    internal partial class PathResolverArchive
    {
        private const string commonFolder = "Common";
    }

    internal partial class PathResolverFolder
    {
        private const string commonFolder = "Common";
    }

    internal partial class TeamPathResolverArchive
    {
        private const string commonFolder = "Common";
    }

    internal partial class TeamPathResolverFolder
    {
        private const string commonFolder = "Common";
    }
}
