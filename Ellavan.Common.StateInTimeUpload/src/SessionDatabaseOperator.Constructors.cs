/*
 * Builds a session database operator by passing the provider, connection string and optional
 * timeout straight to the base class, and decides whether a stored session is old enough to be
 * uploaded again.
 */
using System;
using System.Data.Common;

using Ellavan.Common.Services.Interfaces;

namespace Ellavan.Common.StateInTimeUpload
{
    public partial class SessionDatabaseOperator : DatabaseOperator
    {
        public SessionDatabaseOperator(string sProvider, string sConnectionString) : base(sProvider, sConnectionString)
        {
        }

        public SessionDatabaseOperator(string sProvider, string sConnectionString, int operationTimeout) : base(sProvider, sConnectionString, operationTimeout)
        {
        }
    }

    public class SitUploadHelper
    {
        public static bool NeedToUploadSession(DateTime current, DateTime dbSession, int days)
        {
            double DayMills = new TimeSpan(1, 0, 0, 0).TotalMilliseconds;
            // Adding the 5% tolerance
            double tolerance = DayMills*0.05;
            if (DateTime.Compare(current, dbSession) > 0)
            {
                // The gap is padded by 5% of a day (72 minutes), so with days = 7 a gap of 6 days
                // 23 hours counts as 7 days 0 h 12 min and returns true; if current is not after
                // dbSession, the result is false.
                double res = (current - dbSession).TotalMilliseconds + tolerance;
                if (res >= new TimeSpan(days, 0, 0, 0).TotalMilliseconds)
                    return true;
            }
            return false;
        }
    }
}
