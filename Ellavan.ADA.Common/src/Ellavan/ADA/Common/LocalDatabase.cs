/*
 * Database described only by a file path; Exist checks that file, and a relative Name is resolved
 * against the process's current directory.
 */
using System.IO;
using System.Data.SQLite;

namespace Ellavan.ADA.Common
{
    public class LocalDatabase : IDatabase
    {
        private string _name;

        public LocalDatabase(string name)
        {
            Name = name;
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public bool Exist
        {
            get
            {
                return File.Exists(Name);
            }
        }
    }
}
