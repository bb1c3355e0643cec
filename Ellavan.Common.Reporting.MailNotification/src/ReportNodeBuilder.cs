/*
 * Builds trees of IACNode objects through ACNodeFactory for a mailed report archive, and turns a
 * server reply node back into log text. The builders are independent static methods: each makes a
 * new root, fills it with attributes and nested children, and returns it to the caller. They share
 * no state and need no call order. BuildLogMessage reads only the reply's error type attribute,
 * plus its table child when the reply is an error, to decide what text to return.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;

#endregion

internal static class ReportNodeBuilder
{
  /// <summary>
  /// Each step becomes one folder child under the archive root. Its node name is a fresh GUID, so
  /// repeated step names still give distinct children, and the step text is kept in an attribute.
  /// For example, ["a", "a"] gives two children with different names and equal step attributes. An
  /// empty sequence returns a root with no children.
  /// </summary>
  public static IACNode BuildEntryNodes( IEnumerable<string> steps )
  {
    string lastStep = null;
    var root = ACNodeFactory.CreateNode( Const.RecordArchive );
    foreach ( string step in steps )
    {
      lastStep = step;

      IACNode nextStep = ACNodeFactory.CreateNode( Guid.NewGuid().ToString() );

      nextStep.SetAttribute( Const.RecordArchiveIsFolder, true );

      nextStep.SetAttribute( Const.RecordArchiveStepName, lastStep );

      root.AddChild( nextStep );
    }

    return root;
  }

  #region

  #endregion

  /// <summary>
  /// Nests the nodes three levels deep: storage info under agent info under the report root. The
  /// collection state is stored as the enum's name string, not its number.
  /// </summary>
  internal static IACNode BuildReportNode( ReportMetaInfo metaInfo, string display, bool isRepeated, CollectionState gcState )
  {
    // first our node
    IACNode root = ACNodeFactory.CreateNode( Const.ReportMetaInfo );
    root.SetAttribute( Const.ReportMetaInfoName, display );
    root.SetAttribute( Const.ReportMetaInfoAttachmentPath, metaInfo.AttachmentFileName );
    root.SetAttribute( Const.ReportMetaInfoIsChanged, metaInfo.ContainsChangesInAttachment );
    root.SetAttribute( Const.ReportMetaInfoIsCompress, metaInfo.CompressAttachment );
    root.SetAttribute( Const.ReportMetaInfoIsRepeated, isRepeated );
    root.SetAttribute( Const.ReportMetaInfoState, gcState.ToString() );

    // now we add the agent node
    IACNode agentNode = ACNodeFactory.CreateNode( Const.AgentInfo );
    agentNode.SetAttribute( Const.AgentInfoProductName, metaInfo.ProductDisplayName );
    agentNode.SetAttribute( Const.AgentInfoProductCode, metaInfo.ProductCode );
    agentNode.SetAttribute( Const.AgentInfoComputerName, metaInfo.DisplayWorkstation );
    agentNode.SetAttribute( Const.AgentInfoComputerFullName, metaInfo.ComputerFqdn );

    // storage node
    IACNode storageInfoNode = ACNodeFactory.CreateNode( Const.LicenseInfo );
    storageInfoNode.SetAttribute( Const.AgentStorageInfoType, metaInfo.LicenseType );
    storageInfoNode.SetAttribute( Const.PeriodForStorage, metaInfo.DaysLeft );
    storageInfoNode.SetAttribute( Const.IsOutOfCompliance, metaInfo.IsOutOfCompliance );

    agentNode.AddChild( storageInfoNode );
    root.AddChild( agentNode );

    return root;
  }

  /// <summary>
  /// One child per dictionary entry, in the dictionary's enumeration order, each holding the change
  /// type's name and its count. An empty dictionary still returns the root with an empty container.
  /// </summary>
  internal static IACNode BuildChangeCountsNode( Dictionary<ChangeType, int> changesReceived )
  {
    var root = ACNodeFactory.CreateNode( Const.RecordChanges );
    var wrapper = ACNodeFactory.CreateNode( Const.RecordChangesContainer );
    foreach ( var item in changesReceived )
    {
      var next = ACNodeFactory.CreateNode( null, Const.RecordChangesChangeNode );
      next.SetAttribute( Const.RecordChangesChangeNodeName, item.Key.ToString() );
      next.SetAttribute( Const.RecordChangesChangeNodeCount, item.Value );
      wrapper.AddChild( next );
    }

    root.AddChild( wrapper );

    return root;
  }

  internal static IACNode BuildXsltNode( Guid reportId, Guid templateId, XsltPack target, String sid )
  {
    var root = ACNodeFactory.CreateNode( Const.TargetInfo );
    root.SetAttribute( Const.TargetReportId, reportId.ToString() );
    root.SetAttribute( Const.TargetType, target.ToString() );
    root.SetAttribute( Const.TargetTemplateId, templateId.ToString() );
    // The original attachment path is set only when a sid is given. Path.Combine joins it with the
    // attachment file name using the platform's directory separator.
    if ( sid != null )
    {
      root.SetAttribute( Const.TargetAttachmentOriginalPath, Path.Combine( sid, Const.AttachmentFilename ) );
    }

    return root;
  }

  internal static IACNode BuildEmptyNode()
  {
    var tableInfoNode = ACNodeFactory.CreateNode( Const.TableInfo );

    return tableInfoNode;
  }

  /// <summary>
  /// Returns null on success. A missing or unrecognised error type returns an empty string, so
  /// callers must tell null apart from empty.
  /// </summary>
  public static string BuildLogMessage( IACNode node )
  {
    string result = string.Empty;
    var errorType = node.GetAttributeString( Const.ErrorType, string.Empty );
    switch ( errorType )
    {
      case Const.ReplyCodeSuccess:
        Trace.TraceInformation( "Server indicates that it accepted the archive" );
        return null;
      case Const.ReplyCodeWarning:
        Trace.TraceWarning( "Server message:\r\n\r\n" );

        result += Const.WarningRetryInALittle;
        break;
      case Const.ReplyCodeError:
        var reason = node.GetAttributeString( Const.RecordArchiveErrorReason, string.Empty );

        Trace.TraceError( "Server indicates Error when processing \r\n{0}",
                          Environment.NewLine, reason );

        // The reason goes on its own line after any earlier text.
        result += Environment.NewLine + reason;
        var table = node.GetChildByName( Const.TableInfo );
        Trace.TraceError( "Table creation problems\r\n{1}", Environment.NewLine, table.ToStringPresentation( true ) );

        // Table attribute values are read as strings, and only those not equal to the success code
        // are listed. For example, a key "Users" with value "E" adds a newline, a tab and "status
        // on Users - E".
        foreach ( var pair in
          table.AttributesDict.ToDictionary( x => x.Key, x => x.Value.GetString() ).Where( x => !x.Value.Equals( Const.ReplyCodeSuccess ) ) )
        {
          result += Environment.NewLine + "\tstatus on " + pair.Key + " - " + pair.Value;
        }

        break;
    }

    return result;
  }
}
