/*
 * Collects read contexts that match a calculation's condition, then counts the distinct in-scope
 * objects against a snapshot. Process is called per context and keeps those passing the main
 * condition. ProcessSnapshot then walks the kept contexts and their child objects: it skips
 * omitted paths, counts each object ID once when the scope condition holds, and recurses into
 * children when expansion is enabled. Any exception goes to the callback, sets active to false,
 * clears the kept contexts and zeroes the counter. Nothing here sets active back to true, so both
 * entry points then do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;

internal sealed class ScopeReadHandler : IRiskCalculationHolder, Ellavan.ADA.Common.Snapshot.IReadContextHandler
{
    /// <summary>
    /// Decides in Process whether a context is kept; objectCalculator decides counting, and
    /// expandedObjectsConditionComputer decides recursion.
    /// </summary>
    private readonly IConditionCalculator calculator;
    private readonly IConditionCalculator objectCalculator;
    private readonly IConditionCalculator expandedObjectsConditionComputer;
    private readonly Calculation calculation;
    private readonly Action<Exception, Calculation> onProcessException;

    private readonly ConditionCalculatorFactory conditionFactory = new ConditionCalculatorFactory();
    /// <summary>
    /// Fetched once in the constructor and reused for every omit check.
    /// </summary>
    private Ellavan.ADA.Common.EllavanLists.IOmitContainer omitPathContainer;
    private List<IObjectPropertiesReadContext> readContextList = new List<IObjectPropertiesReadContext>();
    private bool active = true;

    public ScopeReadHandler(
        Calculation calculation,
        Action<Exception, Calculation> onProcessException,
        IOmitListProvider omitListProvider,
        SnapshotReadOnlyStorage<int> attributeProvider = null)
    {
        this.calculation = calculation;
        this.onProcessException = onProcessException;
        this.omitPathContainer = omitListProvider.GetPathContainer();
        this.calculator = this.conditionFactory.CreateCalculator(calculation.Condition, attributeProvider);
        this.objectCalculator = this.conditionFactory.CreateCalculator(calculation.AttributeScopeQuery.Condition, attributeProvider);
        if (calculation.AttributeScopeQuery.Expanded)
        {
            // Without a dedicated expansion condition, recursion reuses the main condition
            // calculator.
            this.expandedObjectsConditionComputer = calculation.AttributeScopeQuery.ExpandedObjectsCondition != null
                                                        ? this.conditionFactory.CreateCalculator(calculation.AttributeScopeQuery.ExpandedObjectsCondition, attributeProvider)
                                                        : this.calculator;
        }
    }

    public int ObjectsCounter { get; private set; }

    public bool IsEnabled()
    {
        return active;
    }

    /// <summary>
    /// The number of counted objects.
    /// </summary>
    public int TransactionBatchSize()
    {
        return ObjectsCounter;
    }

    public List<IObjectPropertiesReadContext> GetCollectedContexts()
    {
        return readContextList;
    }

    public Calculation RiskCalculation()
    {
        return calculation;
    }

    public void Process(IObjectPropertiesReadContext readContext)
    {
        try
        {
            // Checking IsEnabled first means that, after a failure, the condition is never
            // evaluated again and nothing more is kept.
            if (IsEnabled() && calculator.GetResult(readContext))
            {
                GetCollectedContexts().Add(readContext);
            }
        }
        catch (Exception ex)
        {
            onProcessException(ex, RiskCalculation());
            // Disabling before clearing means a failed calculation reports once and then drops all
            // later input.
            active = false;
            GetCollectedContexts().Clear();
            ObjectsCounter = 0;
        }
    }

    public void ProcessSnapshot(IObjectPropertiesReadOnlyStorage<Guid> guidsProvider, SnapshotReadOnlyStorage<int> attributeValueProvider)
    {
        try
        {
            if (!IsEnabled())
            {
                return;
            }

            ComputeImplementation(guidsProvider, attributeValueProvider);
        }
        catch (Exception ex)
        {
            onProcessException(ex, RiskCalculation());
            active = false;
            GetCollectedContexts().Clear();
            ObjectsCounter = 0;
        }
    }

    private void ComputeImplementation(IObjectPropertiesReadOnlyStorage<Guid> guidsProvider, SnapshotReadOnlyStorage<int> attributeValueProvider)
    {
        // Reset on each call; the kept list is not cleared, so calling again re-walks the same
        // contexts and recounts from zero.
        ObjectsCounter = 0;

        // Shared by top-level and child contexts, so an object counts once however it is reached.
        // Example: kept contexts A and B both match, and A has B as a child; the count is 2, not
        // 3.
        var processedUserIds = new HashSet<Guid>();
        // Records objects whose children were already walked, which stops recursion from looping
        // on cycles.
        var expandedObjects = new HashSet<Guid>();

        foreach (var readContext in GetCollectedContexts())
        {
            // An omitted context is neither counted nor expanded.
            if (IsInOmitList(readContext))
            {
                continue;
            }

            if (objectCalculator.GetResult(readContext) && !processedUserIds.Contains(readContext.ObjectId))
            {
                ++ObjectsCounter;
                processedUserIds.Add(readContext.ObjectId);
            }

            // Children are walked even when the context itself fails the scope condition.
            SnapshotStuff(processedUserIds, expandedObjects, readContext, guidsProvider, attributeValueProvider);
        }
    }

    private bool IsInOmitList(IObjectPropertiesReadContext context)
    {
        // Omission depends only on the value of one property, looked up in the path container.
        return omitPathContainer.Contains(context.GetPropertyValue(StringDecoder.GetString(67864125)));
    }

    private void SnapshotStuff(
        HashSet<Guid> processedUserIds,
        HashSet<Guid> expandedObjects,
        IObjectPropertiesReadContext readContext,
        IObjectPropertiesReadOnlyStorage<Guid> guidsProvider,
        SnapshotReadOnlyStorage<int> attributeValueProvider)
    {
        // Marked before its children are walked, so a child that links back to this object is not
        // expanded again.
        expandedObjects.Add(readContext.ObjectId);

        foreach (var expandedReadContext in GetExpandedReadContexts(readContext, guidsProvider, attributeValueProvider))
        {
            if (IsInOmitList(expandedReadContext))
            {
                continue;
            }

            if (objectCalculator.GetResult(expandedReadContext) && !processedUserIds.Contains(expandedReadContext.ObjectId))
            {
                ++ObjectsCounter;
                processedUserIds.Add(expandedReadContext.ObjectId);
            }

            // Direct children are always counted; walking deeper needs Expanded, an object not yet
            // expanded and a passing expansion condition.
            if (RiskCalculation().AttributeScopeQuery.Expanded && !expandedObjects.Contains(expandedReadContext.ObjectId) && this.expandedObjectsConditionComputer.GetResult(expandedReadContext))
            {
                SnapshotStuff(processedUserIds, expandedObjects, expandedReadContext, guidsProvider, attributeValueProvider);
            }
        }
    }

    /// <summary>
    /// Deferred through yield, so the child list is built only when enumeration starts. Any
    /// exception surfaces during the foreach in SnapshotStuff and is caught in ProcessSnapshot.
    /// </summary>
    private IEnumerable<IObjectPropertiesReadContext> GetExpandedReadContexts(
        IObjectPropertiesReadContext readContext,
        IObjectPropertiesReadOnlyStorage<Guid> guidsProvider,
        SnapshotReadOnlyStorage<int> attributeValueProvider)
    {
        // prepare object specific properties
        return PrepareExpandedObjectProperties();

        // local method implementation
        IEnumerable<IObjectPropertiesReadContext> PrepareExpandedObjectProperties()
        {
            // Yields nothing unless the scope's property name equals a fixed value. Otherwise,
            // children come from two sources.
            if (string.Equals(RiskCalculation().AttributeScopeQuery.PropertyName, StringDecoder.GetString(67864110)))
            {
                var childObjectPropertiesList = new List<IObjectPropertiesReadContext>();

                // Only the first stored properties entry for each parsed GUID is used; GUIDs with
                // no entry are skipped.
                var childObjectGuids = MemberExtendedParser.ParseObjectGuids(readContext.GetPropertyValue(StringDecoder.GetString(67864073))).ToList();
                foreach (var guid in childObjectGuids)
                {
                    var objectProperties = guidsProvider.GetObjectProperties(guid).FirstOrDefault();
                    if (objectProperties == null)
                    {
                        continue;
                    }

                    childObjectPropertiesList.Add((IObjectPropertiesReadContext)objectProperties);
                }

                // The second source needs both an attribute provider and the property; otherwise
                // only GUID-linked children are returned.
                if (attributeValueProvider != null && readContext.TryGetPropertyValue(StringDecoder.GetString(67864292), out var arrayLink))
                {
                    var objectIndex = arrayLink.LastIndexOf(StringDecoder.GetString(67864302), StringComparison.OrdinalIgnoreCase);
                    // Takes the text after the last separator match, skipping exactly one
                    // character. If there is no match, LastIndexOf gives -1 and the whole string
                    // is parsed. Non-numeric text makes Convert.ToInt32 throw, which disables the
                    // handler.
                    var objectTypeId = Convert.ToInt32(arrayLink.Substring(objectIndex + 1));

                    foreach (var objectProperties in attributeValueProvider.GetObjectProperties(objectTypeId))
                    {
                        childObjectPropertiesList.Add((IObjectPropertiesReadContext)objectProperties);
                    }
                }

                foreach (var childObjectPropertiesContext in childObjectPropertiesList)
                {
                    // Each child is wrapped before it is yielded, so callers see the wrapper
                    // rather than the stored object.
                    yield return new ObjPropReadContextAdWrap(childObjectPropertiesContext);
                }
            }
        }
    }
}
