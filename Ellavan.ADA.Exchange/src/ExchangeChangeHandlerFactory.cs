/*
 * Assembles the change handler that runs after Exchange data collection. CreateChangeHandler reads
 * the Exchange server part of the product conveyor settings, then builds a list holding a license
 * handler and a status handler and wraps it in a SafeCompositeChangeHandler tagged with the
 * Exchange collector provider type. The same task-result logger goes to both the status handler
 * and the composite.
 */
using System;
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Activity;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.ScopeAndTarget;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Workflow;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;

sealed class ExchangeChangeHandlerFactory
{
    public ExchangeChangeHandlerFactory(ExchangeSettings exchangeSettings,
        IConveyorSettingsCreator conveyorSettingsCreator,
        ILogger loggerTaskResult)
    {
        this._exchangeSettings = exchangeSettings;
        this._conveyorSettingsCreator = conveyorSettingsCreator;
        this._loggerTaskResult = loggerTaskResult;
    }

    public IChangeHandler CreateChangeHandler()
    {
        // Settings are fetched anew on every call, so each handler built reflects the settings
        // source at that moment.
        var conveyorSettings = _conveyorSettingsCreator.GetProductConveyorSettings().ExchangeServerSettings;
        return CreateExchangeReportingHandler(conveyorSettings);
    }
    private SafeCompositeChangeHandler CreateExchangeReportingHandler(
        ExchangeServersConveyorSettings exchangeDataCollectionSettings)
    {
        var handlers = new List<IChangeHandler>();
        handlers.Add(new LicenseHandler(this._exchangeSettings.ScopeSettings.Name,
            new Guid(ProductDescriptor.ExchangeMailboxProductCode), this._exchangeSettings.ScopeSettings.Id));

        // The status file path comes from the conveyor settings, while the scope name comes from
        // the Exchange settings given to the constructor.
        handlers.Add(new StatusChangeHandler(exchangeDataCollectionSettings.StatusFilePath,
                _exchangeSettings.ScopeSettings.Name,
                ChangeProviderType.ExchCollector, _loggerTaskResult));

        return new SafeCompositeChangeHandler(handlers, ChangeProviderType.ExchCollector, _loggerTaskResult);
    }
    readonly ExchangeSettings _exchangeSettings;
    readonly IConveyorSettingsCreator _conveyorSettingsCreator;
    readonly ILogger _loggerTaskResult;
}
