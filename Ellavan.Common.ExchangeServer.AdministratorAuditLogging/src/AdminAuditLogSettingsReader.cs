using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using Ellavan.Common.ExchangeServer.AdministratorAuditLogging;

/// <summary>
/// Reads the object that Get-AdminAuditLogConfig returns into AdminAuditLogSettings. Values may come
/// as live Exchange objects or, over remoting, deserialized (lists, text), so each is read by its
/// text form.
/// </summary>
internal static class AdminAuditLogSettingsReader
{
    internal static AdminAuditLogSettings Read(PSObject config)
    {
        var settings = new AdminAuditLogSettings();
        bool enabled;
        if (bool.TryParse(Text(config, "AdminAuditLogEnabled"), out enabled))
        {
            settings.AdminAuditLogEnabled = enabled;
        }
        TimeSpan ageLimit;
        if (TimeSpan.TryParse(Text(config, "AdminAuditLogAgeLimit"), out ageLimit))
        {
            settings.AdminAuditLogAgeLimit = ageLimit;
        }
        LogLevel logLevel;
        if (Enum.TryParse(Text(config, "LogLevel"), true, out logLevel))
        {
            settings.LogLevel = logLevel;
        }
        AddAll(settings.AdminAuditLogCmdlets, Value(config, "AdminAuditLogCmdlets"));
        AddAll(settings.AdminAuditLogExcludedCmdlets, Value(config, "AdminAuditLogExcludedCmdlets"));
        AddAll(settings.AdminAuditLogParameters, Value(config, "AdminAuditLogParameters"));
        settings.Version = Text(config, "ExchangeVersion");
        return settings;
    }

    private static object Value(PSObject config, string name)
    {
        var value = config.Properties[name]?.Value;
        return value is PSObject wrapped ? wrapped.BaseObject : value;
    }

    private static string Text(PSObject config, string name)
    {
        return Value(config, name)?.ToString();
    }

    private static void AddAll(ICollection<string> target, object values)
    {
        if (values is string || !(values is IEnumerable items))
        {
            if (values != null)
            {
                target.Add(values.ToString());
            }
            return;
        }
        foreach (var item in items)
        {
            if (item != null)
            {
                target.Add(item.ToString());
            }
        }
    }
}
