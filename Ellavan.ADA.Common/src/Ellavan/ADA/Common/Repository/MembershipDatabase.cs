/*
 * Describes one database file by its path, optionally marked as an archived copy together with the
 * time it was archived.
 */
using System;
using System.IO;
namespace Ellavan.ADA.Common.Repository
{
    public class MembershipDatabase : IDatabase
    {
        private string name;
        private bool isArchived;
        private DateTime archiveTime;

        /// <summary>
        /// Used alone, this constructor leaves Archived false and ArchiveTime at its default value.
        /// </summary>
        public MembershipDatabase(string name)
        {
            SetName(name);
        }

        public MembershipDatabase(string name, DateTime archiveTime)
            :this(name)
        {
            SetArchived(true);
            SetArchiveTime(archiveTime);
        }

        public string Name
        {
            get { return this.name; }
        }

        private void SetName(string value)
        {
            this.name = value;
        }

        public bool Exist
        {
            // Checks the file on every read, so the result can change between calls.
            get { return File.Exists(this.Name); }
        }

        public bool Archived
        {
            get { return this.isArchived; }
        }

        private void SetArchived(bool value)
        {
            this.isArchived = value;
        }

        public DateTime ArchiveTime
        {
            get { return this.archiveTime; }
        }

        private void SetArchiveTime(DateTime value)
        {
            this.archiveTime = value;
        }
    }
}
