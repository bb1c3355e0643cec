/*
 * Work item that collects one statistics package, sends it through a sender from the factory, then
 * runs the optional success callback. Every exception is traced and swallowed, so Process never
 * reports a failure to an enclosing Workflow. The success callback runs only when collection and
 * sending both completed.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;

namespace Ellavan.Auditing.Workflow
{
    public class StatisticsSenderWorkItem<T> : IWorkItem
    {
        private readonly Func<T> _statisticProvider;
        private readonly ISenderFactory<T, Ellavan.AuditCore.IACNode> _senderFactory;
        private readonly Action _successAction;

        public StatisticsSenderWorkItem(
            Func<T> statisticProvider,
            ISenderFactory<T, Ellavan.AuditCore.IACNode> senderFactory,
            Action successAction = null)
        {
            _statisticProvider = statisticProvider;
            _senderFactory = senderFactory;
            _successAction = successAction;
        }

        #region IWorkItem implementation

        public void Process()
        {
            T statisticPackage = default(T);
            try
            {
                Trace.TraceInformation("Start data statistic collection.");
                var sp = _statisticProvider();
                // For a value-type T this check is always false; for reference types a null
                // package ends the run without creating a sender or calling the success callback.
                if(sp == null)
                {
                    Trace.TraceInformation("Statistic collection canceled because no data was collected.");
                    return;
                }

                statisticPackage = sp;
                
                Trace.TraceInformation("Data statistic collection is finished.");

                // The sender is disposed before the success callback, so the callback runs only
                // after Send has returned and disposal has finished.
                using (var sender = _senderFactory.CreateSender())
                {
                    Trace.TraceInformation("Start sending statistic data.");
                    var receivedStatistic = sender.Send(statisticPackage);
                    Trace.TraceInformation($"Data statistic has been sent successfully. Service response: {receivedStatistic.ToStringPresentation()}.");
                }

                _successAction?.Invoke();

                Trace.TraceInformation("Data statistic send task is finished.");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Data statistic send task is failed." + ex.ToString());
            }
        }

        public string Name => "Send data statistic";

        #endregion IWorkItem implementation
    }
}
