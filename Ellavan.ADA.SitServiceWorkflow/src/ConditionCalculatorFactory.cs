/*
 * Turns a condition tree into a matching tree of calculators. CreateCalculator picks a calculator
 * by the condition's runtime type: composite conditions recurse through CreateCompositeCalculator,
 * property conditions go to CreatePropertyCalculator, which picks by value kind, and
 * empty-primary-membership conditions get the snapshot. The same snapshot is handed down unchanged
 * through the recursion, and only membership calculators use it. Unrecognised types are traced and
 * yield null.
 */
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.Auditing.Workflow;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common.Snapshot;

internal sealed class ConditionCalculatorFactory
{
    internal IConditionCalculator CreateCalculator(ICondition condition,
                                          SnapshotReadOnlyStorage<int> snapshot)
    {
        var compositeCondition = condition as CompositeCondition;
        if (compositeCondition != null)
        {
            return CreateCompositeCalculator(compositeCondition, snapshot);
        }

        var propertyCondition = condition as PropertyCondition;
        if (propertyCondition != null)
        {
            return CreatePropertyCalculator(propertyCondition);
        }

        var emptyPrimaryMembershipCondition
            = condition as EmptyPrimaryMembershipCondition;
        if (emptyPrimaryMembershipCondition != null)
        {
            // A missing snapshot is only traced; the calculator is still built, with a null
            // snapshot.
            if (snapshot == null)
                Trace.TraceError("Expected not null snapshot {0} for EmptyPrimaryMembershipCondition");
            return new PrimaryMembershipCalculator(emptyPrimaryMembershipCondition, snapshot);
        }

        Trace.TraceError(string.Format("Unknown condition type {0}", condition));

        // Callers get null for an unknown type, so they must handle a null calculator.
        return null;
    }

    internal CompositeConditionCalculator CreateCompositeCalculator(CompositeCondition compositeCondition,
                                                                  SnapshotReadOnlyStorage<int> snapshot)
    {
        var conditionCalculators = new List<IConditionCalculator>();
        foreach (Condition condition in compositeCondition.ConditionsList)
        {
            // Each child goes back through CreateCalculator, so nested composites become nested
            // composite calculators, and an unknown child adds a null entry to the list.
            conditionCalculators.Add(CreateCalculator(condition, snapshot));
        }
        return new CompositeConditionCalculator(conditionCalculators, compositeCondition.CompositeOperator);
    }

    /// <summary>
    /// Static because property calculators need no snapshot.
    /// </summary>
    internal static IConditionCalculator CreatePropertyCalculator(PropertyCondition propertyCondition)
    {
        var propStrCondition = propertyCondition as StringPropertyCondition;
        if (propStrCondition != null)
        {
            return new StringConditionEvaluator(propStrCondition);
        }

        var propIntCondition = propertyCondition as IntPropertyCondition;
        if (propIntCondition != null)
        {
            return new IntPropertyConditionCalculator(propIntCondition);
        }

        var propDateAgeCondition = propertyCondition as DateAgePropertyCondition;
        if (propDateAgeCondition != null)
        {
            return new DateAgeEvaluator(propDateAgeCondition);
        }

        // Null here also becomes null from CreateCalculator.
        Trace.TraceError(string.Format("Unknown condition type {0}", propertyCondition));

        return null;

    }
}
