/*
 * Runs a PowerShell range command and hands its results on in batches. PsObjectsEnumerator
 * produces the raw PSObjects, and ProducerConsumerEnumerable passes groups of them to a consumer
 * that parses each item.
 */
using System.Collections.Generic;
using System.Management.Automation;

using Ellavan.ADA.ExchangeServer.CommandExecution;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services.Threading;

sealed class PsObjectPipeline
{
    internal static void RunPipeline<T>(IPowershellConnection connection,
        IRangeCommandCreator commandCreator,
        System.Func<PSObject, T> parseItems,
        System.Action<IEnumerable<T>> recieveData)
    {
        var source = new PsObjectsEnumerator(connection, commandCreator);
        ProducerConsumerEnumerable.Run(source, items =>
        {
            var parsed = new List<T>();
            foreach (var item in items)
            {
                var oneItem = parseItems(item);
                parsed.Add(oneItem);
            }
            // The whole batch is parsed before the callback runs, so recieveData gets one list per
            // batch.
            recieveData(parsed);
        }, 100, 1000);
    }
}
