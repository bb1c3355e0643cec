/*
 * Keeps a list of node file storages for one folder and guards every use of that list with a lock
 * on the list itself. The constructor creates the folder when needed and loads each file already
 * in it, deleting any file that fails to load. BuildStorage adds new storages, GetStorages hands
 * out those not marked broken, and RemoveStorage disposes one and deletes its file. Dispose
 * disposes all storages, deletes the files of broken ones and empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Storages
{
  public class NodeStorageManager : INodeStorageManager, IDisposable
  {
    /// <summary>
    /// Holds both loaded and newly built storages, broken ones included; broken entries stay here
    /// until Dispose, which deletes their files.
    /// </summary>
    private readonly List<NodeFileStorage> _storages;
    private readonly string _storageFolderPath;
    private readonly INodeSerializer _nodeSerializer;

    /// <summary>
    /// A storage folder of binary-serialized nodes (the form the collectors and the audit runner
    /// open it in).
    /// </summary>
    public NodeStorageManager(string storageFolderPath)
      : this(storageFolderPath, new NodeSerializer(NodeSerializationFormat.Binary))
    {
    }

    /// <summary>
    /// Every storage this manager opens or builds receives this same serializer, so all files in
    /// the folder are handled in one format.
    /// </summary>
    internal NodeStorageManager(string storageFolderPath, INodeSerializer nodeSerializer)
    {
      _storageFolderPath = storageFolderPath;
      _nodeSerializer = nodeSerializer;
      _storages = new List<NodeFileStorage>();

      if (!Directory.Exists(storageFolderPath))
        Directory.CreateDirectory(storageFolderPath);

      // Runs only after the folder is known to exist, because Directory.GetFiles throws on a
      // missing folder.
      InitializeExistingStorages();
    }

    public INodeStorage BuildStorage(IEnumerable<IACNode> nodes)
    {
      NodeFileStorage storage;
      lock (_storages)
      {
        // May throw an exception
        try
        {
          // If this throws, Add is never reached and the list is left unchanged; only
          // SystemException-derived failures are wrapped.
          storage = new NodeFileStorage(_storageFolderPath, nodes, _nodeSerializer);
        }
        catch (SystemException ex)
        {
          //Add additional metadata
          throw new TeamsCollectorException("Error while create node storage.", ex);
        }

        _storages.Add(storage);
      }

      // Logged outside the lock so other callers are not held up while the message is written.
      Logger.Verbose("Node storage has been created: " + storage.FilePath);
      return storage;
    }

    // Utilities

    private static void TryToDelete(string filePath)
    {
      try
      {
        File.Delete(filePath);
      }
      catch (SystemException ex)
      {
        var message = "Failed to delete the node storage file: " + filePath;
        Logger.Error(message, ex);
      }
    }

    public void Dispose()
    {
      lock (_storages)
      {
        // All storages are disposed first; then only those flagged HasBroken lose their files, and
        // the rest stay on disk for the next manager opened on this folder to load.
        _storages.ForEach(storage => storage.Dispose());

        //delete the files of broken storages
        _storages.Where(storage => storage.HasBroken).ForEach(storage => TryToDelete(storage.FilePath));
        _storages.Clear();
      }
    }

    public IReadOnlyCollection<INodeStorage> GetStorages()
    {
      lock (_storages)
        return _storages.Where(storage => storage.HasBroken == false).ToList();
    }

    public void RemoveStorage(INodeStorage storage)
    {
      NodeFileStorage storageFileProcessed;
      lock (_storages)
      {
        // Matches by reference equality, so the instance passed in must be one that this manager
        // handed out.
        var index = _storages.FindIndex(stor => stor == storage);
        storageFileProcessed = _storages[index];

        try
        {
          storageFileProcessed.Dispose();
          File.Delete(storageFileProcessed.FilePath);
        }
        catch (SystemException ex)
        {
          throw new TeamsCollectorException("Unable to remove node storage file." + storageFileProcessed.FilePath, ex);
        }
        finally
        {
          // Runs even when Dispose or File.Delete throws, so the entry leaves the list either way
          // and its file may stay on disk.
          _storages.RemoveAt(index);
        }
      }

      Logger.Verbose("Node storage file has been removed: " + storageFileProcessed.FilePath);
    }

    private void InitializeExistingStorages()
    {
      Logger.Verbose($"Checking if there are existing storages in the folder: {_storageFolderPath}");

      foreach (var file in Directory.GetFiles(_storageFolderPath))
      {
        try
        {
          // add to storages only properly build files
          _storages.Add(new NodeFileStorage(file, _nodeSerializer));
        }
        catch (SystemException ex)
        {
          Logger.Error($"Error while loading node storage {file}", ex);
          // Files that can't be loaded are deleted, so a later manager on the same folder does not
          // meet them again.
          TryToDelete(file);
        }
      }
    }
  }
}
