#region Using directives

using System;
using Microsoft.SqlServer.ReportingServices2005;

#endregion

// ReSharper disable CheckNamespace

namespace EllaVan.SQLReportViewer
// ReSharper restore CheckNamespace
{
  /// <summary>
  /// Describes report server events.
  /// </summary>
  public class ReportServerEventArgs : EventArgs
    {
    /// <summary>
    /// Readonly fields make the arguments immutable after construction, so every handler of one
    /// event sees the same values.
    /// </summary>
    private readonly string _path;
    private readonly string _name;
    private readonly ReportSource _source;
    private readonly ItemTypeEnum _type;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportServerEventArgs"/> class.
    /// </summary>
    /// <param name="itemName">Name of the item.</param>
    /// <param name="itemPath">Path of the item.</param>
    /// <param name="source">Source of the item.</param>
    /// <param name="type">Type of the item</param>
    public ReportServerEventArgs( string itemName, string itemPath, ReportSource source, ItemTypeEnum type )
      {
      // Values are stored as given, with no null or format checks. The watcher passes paths of the
      // form folder/name.
      _path = itemPath;
      _name = itemName;
      _source = source;
      _type = type;
      }

    /// <summary>
    /// Path of the item.
    /// </summary>
    public string ItemPath { get { return _path; } }

    /// <summary>
    /// Name of the item.
    /// </summary>
    public string ItemName { get { return _name; } }

    /// <summary>
    /// Source of the item.
    /// </summary>
    public ReportSource Source { get { return _source; } }

    /// <summary>
    /// Type of the item.
    /// </summary>
    public ItemTypeEnum Type { get { return _type; } }
    }
  }
