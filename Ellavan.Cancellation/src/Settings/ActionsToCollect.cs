/*
 * Exposes one on/off switch per category of audit activity, each read from a same-named boolean
 * attribute of the wrapped settings node with true passed as the default, so a missing attribute
 * leaves that category enabled. The getters hold no cached state and read the node afresh on every
 * call. The nested sensitive-data section is handed to its own configuration type, and disposing
 * this object disposes the wrapped node.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Cancellation.Settings
{
  public class ActionsToCollect : IDisposable
  {
    /// <summary>
    /// Node owned by this wrapper: it is read by every getter and released in Dispose, so no getter
    /// may be called after disposal.
    /// </summary>
    private readonly IACNode _children;
    public ActionsToCollect(IACNode children)
    {
      _children = children;
    }

    /// <summary>
    /// Casting null to IDisposable yields null, so the null-conditional call makes disposing a
    /// wrapper around a null node a no-op.
    /// </summary>
    public void Dispose()
    {
      ((IDisposable) _children)?.Dispose();
    }

    internal bool GetSuccessfulLogons()
    {
      // Default true: a configuration that omits this attribute still collects successful logons,
      // and every other flag here behaves the same way.
      return _children.GetAttributeBool("SuccessfulLogons", true);
    }

    internal bool GetFailedLogons()
    {
      return _children.GetAttributeBool("FailedLogons", true);
    }

    internal bool GetLogoffs()
    {
      return _children.GetAttributeBool("Logoffs", true);
    }

    internal bool GetTables()
    {
      return _children.GetAttributeBool("Tables", true);
    }

    internal bool GetUsers()
    {
      return _children.GetAttributeBool("Users", true);
    }
    internal bool GetViews()
    {
      return _children.GetAttributeBool("Views", true);
    }

    internal bool GetMaterializedViews()
    {
      return _children.GetAttributeBool("MaterializedViews", true);
    }

    internal bool GetDirectories()
    {
      return _children.GetAttributeBool("Directories", true);
    }

    internal bool GetProfiles()
    {
      return _children.GetAttributeBool("Profiles", true);
    }

    internal bool GetExecutableObjects()
    {
      return _children.GetAttributeBool("ExecutableObjects", true);
    }

    internal bool GetRoles()
    {
      return _children.GetAttributeBool("Roles", true);
    }

    internal bool GetPrivileges()
    {
      return _children.GetAttributeBool("Privileges", true);
    }

    internal bool GetSystemAudit()
    {
      return _children.GetAttributeBool("SystemAudit", true);
    }

    internal bool GetTriggers()
    {
      return _children.GetAttributeBool("Triggers", true);
    }

    public bool GetPluggableDatabase()
    {
      return _children.GetAttributeBool("PluggableDatabase", true);
    }

    public bool GetRMAN()
    {
      return _children.GetAttributeBool("RMAN", true);
    }

    public bool GetDatapump()
    {
      return _children.GetAttributeBool("Datapump", true);
    }

    public bool GetDirectPathApi()
    {
      return _children.GetAttributeBool("DirectPathApi", true);
    }

    public bool GetFlashbackArchive()
    {
      return _children.GetAttributeBool("FlashbackArchive", true);
    }

    public bool GetSysdbaAudit()
    {
      return _children.GetAttributeBool("SysdbaAudit", true);
    }

    public bool GetMandatoryAudit()
    {
      return _children.GetAttributeBool("MandatoryAudit", true);
    }

    internal SensitiveDataConfiguration GetSensitiveDataConfiguration()
    {
      // Each call builds a new wrapper over the child node found by name, so repeated calls return
      // separate objects rather than a shared one.
      return new SensitiveDataConfiguration(_children.GetChildByName("SensitiveData"));
    }

  }
}
