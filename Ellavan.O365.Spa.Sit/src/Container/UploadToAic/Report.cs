/*
 * Holds the list of snapshot keys uploaded by the UploadToAic task and turns that list into a text
 * description with a header line followed by the keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.O365.Spa.Sit.Container.UploadToAic
{
    class Report : TaskReport
    {
        /// <summary>
        /// The field is never initialised here and stays null until the setter assigns a list, so
        /// callers must set UploadedSnapshots before anything reads it.
        /// </summary>
        private List<SnapshotKey>uploadedSnapshots;

        public List<SnapshotKey> UploadedSnapshots
        {
            get{ return this.uploadedSnapshots; }
            set{ this.uploadedSnapshots = value; }
        }

        public override bool IsDescriptionAvailable
        {
            // An empty list means no description is offered. A null list throws when Count is
            // read.
            get { return this.UploadedSnapshots.Count > 0; }
        }

        public override string GetDescription()
        {
            StringBuilder builder = new StringBuilder("Uploaded Snapshots ");
            builder.Append(':').AppendLine();
            // For two keys, this returns "Uploaded Snapshots :" on its own line, followed by lines
            // produced by AppendLines from each key's string form.
            return builder.AppendLines(
                this.UploadedSnapshots,
                (k) => $"{k}")
                .ToString();
        }
    }
}
