/*
 * Reads the common SQLASit settings from a configuration node into a CommonConfiguration, falling
 * back to the defaults given at construction for anything absent. A null node or a missing SQLASit
 * child returns the defaults object itself. Otherwise the CPU throttling child supplies the rate
 * and mode, and MaximumCollectedItems is read from the SQLASit node.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CpuThrottling;
using System;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class CommonConfigurationConverter : IConverter<IACNode, CommonConfiguration>
    {
        private readonly CommonConfiguration defaults;
        public CommonConfigurationConverter(CommonConfiguration defaults)
        {
            this.defaults = Throw.IfNullElseReturn(defaults, $"{nameof(defaults)} cannot be null.");
        }

        public CommonConfiguration Convert(IACNode commonNode)
        {
            // The code treats CheckChildByName as returning null for an absent child; a using over
            // null is allowed and disposes nothing.
            using (IACNode commonSettingsNode = commonNode?.CheckChildByName(NodeNames.Root.CommonSettings.SQLASit.Name))
            {
                if (commonSettingsNode == null)
                {
                    return this.defaults;
                }

                using (IACNode throttlingSettings = commonSettingsNode.CheckChildByName(NodeNames.Root.CommonSettings.SQLASit.CpuThrottlingSettings.Name))
                {
                    int throttlingRatePercent = throttlingSettings?.GetAttributeInt32(NodeNames.Root.CommonSettings.SQLASit.CpuThrottlingSettings.ThrottlingRatePercent, this.defaults.CpuThrottlingSettings.ThrottlingRatePercent) ?? this.defaults.CpuThrottlingSettings.ThrottlingRatePercent;
                    var mode = (int)(throttlingSettings?.GetAttributeInt32(NodeNames.Root.CommonSettings.SQLASit.CpuThrottlingSettings.CpuThrottlingMode, (int)this.defaults.CpuThrottlingSettings.Mode) ?? (int)this.defaults.CpuThrottlingSettings.Mode);
                    // An integer that CpuThrottlingMode does not define is replaced by the default
                    // mode instead of being cast; the rate percent is passed on as read, with no
                    // range check.
                    var cpuThrottlingSettings = new CpuThrottlingSettings(Enum.IsDefined(typeof(CpuThrottlingMode), mode) ? (CpuThrottlingMode)mode : this.defaults.CpuThrottlingSettings.Mode, throttlingRatePercent);

                    return new CommonConfiguration(
                        commonSettingsNode.GetAttributeInt32(NodeNames.Root.CommonSettings.SQLASit.MaximumCollectedItems, this.defaults.MaximumCollectedItems), cpuThrottlingSettings);
                }
            }
        }
    }
}
