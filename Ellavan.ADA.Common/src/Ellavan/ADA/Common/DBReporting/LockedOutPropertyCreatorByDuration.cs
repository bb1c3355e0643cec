/*
 * Turns a lockout start time into a lockout end time by adding a fixed duration, then emits it
 * through LockedOutPropertyCreator.
 */
namespace Ellavan.ADA.Common.DBReporting
{
    public class LockedOutPropertyCreatorByDuration : ILockedOutPropertyCreator
	{
		private readonly long _lockoutDurationTicks = 0;

		public LockedOutPropertyCreatorByDuration(long lockoutDurationTicks)
		{
			this._lockoutDurationTicks = lockoutDurationTicks;
			return;
		}

		public IPropertyValue CreateAccountLockedOut(string objectGuid, long lockoutTime)
		{
			return this.CreateLockedOutTime(objectGuid, lockoutTime);
		}

		private IPropertyValue CreateLockedOutTime(string objectGuid, long lockoutTime)
		{
			// A zero lockout time is passed through as 0 without adding the duration.
			if (lockoutTime == 0)
			{
				return LockedOutPropertyCreator.GetAccountLockedOut(objectGuid, 0);
			}

			// long.MinValue cannot be negated without overflow, so this duration is mapped
			// straight to the value 1.
			if (this._lockoutDurationTicks == long.MinValue)
			{
				return LockedOutPropertyCreator.GetAccountLockedOut(objectGuid, 1);
			}

			long dur = this._lockoutDurationTicks;
			// Negative durations are made positive: a duration of -300 with lockout time 1000
			// gives 1300.
			if (this._lockoutDurationTicks < 0)
			{
				dur = this._lockoutDurationTicks * -1;
			}

			long time = lockoutTime + dur;
			return LockedOutPropertyCreator.GetAccountLockedOut(objectGuid, time);
		}
	}
}
