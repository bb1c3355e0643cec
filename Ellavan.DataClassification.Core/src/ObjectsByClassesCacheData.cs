using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Class represents a list by presence of data classes objects
    /// </summary>
    public class ObjectsByClassesCacheData
    {
        /// <summary>
        /// A list is presented by presence of data classifications
        /// </summary>
        public Dictionary<int, int> ObjectsByClassifications { get; private set; }

        /// <summary>
        /// Indent level is required to build a sequence for writing to the database
        /// </summary>
        public int IndentLevel { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="indentLevel">Indent level is required to build a sequence for writing to the database</param>
        public ObjectsByClassesCacheData(int indentLevel)
        {
            // Stored as given; the level is written unchanged into the IndentLevel column of every
            // row produced from this entry.
            this.IndentLevel = indentLevel;
            this.ObjectsByClassifications = new Dictionary<int, int>();
        }

        /// <summary>
        /// Updating an aggregate number of objects categorized by categories of data classification
        /// </summary>
        /// <param name="classifications">Classification IDs</param>
        public void Update(IEnumerable<int> classifications)
        {
            // A classification ID that appears twice in one call is counted twice; an empty
            // sequence leaves the counters untouched.
            foreach (var classificationId in classifications)
                this.UpdateClassificationCounter(classificationId);
        }

        private void UpdateClassificationCounter(int x)
        {
            // First sighting of a classification starts its counter at zero, so after this line
            // the counter for x is at least 1, e.g. two updates with {3} give 3 -> 2.
            if (!this.ObjectsByClassifications.ContainsKey(x)) this.ObjectsByClassifications.Add(x, 0);
            var newCount = this.ObjectsByClassifications[x] + 1;
            this.ObjectsByClassifications[x] = newCount;
        }
    }
}
