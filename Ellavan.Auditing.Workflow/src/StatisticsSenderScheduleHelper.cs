/*
 * Decides when statistics are due from a last-send time that StatisticSenderSettingsManager keeps
 * in the given directory. NeedToSendStatistic is true once the current UTC time reaches the
 * trigger's next fire time after the last send, and UpdateLastSendTime records now.
 */
using System;
using Ellavan.Auditing.Services;

namespace Ellavan.Auditing.Workflow
{
    public class StatisticsSenderScheduleHelper
    {
        private readonly StatisticSenderSettingsManager _manager;

        public StatisticsSenderScheduleHelper(string directory)
        {
            _manager = new StatisticSenderSettingsManager(directory);
        }

        public bool NeedToSendStatistic(uint intervalDays)
        {
            var settings = _manager.Load();
            // DateTime.MinValue, the default of an unset DateTime, counts as never sent, so the
            // first check is always due.
            if (settings.LastSendTime == DateTime.MinValue)
                return true;
            var nextFireTime = new TriggerFactory()
                .CreteEveryXDaysTrigger(intervalDays, 1)
                .GetNextFireTimeUtc(settings.LastSendTime);
            return DateTime.UtcNow >= nextFireTime;
        }

        public void UpdateLastSendTime()
        {
            var settings = new StatisticSenderSettings{ LastSendTime = DateTime.UtcNow };
            _manager.Save(settings);
        }
    }
}
