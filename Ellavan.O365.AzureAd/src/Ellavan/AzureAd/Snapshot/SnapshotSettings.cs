/*
 * Keeps a current and a last snapshot string together in a serializable object, with a text form
 * joining them by a hyphen.
 */
using System;

namespace Ellavan.AzureAd.Snapshot
{
    [Serializable]
    public class SnapshotSettings
    {
        private string currentSnapshot;
        private string lastSnapshot;

        public SnapshotSettings(string currentSnapshot, string lastSnapshot)
        {
            CurrentSnapshot = currentSnapshot;
            LastSnapshot = lastSnapshot;
        }

        public string CurrentSnapshot { get => currentSnapshot; set => currentSnapshot = value; }
        public string LastSnapshot { get => lastSnapshot; set => lastSnapshot = value; }

        /// <summary>
        /// Nulls concatenate as empty, so current "a" and last "b" give "a-b", while both null give
        /// "-".
        /// </summary>
        public override string ToString()
        {
            return "" +
                        CurrentSnapshot +
                    "-" +
                        LastSnapshot  +
                    "";
        }
    }
}
