using System;
using System.Collections.Generic;
namespace Ellavan.ADA.Common.EventFileEngine
{
    /// <summary> 
    ///    Represents a file of EllaVan.
    /// </summary>
    /// <devdoc>
    ///    This class represents a file of EllaVan entries.
    /// </devdoc>
    [Serializable]
    public class EllaVanFileByServer : IComparable
    {
        public string serverName;
        public List<EllaVanEventFile> files;
        public EllaVanFileByServer(string s)
        {
            serverName = s;
            files = new List<EllaVanEventFile>();
        }

        /// <summary>
        /// Orders by server name; any object of another type compares as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(obj is EllaVanFileByServer)
                return string.Compare(this.serverName, ((EllaVanFileByServer)obj).serverName);
            return 0;
        }

        public int CompareTo(EllaVanFileByServer other)
        {
            return String.Compare(this.serverName, other.serverName);
        }
    }
}
