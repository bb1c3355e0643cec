/*
 * Supplies data-directory paths for collectors. RegistryPathLookup resolves relative paths against
 * a table that maps path prefixes to directories, with the empty-name entry as the base, and
 * expands environment variables along the way. PathHelpers.GetVersionKey reads the string values
 * of a LocalMachine key, chosen by process bitness, into a dictionary of that same shape. Both
 * collector providers hand their paths to an injected IDataPathResolver: one looks up
 * per-collector relative paths, the other uses the well-known Logs and ShortTerm paths for every
 * collector. SR holds the shared registry and path strings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.DataPathResolver;

/// <summary>
/// Static fields initialise in textual order, so any field that reads SR.Expand, SR.RegistryPath or
/// SubkeyConfigurationServerLocator must stay below it, or it would concatenate a null and silently
/// lose that segment.
/// </summary>
internal sealed class SR
{
  public static readonly char Backslash = '\\';
  public static readonly string Expand = '\\'.ToString() + StringTable.GetString(-95776535);
  public static readonly string RegistryPath = StringTable.GetString(-95776520);
  public static readonly string NetworkShare = SR.Expand + '\\'.ToString() + StringTable.GetString(-95772867) + '\\'.ToString() + SR.RegistryPath;
  public static readonly string RegistrySubkey32 = StringTable.GetString(-95776618);
  public static readonly string RegistrySubkey64 = StringTable.GetString(-95776604);
  public static readonly string RegistryInstallDirKey = StringTable.GetString(-95776591);
  public static readonly string RegistryModulesDirKey = StringTable.GetString(-95776692);
  public static readonly string RegistryScriptsDirKey = StringTable.GetString(-95776660);
  public static readonly string RegistryAgentsDirKey = StringTable.GetString(-95776653);
  public static readonly string RegistryIndicatorNameKey = StringTable.GetString(-95776763);
  public static readonly string RegistryIndicatorValue = StringTable.GetString(-95776591);
  public static readonly string SubkeyConfigurationServerLocator = '\\'.ToString() + StringTable.GetString(-95776747);
  /// <summary>
  /// KeyConfigurationServerHostName, SubkeySqlBase and RegistryUtilitiesDir each extend the
  /// previous string by one more backslash-separated segment.
  /// </summary>
  public static readonly string KeyConfigurationServerHostName = SR.SubkeyConfigurationServerLocator + '\\'.ToString() + StringTable.GetString(-95772867);
  public static readonly string SubkeySqlBase = SR.SubkeyConfigurationServerLocator + '\\'.ToString() + StringTable.GetString(-95772867) + '\\'.ToString() + StringTable.GetString(-95772989);
  public static readonly string RegistryUtilitiesDir = SR.SubkeyConfigurationServerLocator + '\\'.ToString() + StringTable.GetString(-95772867) + '\\'.ToString() + StringTable.GetString(-95772989) + '\\'.ToString() + StringTable.GetString(-95772983);
  public static readonly string RegistryLoggedInUserKey = StringTable.GetString(-95776736);
  public static readonly string RegistryPkiAuthAdminSdName = StringTable.GetString(-95776707);
}

internal sealed class RegistryCollectorPathsProvider : ICollectorPathsProvider, IDataPathResolver
{
  private readonly IDataPathResolver m_dataPathResolver;
  private readonly CollectorTextLookup _collectorPaths;

  public RegistryCollectorPathsProvider(IDataPathResolver dataPathResolver)
  {
    this._collectorPaths = new CollectorTextLookup();
    this.m_dataPathResolver = dataPathResolver;
  }

  public string GetLogsPath(Guid collectorId)
  {
    string collectorPath = null;
    // Returns null when the lookup has no entry for the collector or the entry is empty, so
    // callers must handle a missing path.
    string logsPath = this._collectorPaths.GetFirstValueById(collectorId);
    if (!string.IsNullOrEmpty(logsPath))
      collectorPath = this.m_dataPathResolver.ResolveDataPath(logsPath);
    return collectorPath;
  }

  public string GetShortTermPath(Guid collectorId)
  {
    string collectorPath = null;
    // Same contract as GetLogsPath, but reads the second value stored for the collector.
    string shortTermPath = this._collectorPaths.GetSecondValueById(collectorId);
    if (!string.IsNullOrEmpty(shortTermPath))
      collectorPath = this.m_dataPathResolver.ResolveDataPath(shortTermPath);
    return collectorPath;
  }

  public string GetBaseDataPath()
  {
    return this.m_dataPathResolver.GetBaseDataPath();
  }

  public string ResolveDataPath(string path)
  {
    return this.m_dataPathResolver.ResolveDataPath(path);
  }
}

/// <summary>
/// Ignores collectorId, so every collector gets the same logs and short-term directories.
/// </summary>
internal sealed class DefaultCollectorPathsProvider : ICollectorPathsProvider, IDataPathResolver
{
  private readonly IDataPathResolver m_dataPathResolver;
  private readonly string m_collectorLogsPath;
  private readonly string m_collectorShortTermPath;

  public DefaultCollectorPathsProvider(IDataPathResolver dataPathResolver)
  {
    this.m_collectorLogsPath = WellKnownDataPath.Logs;
    this.m_collectorShortTermPath = WellKnownDataPath.ShortTerm;
    this.m_dataPathResolver = dataPathResolver;
  }

  public string GetLogsPath(Guid collectorId)
  {
    return this.m_dataPathResolver.ResolveDataPath(this.m_collectorLogsPath);
  }

  public string GetShortTermPath(Guid collectorId)
  {
    return this.m_dataPathResolver.ResolveDataPath(this.m_collectorShortTermPath);
  }

  public string GetBaseDataPath()
  {
    return this.m_dataPathResolver.GetBaseDataPath();
  }

  public string ResolveDataPath(string path)
  {
    return this.m_dataPathResolver.ResolveDataPath(path);
  }
}

internal sealed class RegistryPathLookup : IDataPathResolver
{
  private readonly string m_basePath;
  private readonly IDictionary<string, string> m_wellKnownPaths;

  public RegistryPathLookup(IDictionary<string, string> wellKnownPaths)
  {
    if (wellKnownPaths == null)
      throw new ArgumentNullException(StringTable.GetString(-95777045));
    this.m_wellKnownPaths = wellKnownPaths;
    // Without an empty-name entry, the base comes from the default resolver, and a relative base
    // is then anchored under the expanded table string.
    this.m_basePath = wellKnownPaths.ContainsKey(string.Empty) ? RegistryPathLookup.ExpandVariables(wellKnownPaths[string.Empty]) : DefaultDataPathResolver.Instance.GetBaseDataPath();
    if (!Path.IsPathRooted(this.m_basePath))
      this.m_basePath = Path.Combine(RegistryPathLookup.ExpandVariables(StringTable.GetString(-95777026)), this.m_basePath);
    this.m_basePath = PathHelpers.AppendDirectorySeparatorChar(this.m_basePath);
  }

  public string GetBaseDataPath()
  {
    return this.m_basePath;
  }

  /// <summary>
  /// Example with table {"": "D:\Data", "Logs": "E:\L"}: "Logs\app" maps to "E:\L\app\", and
  /// "Other\x" matches no key, so it becomes "D:\Data\Other\x\". A mapped value that is itself
  /// relative is combined with the base as well.
  /// </summary>
  public string ResolveDataPath(string path)
  {
    path = RegistryPathLookup.ExpandVariables(path);
    if (Path.IsPathRooted(path))
      return PathHelpers.AppendDirectorySeparatorChar(path);
    string prefix;
    string remainingPath;
    this.FindMatchedPrefixAndPath(path, out prefix, out remainingPath);
    string resolvedPath = !prefix.Equals(string.Empty) ? Path.Combine(RegistryPathLookup.ExpandVariables(this.m_wellKnownPaths[prefix]), remainingPath) : remainingPath;
    return PathHelpers.AppendDirectorySeparatorChar(Path.IsPathRooted(resolvedPath) ? resolvedPath : Path.Combine(this.GetBaseDataPath(), resolvedPath));
  }

  /// <summary>
  /// Only whole segments match: "Log" is not a prefix of "Logs\a" because the next character is
  /// 's', not a separator.
  /// </summary>
  private static bool IsPrefixed(string path, string prefix)
  {
    if (path.IndexOf(prefix) != 0)
      return false;
    if (path.Length != prefix.Length)
      return path[prefix.Length] == Path.DirectorySeparatorChar;
    return true;
  }

  private static string NormalizePath(string path)
  {
    // Strips the separator left after the prefix. Otherwise Path.Combine would see "\app" as
    // rooted and drop the mapped directory.
    if (path.StartsWith(Path.DirectorySeparatorChar.ToString()))
      return path.Substring(1);
    return path;
  }

  private static string ExpandVariables(string path)
  {
    return Environment.ExpandEnvironmentVariables(path);
  }

  private void FindMatchedPrefixAndPath(string path, out string prefix, out string relativePath)
  {
    prefix = string.Empty;
    relativePath = string.Empty;
    // The longest matching key wins, so with keys "Logs" and "Logs\Old" the path "Logs\Old\x" uses
    // "Logs\Old". The empty key can never replace the initial empty prefix, because the length
    // check needs a longer key.
    foreach (string key in this.m_wellKnownPaths.Keys)
    {
      if (RegistryPathLookup.IsPrefixed(path, key) && key.Length > prefix.Length)
        prefix = key;
    }
    relativePath = RegistryPathLookup.NormalizePath(path.Substring(prefix.Length));
  }
}

internal static class PathHelpers
{
  public static IDictionary<string, string> GetVersionKey()
  {
    Dictionary<string, string> dictionary = new Dictionary<string, string>();
    // A missing key yields an empty dictionary instead of an exception. A key's unnamed default
    // value is listed under the empty name, which is the name RegistryPathLookup treats as its
    // base.
    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PathHelpers.GetRegistryKeyPath()))
    {
      if (key == null)
        return (IDictionary<string, string>) dictionary;
      foreach (string valueName in key.GetValueNames())
      {
        // Only REG_SZ values are kept; expandable strings and all other value kinds are skipped.
        if (key.GetValueKind(valueName) == RegistryValueKind.String)
          dictionary.Add(valueName, (string) key.GetValue(valueName));
      }
    }
    return (IDictionary<string, string>) dictionary;
  }

  /// <summary>
  /// Drops leading separators, so that Path.Combine keeps the base path in front of the result.
  /// </summary>
  public static string CleanSlashes(string path)
  {
    return path.TrimStart('\\', '/');
  }

  public static string AppendDirectorySeparatorChar(string path)
  {
    // Null and empty pass through unchanged; a path already ending in either separator is returned
    // as is, and "C:\x" becomes "C:\x\".
    if (!string.IsNullOrEmpty(path))
    {
      if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
        return path;
      if (path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        return path;
      return path + Path.DirectorySeparatorChar.ToString();
    }
    return path;
  }

  public static bool Is64BitProcess()
  {
    // Decides bitness from pointer size, and any size other than 4 or 8 throws.
    if (IntPtr.Size == 8)
      return true;
    if (IntPtr.Size == 4)
      return false;
    throw new NotSupportedException(string.Format(StringTable.GetString(-95776930), (object) IntPtr.Size));
  }

  private static string GetRegistryKeyPath()
  {
    // Picks one of two table entries for the registry key path, depending on whether the process
    // is 64-bit.
    if (!PathHelpers.Is64BitProcess())
      return StringTable.GetString(-95777017);
    return StringTable.GetString(-95776969);
  }
}
