/*
 * Turns a service configuration node into a ServiceConfiguration by laying the node's values over
 * a set of defaults. Convert reads the enabled flag and thread policy as plain attributes, then
 * passes the schedule child to ReadScheduleOptions and the two retry children to ReadRetryOptions.
 * Each helper returns the default object unchanged when its child node is missing. Otherwise it
 * picks the options class from the child's node type and takes missing attributes from the default
 * only when the default is of that same class. Durations are stored as whole seconds and rebuilt
 * with TimeSpan.FromSeconds.
 */
using System;

using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class ServicesConverter : IConverter<IACNode, ServiceConfiguration>
    {
        /// <summary>
        /// Fallback for every value Convert reads; it is checked in Convert rather than in the
        /// constructor, so a null default fails only on first use.
        /// </summary>
        private readonly ServiceConfiguration _defaults;


        public ServicesConverter(ServiceConfiguration defaults)
        {
            _defaults = defaults;


        }

        public ServiceConfiguration Convert(IACNode serviceConfigurationNode)
        {

            Throw.IfNull(serviceConfigurationNode);
            Throw.IfNull(_defaults);
            bool enabled = serviceConfigurationNode.GetAttributeBool(NodesReader.NodeNames.Service.Enabled, _defaults.Enabled);
            // Thread policy is read as an integer and cast back to the enum, so the default is
            // cast to int first; the cast accepts integers outside the enum's named members as
            // well.
            int threadPolicy = serviceConfigurationNode.GetAttributeInt32(NodesReader.NodeNames.Service.ThreadPolicy, (int)_defaults.ThreadPolicy);

            var scheduleOption = ReadScheduleOptions(serviceConfigurationNode, _defaults.ScheduleOptions);
            var onAbortRetryOption = ReadRetryOptions(serviceConfigurationNode, NodesReader.NodeNames.Service.OnAbortRetryOptions, _defaults.OnAbortRetryOptions);
            var onFailedRetryOption = ReadRetryOptions(serviceConfigurationNode, NodesReader.NodeNames.Service.OnFailedRetryOptions, _defaults.OnFailedRetryOptions);

            return new ServiceConfiguration(enabled, (ThreadPolicy)threadPolicy, scheduleOption, onAbortRetryOption, onFailedRetryOption);


        }

        /// <summary>
        /// Reads the retry child named by key; the same method serves both the on-abort and the
        /// on-failed options.
        /// </summary>
        private static RetryOptions ReadRetryOptions(IACNode serviceConfigurationNode, string key, RetryOptions defaults)
        {
            RetryOptions retry;

            using (var retryNode = serviceConfigurationNode.CheckChildByName(key))
            {

                // With no child node the default instance itself is returned, so the result can
                // share that object with the defaults.
                if (retryNode == null)
                {
                    return defaults;
                }

                string type = retryNode.NodeType;

                switch (type)
                {
                    case NodesReader.NodeNames.Service.ScalableRetryOptions.Name:
                        // Defaults of another retry kind supply no fallbacks, so the branch below
                        // uses the attribute reads that take no default.
                        ScalableRetryOptions sd = defaults as ScalableRetryOptions;
                        int numerator, denominator, minPeriod, maxPeriod;

                        if (sd != null)
                        {
                            numerator = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.Numerator, sd.Numerator);
                            denominator = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.Denominator, sd.Denominator);
                            // Defaults are turned into whole seconds by truncation: an initial
                            // period of 90.7 seconds is read back as 90 and rebuilt as 90 seconds.
                            minPeriod = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.InitialPeriod, (int)sd.InitialPeriod.TotalSeconds);
                            maxPeriod = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.MaxPeriod, (int)sd.MaxPeriod.TotalSeconds);
                        }
                        else
                        {
                            numerator = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.Numerator);
                            denominator = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.Denominator);
                            minPeriod = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.InitialPeriod);
                            maxPeriod = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.ScalableRetryOptions.MaxPeriod);
                        }
                        // minPeriod carries the InitialPeriod attribute; both values are seconds,
                        // so 300 yields a five-minute TimeSpan.
                        retry = new ScalableRetryOptions(numerator, denominator, TimeSpan.FromSeconds(minPeriod), TimeSpan.FromSeconds(maxPeriod));
                        break;
                    case NodesReader.NodeNames.Service.PereodicRetryOptions.Name:
                        PereodicRetryOptions pd = defaults as PereodicRetryOptions;
                        int period, maxCount;

                        if (pd != null)
                        {

                            period = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.PereodicRetryOptions.Period, (int)pd.Period.TotalSeconds);
                            maxCount = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.PereodicRetryOptions.MaxCount, pd.MaxCount);


                        }
                        else
                        {
                            period = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.PereodicRetryOptions.Period);
                            maxCount = retryNode.GetAttributeInt32(NodesReader.NodeNames.Service.PereodicRetryOptions.MaxCount);
                        }
                        // Example: attributes 60 and 5 build PereodicRetryOptions with a 60-second
                        // period and a MaxCount of 5.
                        retry = new PereodicRetryOptions(TimeSpan.FromSeconds(period), maxCount);
                        break;
                    case NodesReader.NodeNames.Service.NoRetryOptions.Name:
                        // No attributes are read; the shared Instance is returned for every node
                        // of this type.
                        retry = NoRetryOptions.Instance;
                        break;
                    // Any other node type is rejected with ArgumentException instead of falling
                    // back to the defaults.
                    default:
                        throw new ArgumentException("Unknown node type " + key + " for retry option");
                }
            }

            return retry;
        }

        /// <summary>
        /// Reads the ScheduleOptions child by the same rules as ReadRetryOptions: a missing child
        /// returns the defaults, the node type picks the class, and same-class defaults supply
        /// missing attributes.
        /// </summary>
        private static ScheduleOptions ReadScheduleOptions(IACNode serviceConfigurationNode, ScheduleOptions defaults)
        {
            ScheduleOptions schedule;
            using (var scheduleNode = serviceConfigurationNode.CheckChildByName(NodesReader.NodeNames.Service.ScheduleOptions.Name))
            {
                if (scheduleNode == null)
                {
                    return defaults;
                }

                string type = scheduleNode.NodeType;
                switch (type)
                {
                    case NodesReader.NodeNames.Service.DailyScheduleOptions.Name:
                        DailyScheduleOptions dd = defaults as DailyScheduleOptions;
                        // period and forceFirst are scoped to the whole switch block, so the
                        // periodic case below reuses these declarations; moving or renaming them
                        // affects both cases.
                        int period;
                        int dayStartTime;
                        bool forceFirst;
                        if (dd != null)
                        {
                            forceFirst = scheduleNode.GetAttributeBool(NodesReader.NodeNames.Service.DailyScheduleOptions.ForceFirst, dd.ForceFirst);
                            period = scheduleNode.GetAttributeInt32(NodesReader.NodeNames.Service.DailyScheduleOptions.Period, (int)dd.Period.TotalSeconds);
                            // The start time is read as seconds, so 7200 becomes a two-hour
                            // TimeSpan.
                            dayStartTime = scheduleNode.GetAttributeInt32(NodesReader.NodeNames.Service.DailyScheduleOptions.DayStartTime, (int)dd.DayStartTime.TotalSeconds);
                        }
                        else
                        {
                            forceFirst = scheduleNode.GetAttributeBool(NodesReader.NodeNames.Service.DailyScheduleOptions.ForceFirst);
                            period = scheduleNode.GetAttributeInt32(NodesReader.NodeNames.Service.DailyScheduleOptions.Period);
                            dayStartTime = scheduleNode.GetAttributeInt32(NodesReader.NodeNames.Service.DailyScheduleOptions.DayStartTime);
                        }
                        schedule = new DailyScheduleOptions(TimeSpan.FromSeconds(period), TimeSpan.FromSeconds(dayStartTime), forceFirst);
                        break;
                    case NodesReader.NodeNames.Service.NoScheduleOptions.Name:
                        NoScheduleOptions nd = defaults as NoScheduleOptions;
                        // Only ForceFirst is read, and it falls back to the default only when the
                        // default is also a NoScheduleOptions.
                        schedule = new NoScheduleOptions(nd != null
                                                             ? scheduleNode.GetAttributeBool(NodesReader.NodeNames.Service.NoScheduleOptions.ForceFirst, nd.ForceFirst)
                                                             : scheduleNode.GetAttributeBool(NodesReader.NodeNames.Service.NoScheduleOptions.ForceFirst));

                        break;
                    case NodesReader.NodeNames.Service.PereodicScheduleOptions.Name:
                        PereodicScheduleOptions pd = defaults as PereodicScheduleOptions;

                        if (pd != null)
                        {
                            period = scheduleNode.GetAttributeInt32(NodesReader.NodeNames.Service.PereodicScheduleOptions.Period, (int)pd.Period.TotalSeconds);
                            forceFirst = scheduleNode.GetAttributeBool(NodesReader.NodeNames.Service.PereodicScheduleOptions.ForceFirst, pd.ForceFirst);
                        }
                        else
                        {
                            period = scheduleNode.GetAttributeInt32(NodesReader.NodeNames.Service.PereodicScheduleOptions.Period);
                            forceFirst = scheduleNode.GetAttributeBool(NodesReader.NodeNames.Service.PereodicScheduleOptions.ForceFirst);
                        }
                        schedule = new PereodicScheduleOptions(TimeSpan.FromSeconds(period), forceFirst);

                        break;

                    default:
                        // Unknown schedule node types raise ArgumentException that names the type.
                        throw new ArgumentException("Unknown node type " + type + " for schedule option");

                }
            }
            return schedule;
        }
    }
}
