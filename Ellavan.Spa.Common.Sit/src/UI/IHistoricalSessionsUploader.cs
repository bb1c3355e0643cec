namespace Ellavan.Spa.Common.Sit.UI
{
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Sit.Database;
    using Ellavan.Spa.Common.Sit.Task;

    internal interface IHistoricalSessionsUploader
    {
        /// <summary>
        /// Status and date of the zero session upload.
        /// </summary>
        ZeroSessionUploadStatus GetZeroSessionStatus();

        // Used just because UI is inside of Common.Sit, but requres uploading zero import to Database for any application
        DateTime GetZeroSessionDateTime();

        IEnumerable<DateTime> GetExistingHistoricalSessions();

        /// <summary>
        /// status reports the outcome; the call is cancellable through the token.
        /// </summary>
        void UploadHistoricalSession(DateTime sessionDate, CancellationToken cancellationToken, out bool status);

        /// <summary>
        /// Sessions are identified by date; the token lets the delete stop early.
        /// </summary>
        void DeleteHistoricalSession(DateTime sessionDate, CancellationToken cancellationToken);
    }
}
