/*
 * Reads directory settings objects from Microsoft Graph using the Begin/End asynchronous pattern,
 * and leaves the request path and API version to subclasses. The constructor builds one Graph
 * connection and one objects helper. BeginRead, EndRead and Abort all go through that same
 * connection.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public abstract class DirectorySettingsReaderBase {
    protected IGraphApiConnection GraphConnection;
    protected ILog trace;
    protected GraphObjectsHelper ObjectsHelper;
    
    
    protected abstract String GetRelativePath();

    protected abstract MsGraphApiVersion GetMsGraphApiVersion();

    public DirectorySettingsReaderBase(
        ICloudConnection conn,
        String msGraphUrl,
        ILog trace) {
      // GetMsGraphApiVersion is virtual and runs here, inside the base constructor, before any
      // subclass constructor body has run. Overrides must therefore return a value that does not
      // depend on subclass fields.
      GraphConnection = new MsGraphApiConnection(conn, msGraphUrl) { GraphApiVersion = GetMsGraphApiVersion() };
      this.trace = trace;

      ObjectsHelper = new GraphObjectsHelper(trace);
    }

    public IAsyncResult BeginRead(AsyncCallback cb, Object state) {
      return ObjectsHelper.BeginGetAllPages<DirectorySettings.Graph.Model.DirectorySettings>(GraphConnection, GetRelativePath(), cb, state);
    }

    public ICollection<DirectorySettings.Graph.Model.DirectorySettings> EndRead(IAsyncResult iar) {
      return GraphObjectsHelper.EndGetAllPages<DirectorySettings.Graph.Model.DirectorySettings>(GraphConnection, iar);
    }
    
    public void Abort(IAsyncResult iar) {
      GraphObjectsHelper.Abort(GraphConnection, iar);
    }
  }
}
