/*
 * Runs the upload-to-AIC step for one container. If the license is expired or unavailable, it logs
 * and returns without recording any container status. Otherwise it uploads the AIC session through
 * the database facade and records the container as succeeded. Failures are turned into status
 * entries at the item or container level. Two cases are rethrown as OperationCanceledException: an
 * unavailable database resource, and cancellation.
 */
using Common.Logging;

using Ellavan.O365.Spa.Sit.AIC;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

using System;

namespace Ellavan.O365.Spa.Sit.Container.UploadToAic
{
    internal class Task : ITask<Arguments, Report>
    {
        private static ILog _logger = LogManager.GetCurrentClassLogger();

        public void Execute(Arguments args, IStatusRegistrator statusRegistrator, Action<TaskResult, Report> cb, CancellationToken ct)
        {
            ContainerTaskManager.Context context = ContainerTaskManager.Context.UploadToAic;
            try
            {
                // The early return records neither success nor failure, so the container has no
                // status entry from this step.
                if (!IsLicenseActive(args.LicenseManager))
                {
                    _logger.Info(o.kl(584471768));
                    return;
                }
                args.DatabaseFacade.UploadAicSession();
                // Success is recorded only after UploadAicSession returns without throwing.
                statusRegistrator.AddContainerSucceeded(context.ToString(), args.ContainerId);
            }
            catch (DatabaseFacadeResourceNotAvailableException ex)
            {
                _logger.Info(o.kl(584471708));
                // The unavailable resource is reported as a cancellation rather than a container
                // failure; the original exception is kept as the inner exception.
                throw new OperationCanceledException(ex.Message, ex);
            }
            catch (OperationCanceledException)
            {
                _logger.Info(o.kl(584471900));
                // This clause comes before the general Exception clause, so cancellation is
                // rethrown instead of being recorded as a container failure.
                throw;
            }
            catch (Ellavan.Spa.Common.AggregateException e)
            {
                // Each inner exception gets its own entry, so an aggregate with two unrelated
                // errors adds two container failures for the same container.
                foreach (var innerException in e.InnerExceptions)
                {
                    if (innerException is ItemWithExistingTenantException ex2)
                    {
                        statusRegistrator.AddItemWarning(context.ToString(), ex2.Item, ex2);
                    }
                    else if (innerException is AicItemException item)
                    {
                        statusRegistrator.AddItemFailed(context.ToString(), item.Item, item.Ex);
                    }
                    else
                    {
                        statusRegistrator.AddContainerFailed(context.ToString(), args.ContainerId, innerException);
                    }
                }
            }
            catch (ItemWithExistingTenantException ex4)
            {
                // A lone tenant conflict outside an aggregate is a warning, the same as inside
                // one.
                statusRegistrator.AddItemWarning(context.ToString(), ex4.Item, ex4);
            }
            catch (Exception exception)
            {
                statusRegistrator.AddContainerFailed(context.ToString(), args.ContainerId, exception);
            }
        }

        private bool IsLicenseActive(Ellavan.Spa.Common.Core.License.ILicenseManager licenseManager)
        {
            var license = licenseManager.GetLicense();
            return !license.IsExpired && !license.IsUnavailable;
        }
    }
}
