// Part of the VMA host (177): CollectionRunner's ReTranslateConfiguration, missing from the tree and
// written from its caller in RunCollection (the "collect" run, once for the collector's own store
// and once for the state-in-time store).
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;

internal sealed partial class CollectionRunner
{
    /// <summary>
    /// Writes the scope item's configuration (Configuration.xml) into its folder under the store
    /// path, where the item's collector reads it; a failure is a health error and a warning.
    /// </summary>
    private void ReTranslateConfiguration(string storePath, bool isSit, ScopeItem hostItem, ref CollectResult result)
    {
        try
        {
            string folder = Path.Combine(storePath, this.GetItemPath(hostItem.GetCollectPath()));
            Directory.CreateDirectory(folder);
            new XElement("ScopeItem",
                new XAttribute("Name", hostItem.GetName()),
                new XAttribute("Path", hostItem.GetFullPath()),
                new XAttribute("ManagedObjectName", this.hostInfo.ManagedObjectName ?? string.Empty),
                new XAttribute("StateInTime", isSit)).Save(Path.Combine(folder, "Configuration.xml"));
            Trace.TraceInformation($"Configuration of {hostItem.GetName()} written to {folder}");
        }
        catch (Exception ex)
        {
            Trace.TraceError($"Unable to translate the configuration of {hostItem.GetName()}: {ex}");
            this.healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(string.Format(ResourceStrings.GetText10(), ex.Message), hostItem.GetName()));
            result |= CollectResult.Warning;
        }
    }
}
