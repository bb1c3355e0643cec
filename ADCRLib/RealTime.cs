// Part of ADCRLib, missing from the tree and written from its caller, the AD change reporter (027): its
// real-time alerts. A rule's filter names the kinds of directory object and the changes it alerts on; its
// template is the alert mail. ADRulesManager gives the rules a domain starts with, each mailed to the
// provider's report recipients. The editors are the controls the console's rule dialog shows.
using System.Collections.Generic;
using System.Windows.Forms;
using ADCRLib.RealTime.RealTimeAlerts;
using EllaVan.ChangeReporterRealTime;

namespace ADCRLib.RealTime.RealTimeAlerts
{
    public class ADCRAlertingFilter
    {
        /// <summary>The directory object classes the rule watches (empty: all).</summary>
        public List<string> ObjectClasses { get; set; } = new List<string>();
        /// <summary>The kinds of change (Added, Removed, Modified) the rule watches (empty: all).</summary>
        public List<string> ChangeTypes { get; set; } = new List<string>();
    }

    public class CustomAlertTemplate
    {
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}

namespace ADCRLib.RealTime
{
    public class ADRulesManager
    {
        /// <summary>The rules a domain starts with, each sent to the given addresses.</summary>
        public List<Rule<ADCRAlertingFilter, CustomAlertTemplate>> GetDefaultRulesCollection(List<string> addresses)
        {
            List<Rule<ADCRAlertingFilter, CustomAlertTemplate>> rules = new List<Rule<ADCRAlertingFilter, CustomAlertTemplate>>();
            rules.Add(DefaultRule("Group membership changes", "group", addresses));
            rules.Add(DefaultRule("User account changes", "user", addresses));
            return rules;
        }

        private static Rule<ADCRAlertingFilter, CustomAlertTemplate> DefaultRule(string name, string objectClass, List<string> addresses)
        {
            Rule<ADCRAlertingFilter, CustomAlertTemplate> rule = new Rule<ADCRAlertingFilter, CustomAlertTemplate> { Name = name };
            rule.Filter.ObjectClasses.Add(objectClass);
            rule.Template.Subject = name;
            rule.Template.Body = "{0}";
            rule.Recipients.AddRange(addresses);
            return rule;
        }
    }
}

namespace ADCRLib.RealTime.Forms
{
    /// <summary>The filter editor of the domain's rules, kept in rulesFolder.</summary>
    public class ADCRFilterEditor : UserControl
    {
        public ADCRFilterEditor(string managedObjectName, string rulesFolder)
        {
            ManagedObjectName = managedObjectName;
            RulesFolder = rulesFolder;
        }

        public string ManagedObjectName { get; }
        public string RulesFolder { get; }
    }

    /// <summary>The editor of an alert's mail template.</summary>
    public class AlertTemplateEditor : UserControl
    {
    }
}
