/*
 * Builds collectors for one container from the settings profiles and runs each one. Every
 * ContainerInfo becomes a RiskResult stamped with one collection time shared by the whole run. A
 * single-instance check through SingleInstanceGuard3 runs before and after each Collect, and if
 * the check fails, the whole run aborts. Other per-collector failures are traced and kept. They
 * are thrown together only when collectors existed but none produced a result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.Counters;
using Ellavan.Common.Services.Threading;

sealed class RiskResultCollector
{
    CounterSettings settings;

    public RiskResultCollector(CounterSettings settings) => this.settings = settings;

    internal ICollection<RiskResult> CollectRiskResults(CommonContainerConfiguration config)
    {
        var collectionTime = DateTime.UtcNow;

        var result = new List<RiskResult>();

        var collectors = ContainerTaskBuilder.BuildTasks(config, this.settings.GetItems()).ToList();

        var errors = new List<Exception>();

        var guard = new SingleInstanceGuard3();

        foreach (var riskCounter in collectors)
        {
            try
            {
                if (!guard.MoveNext())
                {
                    throw new OperationAlreadyExecutingException("The operation is currently being executed.");
                }

                var info = riskCounter.Collect();

                // A failing check after Collect drops that collector's result and skips all
                // remaining collectors, because the exception leaves the loop.
                if (!guard.MoveNext())
                {
                    throw new OperationAlreadyExecutingException("The operation is currently being executed.");
                }

                result.Add(new RiskResult
                               {
                                   CollectionTime = collectionTime,
                                   MaxValue = (int)info.GetEnd(),
                                   Value = (int)info.GetStart(),
                                   Name = info.GetName(),
                               });
            }
            catch (OperationAlreadyExecutingException)
            {
                throw; // наружу
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ResourceStrings.GetString(761929559), riskCounter.GetLabel(), config.AuditSystemSettings.ContainerName, ex);
                errors.Add(ex);
            }
        }

        // With no collectors nothing is thrown and an empty list is returned. One successful
        // collector is enough to return normally, and the recorded errors are then dropped.
        if (CollectionHelper.HasItems(collectors) && !CollectionHelper.HasItems(result))
        {
            throw new AggregateException(ResourceStrings.GetString(761929485) + config.AuditSystemSettings.ContainerName, errors);
        }

        return result;
    }
}
