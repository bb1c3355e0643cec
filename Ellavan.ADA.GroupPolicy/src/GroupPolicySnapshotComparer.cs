/*
 * Compares two group policy snapshot files by parsing each into a GpObjectContainer. It then
 * builds change lists for the details, links, security and policy sections in turn and collects
 * them in one GroupPolicyChangeContainer.
 */
using System;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.ObjectParsing;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicySnapshotComparer
    {
        public GroupPolicyChangeContainer Compare(string previous, string current)
        {
            // The exception is raised only when both files are missing; if just one exists, both
            // paths are still passed to the parser.
            if (!File.Exists(previous) && !File.Exists(current))
                throw new ArgumentNullException("Files to compare don't exist");

            var changeContainer = new GroupPolicyChangeContainer();
            GpObjectContainer previousPolicy = GpObjectParser.ParseToContainerSafe(previous);
            GpObjectContainer currentPolicy = GpObjectParser.ParseToContainerSafe(current);

            var differencesBuilder = new GroupPolicyChangeBuilder();

            changeContainer.Details.AddRange(differencesBuilder.Build(previousPolicy.Details, currentPolicy.Details));
            changeContainer.Links.AddRange(differencesBuilder.Build(previousPolicy.GroupPolicyLinks, currentPolicy.GroupPolicyLinks));
            changeContainer.Security.AddRange(differencesBuilder.Build(previousPolicy.Security, currentPolicy.Security));
            changeContainer.Policy.AddRange(differencesBuilder.Build(previousPolicy.Policy, currentPolicy.Policy));

            return changeContainer;
        }
    }
}
