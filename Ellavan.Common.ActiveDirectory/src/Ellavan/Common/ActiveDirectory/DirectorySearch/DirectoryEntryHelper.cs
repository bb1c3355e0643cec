/*
 * Checks whether a directory path points to an existing object. It binds an entry through the
 * shared connection factory and reads its Guid; a COMException during that read counts as "does
 * not exist".
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.Common.ActiveDirectory.DirectorySearch
{
    public static class DirectoryEntryHelper
    {
        public static bool PathExists(string path)
        {

            if (path == null)
            {
                // A null path throws instead of returning false.
                throw new ArgumentNullException("path");
            }

            var entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(path);

            try
            {
                var guid = entry.Guid;
                return true;
            }

            catch (COMException)
            {
                return false; // does not exist yet
            }


        }




    }
}
