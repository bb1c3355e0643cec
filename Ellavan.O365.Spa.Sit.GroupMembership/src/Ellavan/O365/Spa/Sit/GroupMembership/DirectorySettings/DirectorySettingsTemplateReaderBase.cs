/*
 * Reads directory settings templates from Microsoft Graph using the Begin/End asynchronous
 * pattern, while subclasses choose the relative path and API version. BeginRead, EndRead and Abort
 * share the one connection built in the constructor. EndRead and Abort must therefore receive the
 * IAsyncResult returned by this instance's BeginRead.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public abstract class DirectorySettingsTemplateReaderBase {
    protected IGraphApiConnection GraphConnection;
    protected ILog trace;
    protected GraphObjectsHelper ObjectsHelper;
    
    
    protected abstract String GetRelativePath();

    protected abstract MsGraphApiVersion GetMsGraphApiVersion();

    public DirectorySettingsTemplateReaderBase(
        ICloudConnection conn,
        String msGraphUrl,
        ILog trace) {
      // The subclass override of GetMsGraphApiVersion runs here, before the subclass constructor
      // body executes. The beta and v1.0 readers shown return constants, so they need no subclass
      // state at this point.
      GraphConnection = new MsGraphApiConnection(conn, msGraphUrl) { GraphApiVersion = GetMsGraphApiVersion() };
      this.trace = trace;

      ObjectsHelper = new GraphObjectsHelper(trace);
    }

    public IAsyncResult BeginRead(AsyncCallback cb, Object state) {
      return ObjectsHelper.BeginGetAllPages<DirectorySettings.Graph.Model.DirectorySettingsTemplate>(GraphConnection, GetRelativePath(), cb, state);
    }

    public ICollection<DirectorySettings.Graph.Model.DirectorySettingsTemplate> EndRead(IAsyncResult iar) {
      return GraphObjectsHelper.EndGetAllPages<DirectorySettings.Graph.Model.DirectorySettingsTemplate>(GraphConnection, iar);
    }
    
    public void Abort(IAsyncResult iar) {
      GraphObjectsHelper.Abort(GraphConnection, iar);
    }
  }
}
