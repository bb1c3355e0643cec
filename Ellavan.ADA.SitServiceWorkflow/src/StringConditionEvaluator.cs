/*
 * Decides whether one object's string property satisfies a StringPropertyCondition, using ordinal
 * case-insensitive comparison for every operator.
 */
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using System;
using System.Diagnostics;

internal sealed class StringConditionEvaluator : ConditionCalculatorBase
{
  private readonly StringPropertyCondition _condition;

  public StringConditionEvaluator(StringPropertyCondition condition)
  {
    _condition = condition;
  }

  public override bool GetResult(IObjectPropertiesReadContext context)
  {
    string actualPropertyValue;
    var propertyFound = TryReadProperty(_condition.PropertyName, context, out actualPropertyValue);
    // An absent property counts as empty, so only the Empty operator matches it.
    if (!propertyFound)
    {
      return (_condition.StringOperator == StringOperator.Empty);
    }

    switch (_condition.StringOperator)
    {
    case StringOperator.Equals:
      // string.Equals treats two nulls as equal, so a null value matches a null PropertyValue
      // here.
      return string.Equals(_condition.PropertyValue, actualPropertyValue, StringComparison.OrdinalIgnoreCase);

    case StringOperator.NotEquals:
      return !string.Equals(_condition.PropertyValue, actualPropertyValue, StringComparison.OrdinalIgnoreCase);

    case StringOperator.Contains:
      // A present but null value never contains, starts with or ends with anything, while Empty
      // accepts both null and an empty string.
      if (actualPropertyValue == null)
      {
        return false;
      }

      return actualPropertyValue.IndexOf(_condition.PropertyValue, 0, StringComparison.OrdinalIgnoreCase) >= 0;

    case StringOperator.Empty:
      return (string.IsNullOrEmpty(actualPropertyValue));

    case StringOperator.StartsWith:
      return actualPropertyValue != null && actualPropertyValue.StartsWith(_condition.PropertyValue, StringComparison.OrdinalIgnoreCase);

    case StringOperator.EndsWith:
      return actualPropertyValue != null && actualPropertyValue.EndsWith(_condition.PropertyValue, StringComparison.OrdinalIgnoreCase);

    default:
      break;
    }

    // Reached only for operator values outside the handled cases. The value is traced as an error
    // and the condition fails.
    Trace.TraceError("Unknown StringOperator: {0}", _condition.StringOperator);
    return false;
  }
}
