using System;
using System.Collections;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.GroupPolicy;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Group policy snapshots: the policies left out of a comparison, and the changes between the
    /// policy objects of two snapshots.
    /// </summary>
    public class P017GroupPolicyTests
    {
        private static GpObject Policy(string path, params string[] nameValues)
        {
            var gpObject = new GpObject { ObjectPath = path, ObjectName = path, PolicyGuid = new Guid("31B2F340-016D-11D2-945F-00C04FB984F9"), PolicyName = "Default Domain Policy" };
            for (int i = 0; i < nameValues.Length; i += 2)
                gpObject.Properties.Add(new ObjectProperty { Name = nameValues[i], Values = { nameValues[i + 1] } });
            return gpObject;
        }

        [Fact]
        public void PolicyObjectsOfTwoSnapshotsBecomeAddedRemovedAndModifiedPolicyChanges()
        {
            var before = new[] { Policy(@"Policies\Password", "Minimum length", "7"), Policy(@"Policies\Audit", "Logon", "Success") };
            var after = new[] { Policy(@"Policies\Password", "Minimum length", "12"), Policy(@"Policies\Lockout", "Threshold", "5") };

            var changes = new GroupPolicyChangeBuilder().Build(before, after);

            var modified = changes.Single(c => c.ObjectPath == @"Policies\Password").ChangeDetails.Single();
            Assert.Equal(new[] { "7" }, modified.BeforeValues);
            Assert.Equal(new[] { "12" }, modified.AfterValues);
            var added = changes.Single(c => c.What == ChangeType.added);
            Assert.Equal(@"Policies\Lockout", added.ObjectPath);
            Assert.Equal("Default Domain Policy", added.PolicyName);
            Assert.Equal(@"Policies\Audit", changes.Single(c => c.What == ChangeType.removed).ObjectPath);
            // The policy changes are handed on as directory-model changes (GroupPolicyObjectChange.Items).
            Assert.All(changes, c => Assert.IsAssignableFrom<IChange>(c));
        }

        [Fact]
        public void PoliciesNamedByAnOmitPatternAreLeftOutOfTheSnapshotComparison()
        {
            var omit = new Hashtable { { " Default Domain C* ", 1 }, { "test policy", 1 } };

            // Names and patterns are trimmed; "*" stands for any text; names compare ignoring case.
            Assert.True(GPChangeBuilder.IsGPOInWildcards("Default Domain Controllers Policy ", omit));
            Assert.True(GPChangeBuilder.IsGPOInWildcards("Test Policy", omit));
            Assert.False(GPChangeBuilder.IsGPOInWildcards("Default Domain Policy", omit));
        }

        [Fact]
        public void ParserNamesWithAnEmptyListReadBackAsWritten()
        {
            var names = GpParserNames.CreateDefault();
            names.EmptyTableValues.Clear();
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(GpParserNames));
            var text = new System.IO.StringWriter();
            serializer.Serialize(text, names);

            var back = (GpParserNames)serializer.Deserialize(new System.IO.StringReader(text.ToString()));

            Assert.Equal(names.ObjectNames, back.ObjectNames);
            Assert.Empty(back.EmptyTableValues);
            Assert.Equal("gp_registry.xml", back.SpecialProps["RegistrySettings"]);
        }
    }
}
