/*
 * Combines several settings updaters into one that applies each of them to the same settings
 * object in the order given. A later updater therefore overwrites values set by an earlier one.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonSettingsUpdaterAccumulated : ICommonSettingsUpdater
    {
        private readonly IEnumerable<ICommonSettingsUpdater> updaters;

        /// <summary>
        /// The array reference is kept as given; with no updaters, UpdateCommonSettings leaves the
        /// settings untouched.
        /// </summary>
        public CommonSettingsUpdaterAccumulated(params ICommonSettingsUpdater[] updaters)
        {
            this.updaters = updaters;
        }

        /// <summary>
        /// Runs the given updater, then sets the short-term archive path of the data source.
        /// </summary>
        public CommonSettingsUpdaterAccumulated(Guid dataSource, ICommonSettingsUpdater updater)
            : this(updater, new CommonSettingsUpdaterByRegistry(dataSource))
        {
        }

        public static ICommonSettingsUpdater CreateDefaultCommonSettingsUpdater(Guid dataSource)
        {
            // The config-server updater comes first, so the registry updater's values win where
            // both set the same member.
            return new CommonSettingsUpdaterAccumulated(
                new CommonSettingsUpdater(ConfigServerFactory.GetInstance(), dataSource),
                new CommonSettingsUpdaterByRegistry(dataSource)
            );
        }

        public static CommonSettings CreateDefaultCommonSettings(Guid dataSource)
        {
            // Builds a new settings object, fills it with the default updater pair, and returns
            // it.
            var settings = new CommonSettings();
            CreateDefaultCommonSettingsUpdater(dataSource).UpdateCommonSettings(settings);
            return settings;
        }

        public void UpdateCommonSettings(CommonSettings settings)
        {
            foreach (var updater in updaters)
            {
                updater.UpdateCommonSettings(settings);
            }
        }
    }
}
