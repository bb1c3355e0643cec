#region Using directives

using System;
using System.Collections.Generic;
using Microsoft.SqlServer.ReportingServices2005;

#endregion

// ReSharper disable CheckNamespace

namespace EllaVan.SQLReportViewer
// ReSharper restore CheckNamespace
{
  /// <summary>
  /// Represents report server watcher.
  /// </summary>
  public class ReportServerWatcher : IDisposable
    {
    private readonly ReportServerClient _srs;
    private string _reportServerUrl;
    private bool _disposed;

    /// <summary>
    /// Represents the method that handles report server's watcher events.
    /// </summary>
    public delegate void ReportServerEventHandler( object sender, ReportServerEventArgs e );

    /// <summary>
    /// Occurs when item is created on report server.
    /// </summary>
    public event ReportServerEventHandler Created;

    /// <summary>
    /// Occurs when item is deleted.
    /// </summary>
    public event ReportServerEventHandler Deleted;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReportServerWatcher"/> class.
    /// </summary>
    /// <param name="reportServerUrl">Url to the report server.</param>
    public ReportServerWatcher( string reportServerUrl )
      {
      _reportServerUrl = reportServerUrl;
      _srs = new ReportServerClient();
      }

    /// <summary>
    /// Url to the report server.
    /// </summary>
    public string ReportServerUrl
      {
      get { return _reportServerUrl; }
      set { _reportServerUrl = value; }
      }

    /// <summary>
    /// Starts scan for report server modification.
    /// </summary>
    /// <param name="folder">The folder to scan.</param>
    public void ScanReportServerModifications( ReportFolder folder )
      {
      ScanReportServerModifications( folder, false );
      }

    /// <summary>
    /// Starts scan for report server modification.
    /// </summary>
    /// <param name="folder">The folder to scan.</param>
    /// <param name="recursive"><b>True</b> to watch also whole folder sub-tree.</param>
    public void ScanReportServerModifications( ReportFolder folder, bool recursive )
      {
      string[] itms = folder.GetEntireItems();
      string fld = SRSReporting.ItemSRSPath( folder );
      ScanReportServerModifications( itms, fld );
      if( recursive )
        {
        // Only locally known subfolders are descended into. A subfolder that exists only on the
        // server is reported as a Created item of its parent instead.
        foreach( ReportFolder f in folder.Folders )
          {
          ScanReportServerModifications( f, recursive );
          }
        }
      }

    /// <summary>
    /// Starts scan for report server modification.
    /// </summary>
    /// <param name="items">Items to scan.</param>
    /// <param name="folder">The path to the folder where <see param="items"/> are located.</param>
    public void ScanReportServerModifications( string[] items, string folder )
      {
      // Connects on every scan, so a new ReportServerUrl takes effect on the next call.
      _srs.Connect( _reportServerUrl );
      string[] fitems;
      // If the folder itself is gone from the server, Deleted is raised for the folder. Its server
      // contents are treated as empty, so every known item is then reported deleted as well.
      if( !_srs.ItemExists( SRSReporting.GetDirectoryName( folder ), SRSReporting.GetParent( folder ) ) )
        {
        if( Deleted != null )
          {
          var e = new ReportServerEventArgs( SRSReporting.GetDirectoryName( folder ), folder, ReportSource.ReportServer, ItemTypeEnum.Folder );
          Deleted( this, e );
          }
        fitems = new string[0];
        }
      else
        {
        fitems = _srs.ReportFolderItems( folder );
        }

      var itemsArray = new List<string>( items );
      var fitemsArray = new List<string>( fitems );

      // Walking from the end keeps index i valid after removal. Each match removes one copy from
      // both lists, and List.Contains compares names exactly and case-sensitively. Example: known
      // {a, b}, server {b, c} gives Created c and Deleted a.
      for( int i = itemsArray.Count - 1; i >= 0; i-- )
        {
        string cur = itemsArray[i];
        if( fitemsArray.Contains( itemsArray[i] ) )
          {
          itemsArray.Remove( cur );
          fitemsArray.Remove( cur );
          }
        }

      foreach( string fitem in fitemsArray )
        {
        if( Created != null )
          {
          // The item exists on the server, so its type can be queried there.
          var e = new ReportServerEventArgs( fitem, string.Format( "{0}/{1}", folder, fitem ), ReportSource.ReportServer, _srs.GetItemType( string.Format( "{0}/{1}", folder, fitem ) ) );
          Created( this, e );
          }
        }

      foreach( string item in itemsArray )
        {
        if( Deleted != null )
          {
          // A deleted item can no longer be queried on the server, so its type is reported as
          // Unknown.
          var e = new ReportServerEventArgs( item, string.Format( "{0}/{1}", folder, item ), ReportSource.ReportServer, ItemTypeEnum.Unknown );
          Deleted( this, e );
          }
        }
      }

    #region IDisposable Members

    /// <summary>
    /// Frees all
    /// </summary>
    public void Dispose()
      {
      _srs.Dispose();
      Dispose( true );
      }

    /// <summary>
    /// Disposes.
    /// </summary>
    protected virtual void Dispose( bool disposing )
      {
      if( disposing && !_disposed )
        {
        _srs.Dispose();
        _disposed = true;
        }
      }

    /// <summary>
    /// finalizer.
    /// </summary>
    ~ReportServerWatcher()
      {
      Dispose();
      }

    #endregion
    }
  }
