/*
 * Reads a complete ServiceConfiguration from a service node. The Enabled and ThreadPolicy
 * attributes come from the node itself. The schedule and two retry settings (on abort and on
 * failure) each come from a child node. The NodeType of each child, not its name, picks which
 * options class is built, and an unsupported type throws ArgumentException. Every period and time
 * attribute is stored as whole seconds and turned into a TimeSpan.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class CustomServicesConverter : IConverter<IACNode, ServiceConfiguration>
    {
        public ServiceConfiguration Convert(IACNode serviceConfigurationNode)
        {
            Throw.IfNull(serviceConfigurationNode);

            var enabled = serviceConfigurationNode.GetAttributeBool(NodeNames.Service.Enabled);
            var threadPolicyId = serviceConfigurationNode.GetAttributeInt32(NodeNames.Service.ThreadPolicy);

            // Casting an int to an enum does not check the value, so any integer becomes a
            // ThreadPolicy, even one the enum does not define.
            var threadPolicy = (ThreadPolicy)threadPolicyId;
            var scheduleOptions = ReadScheduleConfiguration(serviceConfigurationNode);
            var onAbortRetryOptions = ReadRetryOptions(serviceConfigurationNode, NodeNames.Service.OnAbortRetryOptions);
            var onFailedRetryOptions = ReadRetryOptions(serviceConfigurationNode, NodeNames.Service.OnFailedRetryOptions);

            var result = new ServiceConfiguration(
                enabled,
                threadPolicy,
                scheduleOptions,
                onAbortRetryOptions,
                onFailedRetryOptions);
            return result;
        }

        /// <summary>
        /// Reads the child with the given name and builds the retry options that match its
        /// NodeType. The child node is disposed when the method returns, after its values have been
        /// copied into the result.
        /// </summary>
        private static RetryOptions ReadRetryOptions(IACNode serviceConfigurationNode, string retryOptionsNodeName)
        {
            using (var optionsNode = serviceConfigurationNode.GetChildByName(retryOptionsNodeName))
            {
                RetryOptions result;

                var nodeType = optionsNode.NodeType;

                switch (nodeType)
                {
                    case NodeNames.Service.ScalableRetryOptions.Name:
                        {
                            // Numerator and denominator are read as raw integers. Only the two
                            // periods are converted from seconds.
                            var numerator = optionsNode.GetAttributeInt32(NodeNames.Service.ScalableRetryOptions.Numerator);
                            var denominator = optionsNode.GetAttributeInt32(NodeNames.Service.ScalableRetryOptions.Denominator);
                            // For example, InitialPeriod 30 and MaxPeriod 600 become 30 seconds
                            // and 10 minutes.
                            var initialPeriod = TimeSpan.FromSeconds(
                                optionsNode.GetAttributeInt32(NodeNames.Service.ScalableRetryOptions.InitialPeriod));
                            var maxPeriod = TimeSpan.FromSeconds(
                                optionsNode.GetAttributeInt32(NodeNames.Service.ScalableRetryOptions.MaxPeriod));

                            result = new ScalableRetryOptions(numerator, denominator, initialPeriod, maxPeriod);
                            break;
                        }

                    case NodeNames.Service.PereodicRetryOptions.Name:
                        {
                            var period = TimeSpan.FromSeconds(
                                optionsNode.GetAttributeInt32(NodeNames.Service.PereodicRetryOptions.Period));

                            // MaxCount is passed on as read, with no range check here.
                            var maxCount = optionsNode.GetAttributeInt32(NodeNames.Service.PereodicRetryOptions.MaxCount);

                            result = new PereodicRetryOptions(period, maxCount);
                            break;
                        }

                    case NodeNames.Service.NoRetryOptions.Name:
                        {
                            // All NoRetryOptions nodes share one instance.
                            result = NoRetryOptions.Instance;
                            break;
                        }

                    default:
                        // The message names the child node that was looked up, not the NodeType
                        // that failed to match.
                        throw new ArgumentException($"Unsupported retry option, '{retryOptionsNodeName}'.");
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike the retry children, the schedule child always has the fixed name
        /// ScheduleOptions.Name. Its NodeType picks the variant.
        /// </summary>
        private static ScheduleOptions ReadScheduleConfiguration(IACNode serviceConfigurationNode)
        {
            using (var scheduleConfigurationNode = serviceConfigurationNode.GetChildByName(NodeNames.Service.ScheduleOptions.Name))
            {
                ScheduleOptions result;

                var nodeType = scheduleConfigurationNode.NodeType;

                switch (nodeType)
                {
                    case NodeNames.Service.DailyScheduleOptions.Name:
                        {
                            var forceFirst =
                                scheduleConfigurationNode.GetAttributeBool(NodeNames.Service.DailyScheduleOptions.ForceFirst);
                            var period = scheduleConfigurationNode.GetAttributeInt32(NodeNames.Service.DailyScheduleOptions.Period);
                            // DayStartTime is read as seconds. For example, 7200 becomes a
                            // TimeSpan of two hours.
                            var dayStartTime = scheduleConfigurationNode.GetAttributeInt32(NodeNames.Service.DailyScheduleOptions.DayStartTime);

                            result = new DailyScheduleOptions(
                                TimeSpan.FromSeconds(period),
                                TimeSpan.FromSeconds(dayStartTime),
                                forceFirst);
                            break;
                        }

                    // This variant carries only the ForceFirst flag and has no period.
                    case NodeNames.Service.NoScheduleOptions.Name:
                        {
                            var forceFirst =
                                scheduleConfigurationNode.GetAttributeBool(NodeNames.Service.NoScheduleOptions.ForceFirst);

                            result = new NoScheduleOptions(forceFirst);
                            break;
                        }

                    case NodeNames.Service.PereodicScheduleOptions.Name:
                        {
                            var period = scheduleConfigurationNode.GetAttributeInt32(NodeNames.Service.PereodicScheduleOptions.Period);
                            var forceFirst =
                                scheduleConfigurationNode.GetAttributeBool(NodeNames.Service.PereodicScheduleOptions.ForceFirst);

                            result = new PereodicScheduleOptions(TimeSpan.FromSeconds(period), forceFirst);
                            break;
                        }

                    default:
                        // Here the message names the NodeType that failed to match.
                        throw new ArgumentException($"Unsupported schedule option, '{nodeType}'.");
                }

                return result;
            }
        }
    }
}
