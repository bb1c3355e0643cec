using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Ellavan.ADA.DataRiskCounters;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 012 Ellavan.ADA.DataRiskCounters: the counter settings and their profiles, which
    /// containers a run covers again, and the per-container locks a run takes. Its classes are internal:
    /// they are reached by name. The node names are the numbers the ResourceStrings stand-in gives.
    /// </summary>
    public class P012DataRiskCountersTests
    {
        private static readonly Assembly Counters = typeof(RiskInsightManager).Assembly;

        private static object Call(string type, object target, string method, params object[] args) =>
            Counters.GetType(type, true).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance,
                null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);

        private static object New(string type, params object[] args) => Activator.CreateInstance(Counters.GetType(type, true),
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);

        private static IACNode Profile(string name, string kind, string item, string value)
        {
            var profile = ACNodeFactory.CreateNode(name);
            profile.NodeType = kind;
            profile.SetAttribute("761925928", true);
            var entry = ACNodeFactory.CreateNode(item);
            entry.SetAttribute("761927297", value);
            var items = ACNodeFactory.CreateNode("761927406");
            items.AddChild(entry);
            profile.AddChild(items);
            return profile;
        }

        [Fact]
        public void CounterSettingsFile_GivesTheEnabledProfilesOfKnownKinds()
        {
            var counters = ACNodeFactory.CreateNode("761925906");
            counters.SetAttribute("761925928", true);
            counters.SetAttribute("761925942", 1);
            counters.SetAttribute("761927376", 60000);
            var profiles = ACNodeFactory.CreateNode("761927393");
            profiles.AddChild(Profile("Everyone access", "SensitiveFilesAccessibleBy", "761928115", "Everyone"));
            profiles.AddChild(Profile("Stale 30", "SensitiveStaleFiles", "761928901", "30"));
            // A profile whose kind is no report type is left out.
            profiles.AddChild(Profile("Other", "NoSuchReport", "761928901", "30"));
            counters.AddChild(profiles);
            var settingsNode = ACNodeFactory.CreateNode("761926014");
            settingsNode.AddChild(counters);
            var root = ACNodeFactory.CreateNode("761925998");
            root.AddChild(settingsNode);
            string xml = Encoding.UTF8.GetString(ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml).Serialize(root, NodeSerializationOpts.None, true).GetData());

            var settings = Call("CounterSettingsParser", New("CounterSettingsParser"), "Parse", xml);
            Assert.True((bool)Call("CounterSettings", settings, "IsEnabled"));
            Assert.Equal(1, Convert.ToInt32(Call("CounterSettings", settings, "GetLevel")));
            Assert.Equal(60000, (int)Call("CounterSettings", settings, "GetInterval"));
            var items = (IEnumerable)Call("CounterSettings", settings, "GetItems");
            Assert.Equal(new[] { "Everyone access", "Stale 30" },
                items.Cast<object>().Select(p => (string)Call("ProfileState", p, "GetProfileName")));
            Assert.Equal(SensitiveKind("SensitiveStaleFiles"), Call("ProfileState", items.Cast<object>().ElementAt(1), "GetSettings"));

            // A settings file without the counters node leaves everything off.
            root.GetChildByName("761926014").RemoveChild("761925906");
            xml = Encoding.UTF8.GetString(ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml).Serialize(root, NodeSerializationOpts.None, true).GetData());
            settings = Call("CounterSettingsParser", New("CounterSettingsParser"), "Parse", xml);
            Assert.False((bool)Call("CounterSettings", settings, "IsEnabled"));
            Assert.Empty((IEnumerable)Call("CounterSettings", settings, "GetItems"));
        }

        private static object SensitiveKind(string name) => Enum.Parse(Counters.GetType("SensitiveDataReportType", true), name);

        [Fact]
        public void OnlyContainersWithANewLatestSessionAreCoveredAgain()
        {
            Guid same = Guid.NewGuid(), changed = Guid.NewGuid(), fresh = Guid.NewGuid(), empty = Guid.NewGuid();
            var state = new StateInTimeStateConfiguration();
            StateInTimeContainerInfo Db(Guid id, bool sessions)
            {
                var info = new StateInTimeContainerInfo { ContainerGuid = id, ZeroSessionIdentificator = sessions ? Guid.NewGuid() : Guid.Empty };
                if (sessions)
                    info.Sessions.Add(new StateInTimeSessionInfo { Identificator = info.ZeroSessionIdentificator, SessionDateTime = new DateTime(2026, 1, 2) });
                state.DatabaseContainers.Add(info);
                return info;
            }
            var sameInfo = Db(same, true);
            var changedInfo = Db(changed, true);
            Db(fresh, true);
            Db(empty, false);

            var persisted = new StateInTimeSessionConfiguration();
            persisted.Configuration.Add(new StateInTimeContainerConfiguration { ContainerId = same, Session = new StateInTimeSession { SessionId = sameInfo.ZeroSessionIdentificator } });
            persisted.Configuration.Add(new StateInTimeContainerConfiguration { ContainerId = changed, Session = new StateInTimeSession { SessionId = Guid.NewGuid() } });

            var merged = (StateInTimeSessionConfiguration)Call("StateInTimeHelpers", null, "MergeSessionConfiguration", persisted, state);
            Assert.Equal(new[] { changed, fresh }, merged.Configuration.Select(c => c.ContainerId));
            Assert.Equal(new DateTime(2026, 1, 2), merged.Configuration[1].Session.SessionTime);
            // A container whose latest session changed is recorded with that latest session, not the persisted one.
            Assert.Equal(changedInfo.ZeroSessionIdentificator, merged.Configuration[0].Session.SessionId);
        }

        [Fact]
        public void ARunIsSkippedWhileAContainerIsLockedElsewhere()
        {
            var containers = new[] { new CommonContainerConfiguration(Guid.NewGuid(), Guid.NewGuid()), new CommonContainerConfiguration(Guid.NewGuid(), Guid.NewGuid()) };
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(Counters.GetType("IDisposableCursor", true)));

            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // Another run holds the second container's lock (the guard's prefix is key 761927478).
                var other = new Thread(() =>
                {
                    using (var instance = new SingleInstance("761927478" + containers[1].Id))
                    {
                        instance.TryMakeSingleInstance(0);
                        held.Set();
                        release.Wait();
                    }
                });
                other.Start();
                held.Wait();
                list.Add(New("SingleInstanceGuard", (object)containers));
                var check = (IDisposable)New("CompositeCheck", list);
                using (check)
                    Assert.False((bool)Call("CompositeCheck", check, "MoveNext"));
                release.Set();
                other.Join();
            }

            var free = (IDisposable)New("SingleInstanceGuard", (object)containers);
            using (free)
                Assert.True((bool)Call("SingleInstanceGuard", free, "MoveNext"));
        }
    }
}
