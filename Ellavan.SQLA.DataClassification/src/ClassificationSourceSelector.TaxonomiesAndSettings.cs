// The other half of ClassificationSourceSelector (declared partial), lost from the tree; written from
// its callers: DataClassificationProcessor.GetClassifications (GetTaxonomies), StartSafely and
// GetDcReceiverConfiguration (GetDcReceiverSettings), and the ExecuteSafely wrappers (LogPrefix,
// LogPostfix).
using System.Collections.Generic;
using Ellavan.SQLA.Common.Services.Interfaces;
using ReceiverSettings = Ellavan.SQLA.DcLib.Ixdevo.DcReceiverSettings;

internal sealed partial class ClassificationSourceSelector
{
    private const string LogPrefix = "Enter ";

    private const string LogPostfix = "Leave ";

    /// <summary>Classifies the documents (one result per key, in their order).</summary>
    public ICollection<TaxonomiesInfo> GetTaxonomies(ICollection<DocumentKey> dKeys)
    {
        return ExecuteSafely(() => Classify(dKeys), "GetTaxonomies");
    }

    /// <summary>
    /// The receiver's settings: each value the configuration leaves unset (null) takes the
    /// receiver's default; no configuration at all gives the defaults.
    /// </summary>
    private ReceiverSettings GetDcReceiverSettings(Ellavan.SQLA.Common.Services.Interfaces.DcReceiverSettings configuration)
    {
        var defaults = ReceiverSettings.DefaultSettings;
        if (configuration == null)
            return defaults;

        return new ReceiverSettings
        {
            DocumentReadPageSize = GetDefaultValue(configuration.DocumentReadPageSize, defaults.DocumentReadPageSize),
            DocumentStoreBatchSize = GetDefaultValue(configuration.DocumentStoreBatchSize, defaults.DocumentStoreBatchSize),
            DocumentRemoveBatchSize = GetDefaultValue(configuration.DocumentRemoveBatchSize, defaults.DocumentRemoveBatchSize),
            DocumentSearchBatchSize = GetDefaultValue(configuration.DocumentSearchBatchSize, defaults.DocumentSearchBatchSize),
            VacuumRatio = GetDefaultValue(configuration.VacuumRatio, defaults.VacuumRatio),
            EmptySourceReadInterval = GetDefaultValue(configuration.EmptySourceReadInterval, defaults.EmptySourceReadInterval),
            SourceListUpdateInterval = GetDefaultValue(configuration.SourceListUpdateInterval, defaults.SourceListUpdateInterval),
            OldDataRetention = GetDefaultValue(configuration.OldDataRetention, defaults.OldDataRetention),
            OldDataDeleteInterval = GetDefaultValue(configuration.OldDataDeleteInterval, defaults.OldDataDeleteInterval),
            DbExclusiveLock = GetDefaultValue(configuration.DbExclusiveLock, defaults.DbExclusiveLock),
            ThrowBusyException = defaults.ThrowBusyException,
            DocumentNameIdSource = GetDefaultValue(configuration.DocumentNameIdSource, defaults.DocumentNameIdSource),
            ConsumeStrategyFactor = GetDefaultValue(configuration.ConsumeStrategyFactor, defaults.ConsumeStrategyFactor),
            ConsumeStatsConcurrency = GetDefaultValue(configuration.ConsumeStatsConcurrency, defaults.ConsumeStatsConcurrency),
        };
    }
}
