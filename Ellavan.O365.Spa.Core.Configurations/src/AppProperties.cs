/*
 * Holds an application's name and id as plain mutable strings, with a copy constructor that takes
 * both values from another instance.
 */
using System;

namespace Ellavan.O365.Spa.Core.Configurations.Interfaces
{
  public partial class AppProperties
  {
    private string appName;
    private string appId;

    public AppProperties()
    {
    }

    /// <summary>
    /// Throws ArgumentNullException when other is null, before either property is set.
    /// </summary>
    public AppProperties(AppProperties other)
    {
      if (other == null)
      {
        throw new ArgumentNullException(ResourceStringDecoder.GetString(-1207239184));
      }

      AppName = other.AppName;
      AppId = other.AppId;
    }

    public string AppName
    {
      get
      {
        return appName;
      }

      set
      {
        appName = value;
      }
    }

    public string AppId
    {
      get
      {
        return appId;
      }

      set
      {
        appId = value;
      }
    }
  }
}
