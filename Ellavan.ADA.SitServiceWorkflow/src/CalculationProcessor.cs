/*
 * Counts how many read contexts are accepted by the condition calculator built from one
 * Calculation's Condition. Each Process call that gets a true result adds one to the count. The
 * first exception goes to the reportError callback, and the processor then stays disabled with a
 * count of zero. Later calls change nothing.
 */
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using System;

internal sealed class CalculationProcessor : IRiskCalculationHolder, IReadContextHandler
{
    private readonly Action<Exception, Calculation> _ReportError;
    private readonly IConditionCalculator _dataCalculator;
    private int _processedCount;
    /// <summary>
    /// Starts true, so a new processor is enabled; only a caught exception clears it, and nothing
    /// sets it back.
    /// </summary>
    private bool _anySuccess = true;
    private Calculation _adapterSetting;
    private readonly ConditionCalculatorFactory _calcFactory = new ConditionCalculatorFactory();

    public CalculationProcessor(Calculation adapterSetting, Action<Exception, Calculation> reportError
        , SnapshotReadOnlyStorage<int> storage = null)
    {
        SetADSetting(adapterSetting);
        _ReportError = reportError;
        _dataCalculator = _calcFactory.CreateCalculator(adapterSetting.Condition, storage);
        SetProcessed(0);
    }

    public int TransactionBatchSize()
    {
        return _processedCount;
    }

    private void SetProcessed(int processedCount)
    {
        _processedCount = processedCount;
    }

    public bool IsEnabled()
    {
        return _anySuccess;
    }

    private void SetEnabled(bool anySuccess)
    {
        _anySuccess = anySuccess;
    }

    public Calculation RiskCalculation()
    {
        return _adapterSetting;
    }

    private void SetADSetting(Calculation adapterSetting)
    {
        _adapterSetting = adapterSetting;
    }

    public void Process(IObjectPropertiesReadContext objectPropertiesContext)
    {
        try
        {
            // IsEnabled is checked first and short-circuits, so the calculator is never called
            // again after an earlier call has thrown.
            if (IsEnabled() && _dataCalculator.GetResult(objectPropertiesContext))
            {
                var totalObjects = TransactionBatchSize();
                SetProcessed(totalObjects+1);
            }
        }
        catch (Exception e)
        {
            _ReportError(e, RiskCalculation());
            SetEnabled(false);
            SetProcessed(0);
        }
    }
}
