#region Using directives

using System;
using Microsoft.SqlServer.ReportingServices2005;

#endregion

// ReSharper disable CheckNamespace

namespace EllaVan.SQLReportViewer
// ReSharper restore CheckNamespace
{
  /// <summary>
  /// Describes report server events that have some errors.
  /// </summary>
  public class ReportServerErrorEventArgs : ReportServerEventArgs
    {
    /// <summary>
    /// Set once in the constructor and exposed through Error. It is stored as given without a null
    /// check.
    /// </summary>
    private readonly Exception _error;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportServerErrorEventArgs"/> class.
    /// </summary>
    /// <param name="itemName">Name of the item.</param>
    /// <param name="itemPath">Path of the item.</param>
    /// <param name="source">Source of the item.</param>
    /// <param name="type">Type of the item</param>
    /// <param name="error">Occured error</param>
    public ReportServerErrorEventArgs( string itemName, string itemPath, ReportSource source, ItemTypeEnum type, Exception error ) :
      base( itemName, itemPath, source, type )
      {
      _error = error;
      }

    /// <summary>
    /// Occured error
    /// </summary>
    public Exception Error { get { return _error; } }
    }
  }
