namespace Ellavan.ADA.AuditDataModel
{
    using System;
    /// <summary>
    /// Describes interface to a object that initiated an action.
    /// </summary>
    public interface ISubject
    {
        /// <summary>
        /// Gets initiator.
        /// </summary>
        string Initiator { get; }


        /// <summary>
        /// Gets modification time.
        /// </summary>
        DateTime ModificationTime { get; }


        /// <summary>
        /// Gets Originating server.
        /// </summary>
        string OriginatingServer { get; }


        /// <summary>
        /// The concrete Subject fills this in lazily, so implementations return a list to add to
        /// rather than null.
        /// </summary>
        System.Collections.Generic.IList<NetworkInfo> NetworkInfo { get; }
    }
}
