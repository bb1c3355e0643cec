/*
 * Base class for managers that keep one configuration per item of a managed object, each in its
 * own directory on disk. Each public method checks its arguments, lets ValidateParameters reject
 * an empty managed object name, logs a debug line built from GetItemName and the managed object
 * name, and then hands the work to protected members that subclasses supply. Existence means the
 * directory from GetItemDirectory exists, unless IsExistsCore is overridden. Creation makes that
 * directory before CreateManagedObjectConfigurationContent fills it, and deletion removes it with
 * all its contents.
 */
namespace Ellavan.Spa.Common.Core.Configurations
{
  using System;
  using System.Globalization;
  using System.IO;

  using global::Common.Logging;

  using Ellavan.Spa.Common.Core.Configurations.Nodes;

  using Resources = Ellavan.Spa.Common.Core.Properties.Resources;

  public abstract class ManagedObjectConfigurationManager<TConfiguration, TNode, TItem>
    where TConfiguration : class
    where TNode : IManagedObjectNode
  {
    #region Private Fields

    /// <summary>
    /// The constructor rejects null, so this is never null; within this class it is read only
    /// through RootPath.
    /// </summary>
    private readonly string rootPath;
    #endregion

    #region Private Static Fields

    private static readonly ILog logger = LogManager.GetCurrentClassLogger();
    #endregion

    #region Constructors and Destructors

    protected ManagedObjectConfigurationManager(
      string rootPath)
    {
      if (rootPath == null) throw new ArgumentNullException(e.ek(662714502));

      this.rootPath = rootPath;
    }
    #endregion

    #region Public Properties

    public string RootPath => this.rootPath;

    #endregion

    #region Public Methods and Operators

    public bool IsExists(TNode managedObject, TItem item)
    {
      if (managedObject == null)
        throw new ArgumentNullException(e.ek(662714739));
      if (item == null)
        throw new ArgumentNullException(e.ek(662714744));
      // Validation runs before logging, so an empty managed object name throws before GetItemName
      // is called.
      this.ValidateParameters(managedObject.ManagedObjectName, item);
      logger.DebugFormat(CultureInfo.InvariantCulture, e.ek(662714725), new object[2]
      {
        this.GetItemName(item),
        managedObject.ManagedObjectName
      });
      return this.IsExistsCore(managedObject, item);
    }

    /// <summary>
    /// Unlike the four-argument overload, this one also rejects a null item, then delegates with
    /// lazyLoading set to false.
    /// </summary>
    public TConfiguration GetItemConfiguration(
      TNode managedObject,
      TItem item,
      ILockPolicy lockPolicy)
    {
      if (managedObject == null)
        throw new ArgumentNullException(e.ek(662714667));
      if (item == null)
        throw new ArgumentNullException(e.ek(662714640));
      TConfiguration configuration = this.GetItemConfiguration(managedObject, item, lockPolicy, false);
      return configuration;
    }

    /// <summary>
    /// The arguments checked here are the managed object and the lock policy; loading itself is
    /// left entirely to GetManagedObjectConfigurationCore, which receives the lazyLoading flag
    /// unchanged.
    /// </summary>
    public TConfiguration GetItemConfiguration(
      TNode managedObject,
      TItem item,
      ILockPolicy lockPolicy,
      bool lazyLoading)
    {
      if (managedObject == null)
        throw new ArgumentNullException(e.ek(662714653));
      if (lockPolicy == null)
        throw new ArgumentNullException(e.ek(662714634));
      this.ValidateParameters(managedObject.ManagedObjectName, item);
      logger.DebugFormat(CultureInfo.InvariantCulture, e.ek(662714871), new object[2]
      {
        this.GetItemName(item),
        managedObject.ManagedObjectName
      });
      TConfiguration configuration = this.GetManagedObjectConfigurationCore(managedObject, item, lockPolicy, lazyLoading);
      return configuration;
    }

    /// <summary>
    /// The order of steps is validate, log, test for existence, make the directory, then fill it,
    /// so nothing is written to disk when any earlier step throws.
    /// </summary>
    public TConfiguration CreateItemConfiguration(
      TNode managedObject,
      TItem item,
      ILockPolicy lockPolicy)
    {
      if (managedObject == null)
        throw new ArgumentNullException(e.ek(662714831));
      if ((object) item == null)
        throw new ArgumentNullException(e.ek(662714804));
      this.ValidateParameters(managedObject.ManagedObjectName, item);
      var managedObjectName = managedObject.ManagedObjectName;
      logger.DebugFormat(CultureInfo.InvariantCulture, e.ek(662714785), new object[2]
      {
        this.GetItemName(item),
        managedObjectName
      });
      // This goes through IsExistsCore, so a subclass that overrides it changes what counts as an
      // existing configuration here too.
      if (this.IsExistsCore(managedObject, item))
        throw new IOException(Resources.CreateManagedObjectConfigurationConfigurationAlreadyExists);
      var directory = this.GetItemDirectory(item);
      // Directory.CreateDirectory also creates any missing parent directories, and the path it
      // creates is the one handed to the content factory.
      Directory.CreateDirectory(directory);
      TConfiguration configuration = this.CreateManagedObjectConfigurationContent(directory, managedObject, item, lockPolicy);
      return configuration;
    }

    /// <summary>
    /// Takes a plain name rather than a node, so the only name check is the one in
    /// ValidateParameters.
    /// </summary>
    public bool DeleteManagedObjectConfiguration(
      string managedObjectName,
      TItem item)
    {
      this.ValidateParameters(managedObjectName, item);
      logger.DebugFormat(CultureInfo.InvariantCulture, e.ek(662714979), new object[2]
      {
        this.GetItemName(item),
        managedObjectName
      });
      var itemDirectory = this.GetItemDirectory(item);
      bool deleted = false;
      // A missing directory is not an error: the method simply returns false.
      if (Directory.Exists(itemDirectory))
      {
        logger.Debug((object) (e.ek(662714923) + itemDirectory));
        // The recursive flag deletes all files and subdirectories of the item directory, not just
        // an empty folder.
        Directory.Delete(itemDirectory, true);
        deleted = true;
      }
      return deleted;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Default existence test that ignores the managed object and looks only at the item's
    /// directory.
    /// </summary>
    protected virtual bool IsExistsCore(
      TNode managedObject,
      TItem itemKey)
    {
      return Directory.Exists(this.GetItemDirectory(itemKey));
    }

    protected abstract TConfiguration CreateManagedObjectConfigurationContent(
      string path,
      TNode managedObject,
      TItem item,
      ILockPolicy lockPolicy);

    protected abstract TConfiguration GetManagedObjectConfigurationCore(
      TNode managedObject,
      TItem item,
      ILockPolicy lockPolicy,
      bool lazyLoading);

    protected abstract string GetItemName(TItem item);
    protected abstract string GetItemDirectory(TItem itemKey);

    /// <summary>
    /// The base check rejects only a null or empty managed object name; the item is not inspected
    /// here, so overrides must add any item checks.
    /// </summary>
    protected virtual void ValidateParameters(
      string managedObjectName,
      TItem item)
    {
      if (string.IsNullOrEmpty(managedObjectName))
        throw new ArgumentException(Resources.InvalidMonitoringPlanName, e.ek(662714883));
    }

    #endregion

    #region Public Abstract Properties

    public abstract int CurrentVersion { get; }

    #endregion
  }
}
