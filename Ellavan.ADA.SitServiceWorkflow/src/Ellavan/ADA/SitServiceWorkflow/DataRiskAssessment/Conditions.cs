using System;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    /// <summary>
    /// A risk calculation's condition, as ConditionCalculatorFactory and CalculationServices take it.
    /// </summary>
    public interface ICondition
    {
    }

    /// <summary>
    /// Base of the serialized conditions (property, composite and empty primary membership); the
    /// calculation and scope query XmlInclude the subclasses.
    /// </summary>
    [Serializable]
    public abstract class Condition : ICondition
    {
    }

    /// <summary>
    /// Holds no settings: true for an object whose primary group is unknown or not in the snapshot
    /// (PrimaryMembershipCalculator).
    /// </summary>
    [Serializable]
    public class EmptyPrimaryMembershipCondition : Condition
    {
    }
}
