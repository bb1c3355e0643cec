using System.Collections.ObjectModel;

using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    /// <summary>
    /// Represents a container of the AzureAdChange and its underlying details with Subjects.
    /// </summary>
    internal class ChangeContainer
    {
        /// <summary>
        /// Underlying change with Subjects.
        /// </summary>
        private readonly SubjectContainer<AzureAdChange> change = new SubjectContainer<AzureAdChange>();

        /// <summary>
        /// Underlying details with Subjects.
        /// </summary>
        private readonly Collection<SubjectContainer<AzureAdChangeDetail>> details = new Collection<SubjectContainer<AzureAdChangeDetail>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeContainer" /> class.
        /// </summary>
        /// <param name="change"></param>
        public ChangeContainer(AzureAdChange change)
        {
            // The change is wrapped as-is and each of its details gets its own container, so
            // initiators can be attached to the whole change or to a single property
            // independently.
            this.Change.Item = change;
            // ChangeDetails must not be null; an empty list leaves Details empty, and Modify
            // changes then never receive subjects.
            foreach (var detail in change.ChangeDetails)
            {
                this.Details.Add(new SubjectContainer<AzureAdChangeDetail> {Item = detail});
            }
        }

        /// <summary>
        /// Gets the underlying change container.
        /// </summary>
        public SubjectContainer<AzureAdChange> Change => this.change;

        /// <summary>
        /// Gets the underlying details containers.
        /// </summary>
        public Collection<SubjectContainer<AzureAdChangeDetail>> Details => this.details;
    }
}
