/*
 * Estimates how to page a PowerShell query over the GUID space by probing only the first slice of
 * it. The GUID bounds are split into 10 parts, then 100, 1000 and so on, until the first part
 * returns fewer objects than the group size. The count from that slice is scaled up to the whole
 * space to choose the values passed to PowershellGuidPolicy.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Powershell;
using Ellavan.ADA.ExchangeServer.PowershellGuidPaginator;
using Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.Interfaces;

internal sealed class GuidPolicyFactory
{
    public static IPowershellGuidPolicy FetchGuidPolicy(IPowershellConnection connection, string root, string groupBy, string cmdName, PowershellCommandParameter[] @params, uint maxResultSize)
    {
        // maxResultSize is used as the group size, and 10 is the first split count.
        return CalculateOptimalResultSize(connection, maxResultSize, root, groupBy, cmdName, @params, 10);
    }


    private static IPowershellGuidPolicy CalculateOptimalResultSize(IPowershellConnection connection, uint groupSize, string root, string groupBy, string cmdName, PowershellCommandParameter[] @params, uint startingMaxResultSize)
    {
        Trace.TraceInformation("Calculating Maximum Result Size for " + cmdName + " on " + root + @" aggregating by """ + groupBy);

        long bestResult = 0;
        uint bestValue = startingMaxResultSize;
        PowershellPageQuery cmdBuilder = new  PowershellPageQuery(connection, root, groupBy);
        foreach (var param in @params)
        {
            cmdBuilder.AddCmdletParam(param);
        }
        cmdBuilder.SetFilterExpression(cmdName);

        for (int i = 0; i < 8; i++)
        {
            Trace.TraceInformation(string.Format(@"CalculateOptimalResultSize has started pagination with GroupSize={0}, MaxResultSize={1}", groupSize, bestValue));
            var bounds = new PowershellGuidBounds().Split(bestValue);
            var results = cmdBuilder.GetObjects(bounds.First(), groupSize);

            // A full group means the slice may hold more objects, so the next round uses ten times
            // as many smaller slices.
            if (results.Count < groupSize)
            {
                if (results.Count == 0)
                {
                    Trace.TraceInformation(@"CalculateOptimalResultSize returned 0 results");
                    return new PowershellGuidPolicy(groupSize, 2, 2, null);
                }
                else
                {
                    // The product is computed as long because Count is int and bestValue is uint.
                    // Example: 37 results with bestValue 100 give 3700, and adding a tenth gives
                    // 4070.
                    bestResult = results.Count * bestValue;
                    bestResult += bestResult / 10L;

                    Trace.TraceInformation(@"CalculateOptimalResultSize returned after finding " + bestResult.ToString() + " results");
                    break;
                }
            }
            else
            {
                bestValue *= 10;
            }
        }

        if (bestResult == 0)
        {
            Trace.TraceInformation(@"CalculateOptimalResultSize returned after checking all SizeValues. " + bestValue.ToString() + " is returned");
            // This is reached only when all 8 rounds returned a full group, which leaves bestValue
            // at 10^9. The 2*10^9 passed still fits in a uint.
            return new PowershellGuidPolicy(groupSize, bestValue * 2, 4, null);
        }

        // Continuing the example with a group size of 1000, 4070/1000 gives 4. Results below 2 are
        // raised to 2.
        uint bestSize = (uint)(bestResult / groupSize);
        return new PowershellGuidPolicy(groupSize, bestSize > 2 ? bestSize : 2, 2, null);
    }
}
