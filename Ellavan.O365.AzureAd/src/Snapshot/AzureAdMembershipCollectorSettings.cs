/*
 * Holds the membership collector's settings: each property reads and writes its own backing field
 * with no validation or defaults, so every value is whatever the caller assigned.
 * AzureAdMembershipCollector reads all seven properties. It dereferences AzureAdSettings,
 * MembershipSettings, GraphApiConnectionSettings and SnapshotCollectorResult, and it invokes
 * ErrorLogger in its failure path, so a null ErrorLogger turns a caught exception into a
 * NullReferenceException.
 */
using System;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class AzureAdMembershipCollectorSettings
    {
        #region fields

        AzureAdSettings _azureAdSettings;
        AzureAdMembershipSettings _membershipSettings;
        string _snapshotDirectory;
        Action<string> _errorLogger;
        IAuthenticatedClient _authenticatedClient;
        IGraphApiConnectionSettings _azureAdGraphApiConnectionSettings;
        AzureAdSnapshotCollectorResult _snapshotCollectorResult;
        
        #endregion

        #region properties
        
        public AzureAdSettings AzureAdSettings
        {
            get { return _azureAdSettings; }
            set { _azureAdSettings = value; }
        }

        public AzureAdMembershipSettings MembershipSettings
        {
            get { return _membershipSettings; }
            set { _membershipSettings = value; }
        }

        public string SnapshotDirectory
        {
            get { return _snapshotDirectory;  }
            set { _snapshotDirectory = value; }
        }

        /// <summary>
        /// Receives only the exception message; the full exception goes to Trace.
        /// </summary>
        public Action<string> ErrorLogger
        {
            get { return _errorLogger; }
            set { _errorLogger = value; }
        }

        public IAuthenticatedClient AuthenticatedClient
        {
            get { return _authenticatedClient; }
            set { _authenticatedClient = value; }
        }

        public IGraphApiConnectionSettings GraphApiConnectionSettings
        {
            get { return _azureAdGraphApiConnectionSettings; }
            set { _azureAdGraphApiConnectionSettings = value; }
        }

        /// <summary>
        /// The membership collector reads only SnapshotTime from this, to pick its directory.
        /// </summary>
        public AzureAdSnapshotCollectorResult SnapshotCollectorResult
        {
            get { return _snapshotCollectorResult; }
            set { _snapshotCollectorResult = value; }
        }

        #endregion
    }
}
