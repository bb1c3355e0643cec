/*
 * Decides whether an item needs upgrading to a target version, and records attempts and success.
 * It uses an ItemUpgradeData record that is loaded once from a directory, cached, and replaced by
 * a fresh record when loading yields nothing. UpgradeRequired and Save share that cached record,
 * so a Save changes what later UpgradeRequired calls see.
 */
using System;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class UpgradeManager
    {
        readonly ItemUpgradeDataManager _upgradeManager;
        readonly double _newVersion;
        readonly DateTime _newTimestamp;
        readonly TimeSpan _upgradeTimeout;

        ItemUpgradeData _upgradeData;

        public UpgradeManager(string directory, double version, DateTime timestamp, TimeSpan timeout)
        {
            _upgradeManager = new ItemUpgradeDataManager(directory);
            _newVersion = version;
            _newTimestamp = timestamp;
            _upgradeTimeout = timeout;
        }

        /// <summary>
        /// A Version already at or above the target ends the check with false. An UpgradeVersion
        /// different from the target, or no recorded timestamp, means true.
        /// </summary>
        public bool UpgradeRequired()
        {
            EnsureUpgradeCreated();

            TraceHelper.TraceVerbose("Upgrade data=" + _upgradeData.ToString());

            if (_upgradeData.Version >= _newVersion)
            {
                return false;
            }

            if (_upgradeData.UpgradeVersion < _newVersion)
            {
                return true;
            }

            if (_upgradeData.UpgradeVersion > _newVersion)
            {
                return true;
            }

            if (_upgradeData.UpgradeTimestamp == DateTime.MinValue)
            {
                return true;
            }

            // Example: a stored timestamp of 10:00 with a 30-minute timeout gives 10:30. A new
            // timestamp of 10:20 returns true; 10:40 returns false.
            return (_upgradeData.UpgradeTimestamp.Add(_upgradeTimeout) > _newTimestamp);
        }

        public void Save(bool success = true)
        {
            EnsureUpgradeCreated();

            if (_upgradeData.Version >= _newVersion)
            {
                return;
            }

            // The timestamp and UpgradeVersion are set only when the stored UpgradeVersion is
            // below the target. A repeated failed Save therefore keeps the first attempt's
            // timestamp.
            if (_upgradeData.UpgradeVersion < _newVersion)
            {
                _upgradeData.UpgradeTimestamp = _newTimestamp;
                _upgradeData.UpgradeVersion = _newVersion;
            }

            // Only a successful save raises Version, which makes later UpgradeRequired calls
            // return false.
            if (success)
            {
                _upgradeData.Version = _newVersion;
            }

            _upgradeManager.Save(_upgradeData);
        }

        void EnsureUpgradeCreated()
        {
            if (_upgradeData== null)
            {
               // A failed load leaves the field null, and the fallback record with default values
               // then applies.
               _upgradeManager.TryLoad(out _upgradeData);
                if (_upgradeData == null)
                {
                    _upgradeData = new ItemUpgradeData();
                }
            }
        }

    }
}
