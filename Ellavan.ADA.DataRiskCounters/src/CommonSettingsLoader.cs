/*
 * Builds a CommonSettings object for one container by filling it through a config-server updater
 * that is wrapped in an accumulating updater keyed to a fixed identifier.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

internal sealed class CommonSettingsLoader
{
    private static readonly Guid _dataRiskCountersId = new Guid("3017360A-2041-4039-8629-0DBF5EB485F1");

    private readonly Guid _containerId;

    public CommonSettingsLoader(Guid containerId)
    {
        _containerId = containerId;
    }

    internal CommonSettings LoadCommonSettings()
    {
        var commonSettings = new CommonSettings();
        var settingsUpdater = new CommonSettingsUpdater(ConfigServerFactory.GetInstance(), _containerId);
        var accumulatedSettingsUpdater = new CommonSettingsUpdaterAccumulated(_dataRiskCountersId, settingsUpdater);
        // The updater fills the object in place, and the same object is returned afterwards.
        accumulatedSettingsUpdater.UpdateCommonSettings(commonSettings);

        return commonSettings;
    }
}
