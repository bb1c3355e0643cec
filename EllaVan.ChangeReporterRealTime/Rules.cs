// Part of the product's EllaVan.ChangeReporterRealTime library, missing from the tree and written from
// its caller, the AD change reporter (027): a provider's real-time alerting rules on a managed object.
// The provider tells the library where its rules are kept and which rules it starts with
// (IChangeReporterRealTime); the rules are kept in one XML file, Rules.xml, in that folder, and the
// names of the enabled ones go back to the provider (CurrentRulesNames), which lists them in its
// configuration text.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;

namespace EllaVan.ChangeReporterRealTime
{
    /// <summary>What a provider with real-time alerts hands the library (027 implements it).</summary>
    public interface IChangeReporterRealTime
    {
        /// <summary>The plural name of the provider's alerts, as the rules page and node show it.</summary>
        object MultipleAlertName { get; }
        /// <summary>The names of the enabled rules (a List&lt;string&gt;).</summary>
        object CurrentRulesNames { get; set; }
        /// <summary>The folder (a string) that holds the managed object's rules.</summary>
        object ProviderRulesFolderPath(string MOName);
        /// <summary>The rules a managed object starts with (a List&lt;Rule&lt;TFilter, TTemplate&gt;&gt;).</summary>
        object DefaultRules { get; }
    }

    /// <summary>One alerting rule: the changes it matches (Filter), the mail it sends (Template) and to whom.</summary>
    public class Rule<TFilter, TTemplate> where TFilter : new() where TTemplate : new()
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public TFilter Filter { get; set; } = new TFilter();
        public TTemplate Template { get; set; } = new TTemplate();
        public List<string> Recipients { get; set; } = new List<string>();
    }

    /// <summary>Reads and writes a managed object's rules, and hands the provider the names of the enabled ones.</summary>
    public class RulesNamesProcessor<TFilter, TTemplate> where TFilter : new() where TTemplate : new()
    {
        public const string RulesFileName = "Rules.xml";

        public static IChangeReporterRealTime RealTime(IChangeReporterProviderClientProxy clientProxy)
        {
            return ((ProviderReference)clientProxy).SupportedInterface<IChangeReporterRealTime>();
        }

        public string RulesFile(IChangeReporterProviderClientProxy clientProxy)
        {
            string folder = (string)RealTime(clientProxy).ProviderRulesFolderPath(Shared_Methods.ConvertEncodedManObjNameToNormal(clientProxy.ManagedObjectName));
            return Path.Combine(folder, RulesFileName);
        }

        /// <summary>The saved rules; the provider's default rules while none are saved.</summary>
        public List<Rule<TFilter, TTemplate>> Load(IChangeReporterProviderClientProxy clientProxy)
        {
            string file = RulesFile(clientProxy);
            List<Rule<TFilter, TTemplate>> rules;
            if (File.Exists(file))
            {
                using (StreamReader reader = new StreamReader(file))
                    rules = (List<Rule<TFilter, TTemplate>>)new XmlSerializer(typeof(List<Rule<TFilter, TTemplate>>)).Deserialize(reader);
            }
            else
                rules = (List<Rule<TFilter, TTemplate>>)RealTime(clientProxy).DefaultRules;
            RealTime(clientProxy).CurrentRulesNames = Names(rules);
            return rules;
        }

        public void Save(IChangeReporterProviderClientProxy clientProxy, List<Rule<TFilter, TTemplate>> rules)
        {
            string file = RulesFile(clientProxy);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (StreamWriter writer = new StreamWriter(file))
                new XmlSerializer(typeof(List<Rule<TFilter, TTemplate>>)).Serialize(writer, rules);
            RealTime(clientProxy).CurrentRulesNames = Names(rules);
        }

        public List<string> Names(List<Rule<TFilter, TTemplate>> rules)
        {
            return rules.FindAll(r => r.Enabled).ConvertAll(r => r.Name);
        }
    }
}
