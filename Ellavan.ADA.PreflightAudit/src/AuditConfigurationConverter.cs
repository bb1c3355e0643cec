/*
 * Translates audit policies between an IACNode tree and the AuditConfiguration model of entries
 * holding named, string-valued settings. Convert(IACNode) reads policy children whose setting
 * nodes carry a value attribute. GetAppliedConfiguration reads a node's attributes and its
 * settings' desired attributes. The four-argument Convert writes desired and applied values back
 * onto a node, and Convert(AuditConfiguration) rebuilds a policy node. The private Convert turns
 * every typed attribute into strings, and both writers use only the first entry of a
 * configuration.
 */
using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Services;


namespace Ellavan.ADA.PreflightAudit
{
    internal static class AuditConfigurationConverter
    {
        #region interface

        /// <summary>
        /// Makes two passes over the children: the first picks the configuration name, and the
        /// second builds the entries.
        /// </summary>
        internal static AuditConfiguration Convert(IACNode configFile)
        {
            var subsystemName = string.Empty;

            // The name comes from the last child, in enumeration order, that is a policy node or
            // has no NodeType. If no child qualifies, the name stays empty; for example, A
            // (policy) followed by B (no type) yields B.
            foreach (var item in configFile.ChildrenDict)
            {
                if ("policy".EqualsOrdinalIgnoreCase(item.Value.NodeType))
                {
                    subsystemName = item.Value.Name;
                    continue;
                }
                if (string.IsNullOrEmpty(item.Value.NodeType))
                    subsystemName = item.Value.Name;
            }

            var config = new AuditConfiguration(subsystemName);

            foreach (var item in configFile.ChildrenDict)
            {
                var target = item.Value;

                // Each policy child adds one entry, even if it has no settings. Other children add
                // nothing.
                if (target.NodeType.EqualsOrdinalIgnoreCase("policy"))
                {
                    var entry = new AuditEntry();

                    config.Entries.Add(entry);

                    foreach (var item2 in target.ChildrenDict)
                    {
                        var setting = item2.Value;

                        if (setting.NodeType.EqualsOrdinalIgnoreCase("setting"))
                        {
                            // Only setting-type grandchildren count, and each one is read from its
                            // value attribute.
                            var auditSetting = Convert(setting.Name, setting.GetAttribute("value"));

                            entry.Settings.Add(auditSetting);
                        }
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Scalar types give one string and array types give one string per element. A type not
        /// listed here leaves Values empty.
        /// </summary>
        private static AuditSetting Convert(string name, IACNodeAttribute attribute)
        {
            var setting = new AuditSetting(name);

            if (attribute.GetValueType() == AttributeType.Bool)
                setting.Values.Add(attribute.GetBool().ToString());

            else if (attribute.GetValueType() == AttributeType.Int32)
                setting.Values.Add(attribute.GetInt32().ToString());

            else if (attribute.GetValueType() == AttributeType.Int64)
                setting.Values.Add(attribute.GetInt64().ToString());

            else if (attribute.GetValueType() == AttributeType.String)
                setting.Values.Add(attribute.GetString());

            else if (attribute.GetValueType() == AttributeType.Guid)
                setting.Values.Add(attribute.GetGuid().ToString());

            else if (attribute.GetValueType() == AttributeType.ArrayOfBool)
            {
                foreach (var item in attribute.GetMVBool())
                    setting.Values.Add(item.ToString());
            }
            else if (attribute.GetValueType() == AttributeType.ArrayOfInt32)
            {
                foreach (var item in attribute.GetMVInt32())
                    setting.Values.Add(item.ToString());
            }
            else if (attribute.GetValueType() == AttributeType.ArrayOfInt64)
            {
                foreach (var item in attribute.GetMVInt64())
                    setting.Values.Add(item.ToString());
            }
            else if (attribute.GetValueType() == AttributeType.ArrayOfString)
            {
                foreach (var item in attribute.GetMVString())
                    setting.Values.Add(item);
            }
            return setting;
        }

        /// <summary>
        /// Builds a one-entry configuration named after the node: one setting per node attribute,
        /// keyed by the attribute name, then one per setting child, read from its desired
        /// attribute.
        /// </summary>
        internal static AuditConfiguration GetAppliedConfiguration(IACNode target)
        {
            var config = new AuditConfiguration(target.Name);

            var entry = new AuditEntry();

            config.Entries.Add(entry);

            foreach (var item in target.AttributesDict)
            {
                var setting = Convert(item.Key, item.Value);

                entry.Settings.Add(setting);
            }

            foreach (var item in target.ChildrenDict)
            {
                var setting = item.Value;

                if (setting.NodeType.EqualsOrdinalIgnoreCase("setting"))
                {
                    var auditSetting = Convert(setting.Name, setting.GetAttribute("desired"));

                    entry.Settings.Add(auditSetting);
                }
            }
            return config;
        }

        /// <summary>
        /// Only the first desired entry is written, and each of its settings is paired by
        /// case-sensitive name with a setting from the first applied entry. An attribute-syntax
        /// mapping rule makes it an attribute on configNode; otherwise it becomes a setting child.
        /// </summary>
        internal static void Convert(IACNode configNode, AuditConfiguration desiredConfig, AuditConfiguration appliedConfig, MappingSchema mapping = null)
        {
            foreach (var entry in desiredConfig.Entries)
            {
                foreach (var desiredSetting in entry.Settings)
                {
                    AuditSetting appliedSetting = null;

                    // If there is no mapping, or no rule named exactly like the setting, the
                    // child-node branch runs.
                    var matchingRule = mapping != null ? mapping.Rules.FirstOrDefault(rule => rule.Name.Equals(desiredSetting.Name)) : null;

                    if (matchingRule != null && matchingRule.Syntax == SchemaSyntax.Attribute)
                    {
                        // For attribute-syntax rules the applied value is written and the desired
                        // one is not; a missing applied setting or empty Values leaves the
                        // attribute unset.
                        appliedSetting = appliedConfig.Entries.First().Settings.FirstOrDefault(item => item.Name.Equals(desiredSetting.Name));
                        if (appliedSetting != null && appliedSetting.Values.Count > 0)
                            configNode.SetAttribute(appliedSetting.Name, appliedSetting.Values.First());
                    }
                    else
                    {
                        appliedSetting = appliedConfig.Entries.First().Settings.FirstOrDefault(item => item.Name.Equals(desiredSetting.Name));
                        var newNode = ACNodeFactory.CreateNode(desiredSetting.Name);
                        newNode.NodeType = "setting";
                        configNode.AddChild(newNode);

                        // More than one value is stored as an array, and zero or one value as a
                        // single string. For example, {"a","b"} stores an array and {} stores "".
                        if(desiredSetting.Values.Count > 1)
                            newNode.SetAttribute("desired", desiredSetting.Values.ToArray());
                        else
                            newNode.SetAttribute("desired", desiredSetting.Values.FirstOrDefault() ?? string.Empty);

                        // If no applied setting has that name, the applied attribute stays unset.
                        if (appliedSetting != null)
                        {
                            if (appliedSetting.Values.Count > 1)
                                newNode.SetAttribute("applied", appliedSetting.Values.ToArray());
                            else
                                newNode.SetAttribute("applied", appliedSetting.Values.FirstOrDefault() ?? string.Empty);
                        }
                    }
                }
                // Returns after the first desired entry, so later entries are not written.
                return;
            }
        }

        /// <summary>
        /// Creates a policy node named by obj.Type, with one setting child per setting of the first
        /// entry.
        /// </summary>
        internal static IACNode Convert(AuditConfiguration obj)
        {
            var policy = ACNodeFactory.CreateNode(obj.Type);

            policy.NodeType = "policy";

            foreach (var entry in obj.Entries)
            {
                foreach (var setting in entry.Settings)
                {
                    var node = ACNodeFactory.CreateNode(setting.Name);

                    node.NodeType = "setting";
                    policy.AddChild(node);

                    // A single value is taken with First(), which throws when Values is empty.
                    if(setting.Values.Count > 1)
                        node.SetAttribute("value", setting.Values.ToArray());
                    else
                        node.SetAttribute("value", setting.Values.First());
                }
                break;
            }
            return policy; 
        }
        #endregion
    }
}
