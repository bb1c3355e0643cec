/*
 * Decides whether a container's crawler folders are orphaned, and removes a container's registry
 * folder on request. TryCleanupDirectories makes three checks in turn: the container is absent
 * from the running jobs, a folder named after it exists under the tm folder, and an agent config
 * in its registry folder names the crawler key. It returns true only if all three hold. Any
 * failure becomes a health record and a trace, and the result is false. Deletion is separate:
 * TryDeleteDirectory removes hostFolder/CrawlerRegistry/<containerId>/CrawlerConfig and only
 * traces errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Ellavan.Vma.Common.Configurations.Host;
using Ellavan.Vma.Common.Logging;

internal static class CleanupTasks
{
    public static class DirectoryCleanup
    {
        public static bool TryCleanupDirectories(string containerId, string crawlerKey, IEnumerable<HostItemKey> runningJobs, string hostFolder, string vmaTmFolder, IHealthDataProvider healthDataProvider)
        {
            try
            {
                return HandleOrphanedContainerInternal(containerId, crawlerKey, runningJobs, hostFolder, vmaTmFolder);
            }
            catch (AggregateException e)
            {
                // These inner exceptions come from RemoveOrphanedContainer, which throws only with
                // at least one, so Aggregate has a seed. Duplicate messages, such as the same lock
                // error on several configs, are reported once, one per line.
                string errors = e.InnerExceptions.Select(ex => ex.Message).Distinct().Aggregate((i, j) => i + Environment.NewLine + j);
                string message = string.Format(
                    ResourceStrings.GetText12(),
                    errors);
                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(message, crawlerKey));
                Trace.TraceError(string.Format("exception has been occurred during orphaned container handling:{0}", e));
            }
            catch (Exception e)
            {
                string message = string.Format(
                    ResourceStrings.GetText12(),
                    e.Message);
                healthDataProvider.AppendRecord(EventsHelper.GetCommonErrorEvent(message, crawlerKey));
                Trace.TraceError(string.Format("exception has been occurred during orphaned container handling:{0}", e));
            }

            // Reached only after an exception, so a failed check reads the same as a container
            // that is not orphaned.
            return false;
        }

        public static void TryDeleteDirectory(string containerId, string hostFolder)
        {
            try
            {
                DeleteContainerDirectory(containerId, hostFolder);
            }
            catch (Exception e)
            {
                // Errors, including a missing folder, are traced and swallowed, so the caller gets
                // no signal that the delete failed.
                Trace.TraceError(string.Format("Exception during orphan agent removing: {0}", e));
            }
        }

        private static bool HandleOrphanedContainerInternal(
            string containerId, 
            string crawlerKey, 
            IEnumerable<HostItemKey> runningJobs, 
            string hostFolder,
            string vmaTmFolder)
        {
            // check if container is orphaned
            if (runningJobs.Any(s => s.ContainerId == containerId))
            {
                // A container still owned by a running job is never a candidate, whatever its
                // folders hold.
                return false;
            }

            // check running crawler folder of the container
            var count = Directory.GetDirectories(vmaTmFolder).Count(d => Path.GetFileName(d) == containerId);
            // Only the last path segment is compared, exactly and case-sensitively, so the folder
            // must be named with the container id itself.
            if (count == 0)
            {
                return false;
            }

            // check agent configs of the container
            return RemoveOrphanedContainer(containerId, crawlerKey, hostFolder);
        }

        private static bool RemoveOrphanedContainer(string containerId, string crawlerKey, string hostFolder)
        {
            string crawlerRegistryPath = GetCrawlerRegistryPath(hostFolder, containerId);
            if (!Directory.Exists(crawlerRegistryPath))
            {
                return false;
            }

            // Every file in the folder is treated as an agent config, whatever its extension.
            var agentConfigs = Directory.GetFiles(crawlerRegistryPath);

            var exceptions = new List<Exception>();
            foreach (var agentConfig in agentConfigs)
            {
                try
                {
                    if (IsAgentRegistryMatch(agentConfig, crawlerKey))
                    {
                        // The first matching config ends the scan, and any errors already
                        // collected are dropped.
                        return true;
                    }
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                    Trace.TraceError(string.Format("exception during removing orphan container in {0}: {1}", agentConfig, e));
                }
            }

            // if we catch exceptions on all agent configs
            // then some of them were dirty (empty or locked)
            // so raise aggregated error
            // to show user message for dirty container
            if (exceptions.Count > 0 && exceptions.Count == agentConfigs.Length)
            {
                // Example: three configs that all fail to load give an AggregateException of
                // three. If two fail and one loads without a match, the result is false and the
                // two errors stay in the trace only.
                throw new AggregateException(exceptions);
            }

            return false;
        }

        private static bool IsAgentRegistryMatch(string agentConfigPath, string containerId)
        {
            var agentXml = File.ReadAllText(agentConfigPath); 
            // With XmlResolver null, the loader does not fetch external entities or DTDs
            // referenced by the file. An empty or malformed file makes LoadXml throw, and the
            // caller counts that as a failed config.
            var agentDoc = new XmlDocument { XmlResolver = null };
            agentDoc.LoadXml(agentXml);
            // Looks only for a direct child of the root element named jobContainerId.
            var containerNode = agentDoc.DocumentElement.SelectSingleNode("jobContainerId");

            // container not found in agent config
            // it's possible for old config format
            // left it as is
            if (containerNode == null)
            {
                return false;
            }

            // Compares ordinally and case-sensitively against the value passed in, which
            // RemoveOrphanedContainer supplies as the crawler key.
            return containerNode.InnerText == containerId;
        }

        private static void DeleteContainerDirectory(string containerId, string hostFolder)
        {
            string path = GetCrawlerRegistryPath(hostFolder, containerId);
            // The recursive delete removes the CrawlerConfig folder with its contents; the
            // containerId folder above it is left in place.
            Directory.Delete(path, true);
            Trace.TraceInformation("removing orphaned container : path " + path);
        }

        /// <summary>
        /// Builds hostFolder/CrawlerRegistry/&lt;key&gt;/CrawlerConfig. Both callers pass the
        /// container id as the key.
        /// </summary>
        private static string GetCrawlerRegistryPath(string hostFolder, string crawlerKey)
        {
            return Path.Combine(
                    Path.Combine(
                        Path.Combine(
                            hostFolder,
                            "CrawlerRegistry"),
                        crawlerKey),
                    "CrawlerConfig");
        }
    }
}
