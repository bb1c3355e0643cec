/*
 * Turns an XML settings string into CounterSettings. The text is UTF-8 encoded and deserialized
 * into nodes, and the first node with the resource-named root name goes to the node parser. That
 * parser walks a fixed child path to read the enabled flag, level and interval. It then builds one
 * profile per child whose node type parses as a report type, each with its own enabled flag and
 * named values. An exception while walking stops parsing and is traced, and whatever was already
 * set is kept.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Ellavan.AuditCore;

internal sealed class CounterSettingsParser
{
    public CounterSettings Parse(string xml)
    {
        var nodes = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Xml)
            .Deserialize(Encoding.UTF8.GetBytes(xml), NodeDeSerializationOpts.None);

        // First throws when no node has the expected root name, and this happens outside the try,
        // so that exception reaches the caller.
        var root = nodes.First(node => node.Name == ResourceStrings.GetString(761925998));

        return this.Parse(root);
    }

    private CounterSettings Parse(IACNode root)
    {
        var settings = new CounterSettings();

        try
        {
            var node = root.GetChildByName(ResourceStrings.GetString(761926014)).GetChildByName(ResourceStrings.GetString(761925906));

            settings.SetEnabled(node.GetAttributeBool(ResourceStrings.GetString(761925928)));
            settings.SetLevel((Concurrency)node.GetAttributeInt32(ResourceStrings.GetString(761925942), 0));
            // The second argument is (int)TimeSpan.FromMinutes(10).TotalMilliseconds, which is
            // 600000.
            settings.SetInterval(node.GetAttributeInt32(ResourceStrings.GetString(761927376), (int)TimeSpan.FromMinutes(10d).TotalMilliseconds));

            foreach (var pair in node.GetChildByName(ResourceStrings.GetString(761927393)).GetChildrenDict())
            {
                SensitiveDataReportType reportType;
                // Children whose node type parses as no SensitiveDataReportType are skipped
                // without error; Enum.TryParse also accepts numeric strings.
                if (Enum.TryParse(pair.Value.NodeType, out reportType))
                {
                    var profile = new ProfileState();
                    profile.SetProfileName(pair.Value.Name);
                    profile.SetSettings(reportType);
                    profile.SetIsEnabled(pair.Value.GetAttributeBool(ResourceStrings.GetString(761925928)));

                    foreach (var child in pair.Value.GetChildByName(ResourceStrings.GetString(761927406)).GetChildrenDict())
                    {
                        var value = new NamedValue(child.Value.Name, child.Value.GetAttributeString(ResourceStrings.GetString(761927297)));
                        profile.GetItems().Add(value);
                    }

                    settings.GetItems().Add(profile);
                }
            }
        }
        catch (Exception ex)
        {
            // Profiles added before the failure stay, so a partly filled settings object is
            // returned instead of an exception.
            Trace.TraceInformation(ResourceStrings.GetString(761927309) + ex.Message);
        }

        return settings;
    }
}
