/*
 * Evaluates conditions against one object's properties. Each calculator answers true or false from
 * values read through an IObjectPropertiesReadContext. IntPropertyConditionCalculator parses a
 * named property as an integer and compares it with the condition's value.
 * PrimaryMembershipCalculator takes the trailing number of the primary membership value and checks
 * it against a snapshot set of integers. ConditionCalculatorBase gives subclasses a shared
 * property read.
 */
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using System;
using System.Diagnostics;

internal sealed class IntPropertyConditionCalculator : ConditionCalculatorBase
{
    private readonly IntPropertyCondition mCondition;

    public IntPropertyConditionCalculator(IntPropertyCondition condition)
    {
        mCondition = condition;
    }

    public override bool GetResult(IObjectPropertiesReadContext propertiesReadContext)
    {
        int value;
        // A missing property, or text that is not an integer, makes the result false for every
        // operator, including NotEquals and NotHaveFlag.
        if (!TryGetValue(mCondition.PropertyName, propertiesReadContext, out value)) return false;

        switch (mCondition.IntOperator)
        {
            case IntOperator.Equals:
                return mCondition.PropertyValue.Equals(value);

            case IntOperator.NotEquals:
                return !mCondition.PropertyValue.Equals(value);

            // Every bit of the condition value must be set. Value 6 with flag 4 gives 6 & 4 = 4,
            // which is true; with flag 8 it gives 0, which is false. A flag of 0 always passes.
            case IntOperator.HaveFlag:
                return (value & mCondition.PropertyValue) == mCondition.PropertyValue;

            // True only when no bit of the condition value is set, so a flag of 0 also always
            // passes.
            case IntOperator.NotHaveFlag:
                return (value & mCondition.PropertyValue) == 0;

            case IntOperator.More:
                return value > mCondition.PropertyValue;

            case IntOperator.Less:
                return value < mCondition.PropertyValue;

            case IntOperator.MoreOrEquals:
                return value >= mCondition.PropertyValue;

            case IntOperator.LessOrEquals:
                return value <= mCondition.PropertyValue;
        }
        // Reached only for an operator value outside the cases above; it is logged and treated as
        // not met.
        Trace.TraceError(string.Format("Unknown int operator '{0}'.", mCondition.IntOperator));
        return false;
    }

    private bool TryGetValue(string propertyName, IObjectPropertiesReadContext propReadContext, out int result)
    {
        string valueStr;
        if (!TryReadProperty(propertyName, propReadContext, out valueStr))
        {
            result = 0;
            return false;
        }

        int intValue;
        if (!int.TryParse(valueStr, out intValue))
        {
            result = 0;
            return false;
        }

        result = intValue;
        return true;
    }
}

internal sealed class PrimaryMembershipCalculator : IConditionCalculator
{
    private readonly EmptyPrimaryMembershipCondition mCondition;
    private readonly SnapshotReadOnlyStorage<int> mPgsStorage;

    public PrimaryMembershipCalculator(EmptyPrimaryMembershipCondition condition, SnapshotReadOnlyStorage<int> pgsStorage)
    {
        mCondition = condition;
        mPgsStorage = pgsStorage;
    }

    public bool GetResult(IObjectPropertiesReadContext propertiesGetContext)
    {
        string pgid;
        // The result is true when the property is missing, has no separator or ends in something
        // other than an integer, so an unreadable value counts as no primary membership.
        if (!propertiesGetContext.TryGetPropertyValue(ADAICConsts.AD_PRIMARY_MEMBERSHIP, out pgid))
        {
            return true;
        }

        int rid = pgid.LastIndexOf(DataConverter.SID_SEPARATOR, StringComparison.OrdinalIgnoreCase); // removing PGS domain sid
        if (rid < 0)
        {
            return true;
        }

        int pgsRid;
        if (!int.TryParse(pgid.Substring(rid + 1), out pgsRid)) // parsing RID from string
        {
            return true;
        }

        // Otherwise the condition holds only when the trailing number is absent from the storage;
        // for a value ending in 513, a storage holding 513 gives false.
        return !mPgsStorage.Contains(pgsRid);
    }
}

internal abstract class ConditionCalculatorBase : IConditionCalculator
{
    public abstract bool GetResult(IObjectPropertiesReadContext propertiesReadContext);

    protected bool TryReadProperty(string propertyName, IObjectPropertiesReadContext propertiesReadContext, out string res)
    {
        return propertiesReadContext.TryGetPropertyValue(propertyName, out res);
    }
}
