using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Vma.Common;
using Ellavan.Vma.SitProcessing.Snapshot;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 163 (VMA state-in-time processing): the analysis of a snapshot's objects (roles into
    /// privilege bits, object properties) and the nested sets built from the analysed tree.
    /// </summary>
    public class P163VmaSitProcessingTests
    {
        static Hashtable Snapshot(params string[] lines)
        {
            // Grouped by type and keyed by id, as SnapshotReader hands them to the analyzer.
            var tables = new Hashtable();
            foreach (var line in lines)
            {
                var o = new CRVMObject(line);
                o.FillFields();
                if (!(tables[o.Type] is Dictionary<string, CRVMObject> table))
                    tables[o.Type] = table = new Dictionary<string, CRVMObject>();
                table.Add(o.Id, o);
            }
            return tables;
        }

        [Fact]
        public void Analyze_IndexesPrivilegesFromTheFullRole_MapsEachRoleToItsBits_AndKeepsObjectProperties()
        {
            var analyzer = new SitObjectsAnalyzer(new SitObjectHandler());
            analyzer.Analyze(Snapshot(
                "ROLE\tROLE\\BUILTIN_FULL\tBUILTIN_FULL\tPREVIL_C_\tPREVIL_A_\tPREVIL_B_\tROLE_BUILTIN_FULL_NAME=Administrator",
                "ROLE\tROLE\\R1\tR1\tPREVIL_C_\tROLE_R1_NAME=Operator\tPREVIL_B_",
                "MACHINE\tMACHINE\\host\thost\tVersion=7"));

            Assert.Equal(new[] { "A", "B", "C" }, analyzer.Privileges.OrderBy(p => p.Value).Select(p => p.Key));
            var r1 = analyzer.Roles["R1"];
            Assert.Equal("Operator", r1.Name);
            Assert.Equal(new[] { false, true, true }, r1.MappedPrivileges.Cast<bool>());
            Assert.Equal(new[] { true, true, true }, analyzer.Roles["BUILTIN_FULL"].MappedPrivileges.Cast<bool>());

            Assert.Equal("host", analyzer.Root.Name);
            var version = Assert.Single(analyzer.Root.Properties);
            Assert.Equal(("Version", "7"), (version.Name, version.Value));
        }

        [Fact]
        public void NestedSets_NumberTheVmHierarchyDepthFirst_AndSkipGroupsWithoutUsers()
        {
            var root = new SitObject { Id = "host", Type = "MACHINE" };
            var a = new SitObject { Id = "a", IsVMHierarchy = true, Parent = root };
            var b = new SitObject { Id = "b", IsVMHierarchy = true, Parent = a };
            var c = new SitObject { Id = "c", Parent = root };
            root.Children.Add(a);
            root.Children.Add(c);
            a.Children.Add(b);

            var visited = new List<string>();
            NestedSetsBuilder.VisitTree(NestedSetsBuilder.BuildVMTree(root),
                (node, depth) => visited.Add($"{node.SitObject.Id}:{node.LeftIndex}-{node.RightIndex}@{depth}"));
            Assert.Equal(new[] { "host:1-6@0", "a:2-5@1", "b:3-4@2" }, visited);

            var user = new SitObject { Id = "u", Type = "User" };
            var withUser = new SitObject { Id = "g1", Type = "Group" };
            withUser.Children.Add(user);
            withUser.PropagatedChildren = new HashSet<SitObject> { user };
            var empty = new SitObject { Id = "g2", Type = "Group", PropagatedChildren = new HashSet<SitObject>() };

            var trees = NestedSetsBuilder.BuildMembershipTrees(new HashSet<SitObject> { withUser, empty }, new HashSet<SitObject>());
            var tree = Assert.Single(trees);
            Assert.Same(withUser, tree.SitObject);
            Assert.Equal((1, 4), (tree.LeftIndex, tree.RightIndex));
            Assert.Equal((2, 3), (tree.Children.Single().LeftIndex, tree.Children.Single().RightIndex));
        }

        [Fact]
        public void SessionHandler_RunsItsDatabaseCallsThroughTheDeadlockRetryingOperator()
        {
            var plan = new Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration(System.Guid.NewGuid(), System.Guid.NewGuid());
            plan.ReportingSettings.SqlServerInstance = "127.0.0.1";
            plan.ReportingSettings.Database = "VMA";
            plan.ReportingSettings.UserName = "sa";
            plan.ReportingSettings.Password = new System.Net.NetworkCredential("", "pw").SecurePassword;

            var handler = new Ellavan.Vma.SitProcessing.Database.DatabaseSessionHandler(plan, new Ellavan.Vma.SitProcessing.Util.CancellationTokenWrapper(System.Threading.CancellationToken.None));

            const System.Reflection.BindingFlags Field = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var manager = handler.GetType().GetField("confSessionManager_", Field).GetValue(handler);
            var dbOperator = manager.GetType().BaseType.GetField("dbOperator", Field).GetValue(manager);
            Assert.Equal("RetryingDatabaseOperator", dbOperator.GetType().Name);
        }
    }
}
