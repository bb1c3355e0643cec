// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): the directory entries the tracker reads.
using System.DirectoryServices;

namespace Ellavan.IUT.Library.Factories
{
    public static class LdapFactory
    {
        public static DirectoryEntry GetDirectoryEntry(string path)
        {
            return new DirectoryEntry(path);
        }
    }
}
