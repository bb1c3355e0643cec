/*
 * Carries the outcome of one historical-session run: whether a session was made, and the timestamp
 * that is stored for it and included in the description text.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Task.Container.CreateHistoricalSession
{
    internal class Report : TaskReport
    {
        #region Properties

        public bool HistoricalSessionCreated
        {
            get => this._historicalSessionCreated;
            set { this._historicalSessionCreated = value; }
        }

        public DateTime CreatedHistoricalSessionDateTime
        {
            get => this._createdHistoricalSessionDateTime;
            set { this._createdHistoricalSessionDateTime = value; }
        }

        /// <summary>
        /// A description is offered only when HistoricalSessionCreated is true, which the task sets
        /// only after the copy finished and the creation date was saved.
        /// </summary>
        public override bool IsDescriptionAvailable => this.HistoricalSessionCreated;

        #endregion

        #region Methods

        public override string GetDescription()
        {
            return string.Format(S._ ("Container data collection succeeded, historical session has been created at {0}"), this._createdHistoricalSessionDateTime);
        }

        #endregion

        #region Private

        private bool _historicalSessionCreated;
        private DateTime _createdHistoricalSessionDateTime;

        #endregion
    }
}
