/*
 * Turns calculation results into risk results, pairing each result with the total it is measured
 * against. Duplicate names are dropped first, keeping the first one seen. Results whose total is
 * missing are then removed repeatedly until none are left. Top-level totals that other results
 * point to are left out of the output.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;

internal sealed class CalculationConverter
{
    /// <summary>
    /// Example: A with total T, T with no total, and B with missing total X. B is dropped, T is
    /// removed as A's root total, and one result is returned: A with MaxValue equal to T.Result.
    /// With a chain C to A to T, A stays because its own total is set, so the output is A (max
    /// T.Result) and C (max A.Result).
    /// </summary>
    public static IEnumerable<RiskResult> BuildRiskResults(IEnumerable<CalculationResult> calcResults)
    {
        // Name is the dictionary key, so a null Name throws here. For a repeated name only the
        // first result survives, and each later copy logs a warning.
        var distinctResults = new Dictionary<string, CalculationResult>();
        foreach (CalculationResult result in calcResults)
        {
            if (distinctResults.ContainsKey(result.Name))
            {
                string message = $"Several entities with name {result.Name} were found. Data risk for entity with name {result.Name} important for results processing.";
                Trace.TraceWarning(message);
                continue;
            }

            distinctResults.Add(result.Name, result);
        }
        // After this call, every non-empty TotalCalculationName in ids names an entry of ids.
        var ids = ResolveDependencies(distinctResults);
        List<RiskResult> riskResults;

        // This is a copy so totals can be removed from the output while ids still resolves their
        // values.
        var calcResultsMap = new Dictionary<string, CalculationResult>(ids);
        foreach (CalculationResult calcResult in ids.Values)
        {
            if (string.IsNullOrEmpty(calcResult.TotalCalculationName))
            {
                continue;
            }

            if (!ids.ContainsKey(calcResult.TotalCalculationName))
            {
                continue;
            }

            var totalCalculationResult = ids[calcResult.TotalCalculationName];
            // Only a total that has no total of its own is removed. Removing the same key twice is
            // harmless, since Dictionary.Remove just returns false.
            if (string.IsNullOrEmpty(totalCalculationResult.TotalCalculationName))
            {
                calcResultsMap.Remove(totalCalculationResult.Name);
            }
        }

        riskResults = new List<RiskResult>();
        foreach (CalculationResult calcResult in calcResultsMap.Values)
        {
            var result = new RiskResult();
            result.Name = calcResult.Name;
            result.Value = calcResult.Result;
            result.CollectionTime = calcResult.CollectionTime;
            if (string.IsNullOrEmpty(calcResult.TotalCalculationName))
            {
                // -1 marks a result that has no total to scale against.
                result.MaxValue = -1;
                riskResults.Add(result);
                continue;
            }

            if (!ids.ContainsKey(calcResult.TotalCalculationName))
            {
                string message = string.Format(
                    "Total calculation result with name {0} was not found. Calculation result for {1} with name {2} will be skipped. Check configuration to fix this problem.",
                    calcResult.TotalCalculationName, calcResult.Name, calcResult.Name);
                Trace.TraceError(message);
                continue;
            }

            var totalCalcResult = ids[calcResult.TotalCalculationName];
            result.MaxValue = totalCalcResult.Result;
            riskResults.Add(result);
        }

        return riskResults;
    }

    /// <summary>
    /// Dropping one result can orphan another that names it as its total. The method therefore
    /// recurses on the survivors until a pass drops nothing. Each extra pass removes at least one
    /// entry, so it always ends, with the empty dictionary as the worst case.
    /// </summary>
    public static Dictionary<string, CalculationResult> ResolveDependencies(Dictionary<string, CalculationResult> calcResults)
    {
        bool nameSkipped = false;
        var neededResults = new Dictionary<string, CalculationResult>();
        foreach (CalculationResult calcResult in calcResults.Values)
        {
            if (string.IsNullOrEmpty(calcResult.TotalCalculationName))
            {
                neededResults.Add(calcResult.Name, calcResult);
            }
            else if (calcResults.ContainsKey(calcResult.TotalCalculationName))
            {
                neededResults.Add(calcResult.Name, calcResult);
            }
            else
            {
                nameSkipped = true;
                string message = string.Format(
                    "Total calculation result with name {0} was not found. Calculation result for {1} with name {2} will be skipped. Check configuration to fix this problem.",
                    calcResult.TotalCalculationName, calcResult.Name, calcResult.Name);
                Trace.TraceWarning(message);
            }
        }

        if (!nameSkipped)
        {
            return neededResults;
        }

        return ResolveDependencies(neededResults);
    }
}
