/*
 * Reads one collection job's settings from a configuration node. Nested sections such as collected
 * actions, credentials and omit lists go to their own wrapper types, while paths, timestamps,
 * cleanup markers, batch size and flags come straight from attributes with fixed defaults. Query
 * texts live as attributes of a Queries child and are sorted into common and unified sets by key
 * prefix. Disposing this object disposes the node it was built from.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Cancellation.Settings
{
  internal class CollectionConfiguration : IDisposable
  {
    public const string AuditSourceType = "uni";
    public const string AuditSourceTypeFor12_2 = "sysuni";
    private readonly IACNode node;

    public CollectionConfiguration(IACNode node)
    {
      // Rejecting null here lets every getter below dereference the node without its own check.
      if (node == null)
        throw new ArgumentNullException(nameof(node));

      this.node = node;
    }

    public void Dispose()
    {
      ((IDisposable)node)?.Dispose();
    }

    public ActionsToCollect GetCollectedActions()
    {
      return new ActionsToCollect(node.GetChildByName("CollectedActions"));
    }
    public Credentials GetCredentials()
    {
      return new Credentials(node.CheckChildByName("Credentials"));
    }

    public OmitList GetUsersOmitList()
    {
      return new OmitList(node.GetChildByName("UsersOmits"));
    }
    public OmitList GetDbUsersOmitList()
    {
      return new OmitList(node.GetChildByName("DbUsersOmits"));
    }

    public string GetOracleInstance()
    {
      return node.GetAttributeString("OracleInstance", string.Empty);
    }

    public string GetOutputPath()
    {
      return node.GetAttributeString("OutputPath");
    }

    public string GetErrorOutputPath()
    {
      return node.GetAttributeString("ErrorOutputPath");
    }

    public string GetAuditSettingsErrorsOutputPath()
    {
      return node.GetAttributeString("AuditSettingsErrorsOutputPath");
    }
    public DateTime GetLastRecordTimeStamp()
    {
      // The attribute holds Windows file-time ticks (100-nanosecond units counted from the
      // file-time epoch), converted to a UTC DateTime; for example, 10,000,000 ticks lands one
      // second after that epoch.
      return DateTime.FromFileTimeUtc(node.GetAttributeInt64("LastRecordTimeStamp"));
    }

    public SessionIds GetSessionIds()
    {
      // Unlike the other section wrappers, SessionIds receives the whole node rather than a named
      // child.
      return new SessionIds(node);
    }

    public long GetLastUnifiedCleanupEvent()
    {
      return Convert.ToInt64(node.GetAttributeInt64("LastUnifiedCleanupEvent"));
    }
    public long GetLastOldCleanupEvent()
    {
      return Convert.ToInt64(node.GetAttributeInt64("LastOldCleanupEvent"));
    }
    /// <summary>
    /// Used to distibugish singular run from service <remarks>false</remarks>
    /// and test runs from GUI <remarks>true</remarks>
    /// </summary>
    public bool GetIsTest()
    {
      return node.GetAttributeBool("IsTest", false);
    }

    public int GetBatchCount()
    {
      // Falls back to 1000 records per batch when the attribute is absent.
      return node.GetAttributeInt32("BatchCount", 1000);
    }

    public bool GetCanResolveReturnCodes()
    {
      return node.GetAttributeBool("CanResolveReturnCodes", true);
    }

    public bool GetAutoAuditCheckEnabled()
    {
      return node.GetAttributeBool("AutoAuditCheckEnabled", true);
    }

    public bool GetSuppressMissingAuditOptionErrors()
    {
      return node.GetAttributeBool("SuppressMissingAuditOptionErrors", false);
    }

    public bool IsWalletConnection()
    {
      // A wallet connection is recognised only by a non-empty OracleWallet attribute; a missing
      // attribute falls back to empty and yields false.
      return node.GetAttributeString("OracleWallet", string.Empty) != string.Empty;
    }

    public int GetQueriesVersion()
    {
      // The using block disposes the Queries section once the version is read; a null result is
      // allowed, because using skips Dispose on null.
      using (var queries = node.CheckChildByName("Queries"))
      {
        if (queries != null)
        {
          var version = queries.GetAttributeInt32("Version");
          return version;
        }
        // A configuration without a Queries section reports version 0.
        return 0;
      }
    }

    /// <summary>
    /// Return common queries
    /// </summary>
    public IEnumerable<string> GetCommonQueries()
    {
      // Because this is an iterator, the lookup and the using block run lazily when enumeration
      // starts, and the section is disposed when enumeration ends or the enumerator is disposed;
      // each new enumeration repeats the lookup.
      using (var queries = node.CheckChildByName("Queries"))
      {
        if (queries != null)
        {
          foreach (var pair in queries.AttributesDict)
          {
            var queryName = pair.Key;
            // Common queries are everything not claimed by another prefix: keys "CommonX",
            // "UnifiedX", "FilesX" and the "Version" entry are skipped, while a key such as
            // "SelectUsers" is yielded.
            if (queryName.StartsWith("Common") || queryName.StartsWith("Unified") || queryName.StartsWith("Files") || queryName.Equals("Version"))
              continue;
            var query = pair.Value.GetString();
            yield return query;
          }
        }
      }
    }

    /// <summary>
    /// Return unified audit queries for specified start name
    /// </summary>
    /// <param name="name">Prefix of the query names to return</param>
    public IEnumerable<string> GetUnifiedQueries(string name)
    {
      using (var queries = node.CheckChildByName("Queries"))
      {
        if (queries != null)
        {
          foreach (var pair in queries.AttributesDict)
          {
            var queryName = pair.Key;
            // Only a prefix test is made, so an empty name matches every key, including the
            // Version entry.
            if (!queryName.StartsWith(name))
              continue;
            var query = pair.Value.GetString();
            yield return query;
          }
        }
      }
    }
  }
}
