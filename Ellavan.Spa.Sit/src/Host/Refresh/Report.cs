/*
 * Holds the four step outcomes copied from Refresher and turns them into text. A description is
 * offered only when at least one step did not succeed.
 */
using System.Linq;
using System.Text;
using Ellavan.Spa.Common.Sit.Stats;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.Refresh
{
    internal class Report : TaskReport
    {
        #region Class properties
        public bool ConfigurationRefreshed { get; set; }
        public bool ConfigurationHolderRefreshed { get; set; }
        public bool LocalCatalogRefreshed { get; set; }
        public bool RemoteCatalogRefreshed { get; set; }
        public override bool IsDescriptionAvailable
        {
            get
            {
                // If all four flags are true, this returns false and no description is shown. If
                // any flag is false, for example because configuration failed and the rest were
                // skipped, it returns true.
                return !ConfigurationRefreshed || !ConfigurationHolderRefreshed || !LocalCatalogRefreshed || !RemoteCatalogRefreshed;
            }
        }
        #endregion

        #region Public methods
        public override string GetDescription()
        {
            // The first label is part of the builder's starting text. The result reads "Task
            // statistics:" followed by tab-indented lines such as "Configuration refreshed -
            // False", since Append writes a bool as True or False.
            var descriptionBuilder = new StringBuilder("Task statistics:\t\t\t\tConfiguration refreshed");

            var description = descriptionBuilder.
                Append(" - ").Append(ConfigurationRefreshed).AppendLine().
                Append("\t\t\t\tConfiguration holder refreshed").Append(" - ").Append(ConfigurationHolderRefreshed).AppendLine().
                Append("\t\t\t\tLocal catalog refreshed").Append(" - ").Append(LocalCatalogRefreshed).AppendLine().
                Append("\t\t\t\tRemote catalog refreshed").Append(" - ").Append(RemoteCatalogRefreshed);

            return description.ToString();
        }
        #endregion
    }
}
