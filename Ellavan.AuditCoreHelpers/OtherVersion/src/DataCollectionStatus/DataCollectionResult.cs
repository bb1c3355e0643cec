/*
 * Holds the state, timestamp and comment of one data-collection run. Its properties can be set
 * freely after construction.
 */
using System;
using Ellavan.Common.Services.Time;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    /// <summary>
    /// Результат сбора данных
    /// </summary>
    public class DataCollectionResult
    {
        #region fields
        private ManagedObjectsDataCollectionState _state;
        private string _description;
        private DateTime _statusDateTime;
        #endregion

        #region ctor
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="state">Статус сбора</param>
        /// <param name="statusDateTime">Дата сбора</param>
        /// <param name="description">Коментарий</param>
        public DataCollectionResult(ManagedObjectsDataCollectionState state, DateTime statusDateTime, string description)
        {
            this.State = state;
            this.StatusDateTime = statusDateTime;
            this.Description = description;
        }
        #endregion

        #region properties
        /// <summary>
        /// Статус сбора
        /// </summary>
        public ManagedObjectsDataCollectionState State { get { return this._state; } set { this._state = value; } }

        /// <summary>
        /// Коментарий
        /// </summary>
        public string Description { get { return this._description; } set { this._description = value; } }

        /// <summary>
        /// Дата сбора
        /// </summary>
        public DateTime StatusDateTime { get { return this._statusDateTime; } set { this._statusDateTime = value; } }
        #endregion

        #region methods
        public override string ToString()
        {
            // Builds two lines: the state and the timestamp as ISO 8601, then a tab-indented
            // description. For example, with a null Description the text ends in "\tDescription=",
            // because string concatenation turns null into an empty string.
            return string.Format("State={0}:StatusDateTime={1}", this.State, DateTimeFunctions.DateTimeToIso8601String(this.StatusDateTime)) + "\r\n" + "\tDescription=" + this.Description;
        }
        #endregion
    }
}
