/*
 * Contract for choosing the latest session among items and for saving a session as the zero
 * session.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Snapshots.Sessions
{
    public interface ISitSessionsStorage
    {
        SitSession GetLatestSession(IEnumerable<String> items);

        void SaveZeroSession(SitSession sitSession);
    }
}
