namespace Ellavan.ADA.Common.Exchange2010.DataCollection
{
    using System.Collections.Generic;

    using Ellavan.ADA.Common.Exchange2010;

    /// <summary>
    /// This class represents a response from the Search-AdminAuditLog Cmdlet.
    /// </summary>
    public class AdminAuditLogResponse
    {
        #region Fields
        private List<AALResult._Event> events;

        private bool moreData;

        #endregion

  

        public AdminAuditLogResponse(IEnumerable<AALResult._Event> events, bool moreData)
        {
            this.SetMoreData(moreData);

            // The sequence is copied once, so later changes to the caller's collection do not show
            // here. A null sequence throws ArgumentNullException.
            this.events = new List<AALResult._Event>(events);
        }
        #region Properties

        /// <summary>
        /// Gets the Events delivered by the response.
        /// </summary>
        public IList<AALResult._Event> Events
        {
            get
            {
                // Callers get a read-only view of the same list. Add or Remove on it throws
                // NotSupportedException.
                return this.events.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is more data to be requested from the Exchange Server.
        /// </summary>
        public bool MoreData
        {
            get
            {
                return this.moreData;
            }
        }

        #endregion

        #region Methods

        private void SetMoreData(bool moreData)
        {
            this.moreData = moreData;
        }

        #endregion
    }
}
