/*
 * Contract for reporting one operation's outcome: a start notification, any number of errors or
 * warnings, then a finish notification.
 */
using System;

namespace Ellavan.Common.Sit.Status
{
    public interface IStatusRegistrator
    {
        void NotifyOperationStarted();

        bool AddError(Exception ex);

        bool AddError(string message);

        bool AddWarning(Exception ex);

        bool AddWarning(string message);

        void NotifyOperationFinished();
    }
}
