using System;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.SIT.Management
{
    public interface IDatabaseSessionManager : IDisposable
    {
        /// <summary>
        /// Initialize zero session in database and return its session id.
        /// </summary>
        /// <param name="sessionTime">Zero session datetime.</param>
        /// <returns>Session uploader instance.</returns>
        IDatabaseSessionUploader InitZeroSession(DateTime sessionTime);

        /// <summary>
        /// Null when there is no zero session.
        /// </summary>
        DateTime? GetZeroSessionDateTime();

        /// <summary>
        /// Removes zero session and all its data.
        /// </summary>
        void DeleteZeroSession();

        /// <summary>
        /// Removes items which are not presented in items list.
        /// </summary>
        void DeleteUnusedItems(IEnumerable<string> usedItems);
    }
}
