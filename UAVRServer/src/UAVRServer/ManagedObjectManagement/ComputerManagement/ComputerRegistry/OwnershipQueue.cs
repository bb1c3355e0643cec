/*
 * Keeps owner names in arrival order, each with its own data, and the first name in line is the
 * current owner. The dictionary holds the data and the linked list holds the order, so every
 * change updates both. Null or empty names are ignored. Enqueuing a name already in the queue
 * keeps its place and its data; UpdateData changes the data.
 */
using System.Collections.Generic;
using System.Linq;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry.Ownership;

namespace UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry
{
    public class OwnershipQueue<TData>
    {
        /// <summary>
        /// Uses the default comparer, so owner names are case-sensitive here.
        /// </summary>
        readonly IDictionary<string, TData> owners = new Dictionary<string, TData>();
        readonly LinkedList<string> ownerNames = new LinkedList<string>();

        public void Enqueue(string ownerName, TData data)
        {
            if (string.IsNullOrEmpty(ownerName) || InQueue(ownerName))
                return;

            ownerNames.AddLast(ownerName);
            owners[ownerName] = data;
        }

        public void Remove(string ownerName)
        {
            if (string.IsNullOrEmpty(ownerName) || !InQueue(ownerName))
                return;

            owners.Remove(ownerName);
            // Removes the first matching node. Example: after Enqueue("a"), Enqueue("b") and
            // Remove("a"), "b" becomes the current owner.
            ownerNames.Remove(ownerName);
        }

        public Owner<TData> CurrentOwner
        {
            get { 
                if (ownerNames.First == null)
                    return null;

                // A new Owner object is built on each call, so changing it does not change the
                // queue.
                return new Owner<TData>
                           {
                                OwnerName = ownerNames.First.Value,
                                Data = owners[ownerNames.First.Value]
                           }; 
            }
        }

        public bool InQueue(string ownerName)
        {
            if (string.IsNullOrEmpty(ownerName))
                return false;

            return owners.ContainsKey(ownerName);
        }

        public int Count 
        {
            get { return ownerNames.Count; }
        }

        public Owner<TData>[] Owners
        {
            get
            {
                string currentName = null;
                var owners = new List<Owner<TData>>(ownerNames.Count);
                    
                // Returned in queue order, so element 0 is the current owner.
                foreach(string name in ownerNames)
                {
                    currentName = name;
                    owners.Add(new Owner<TData>
                                   {
                                         OwnerName = currentName,
                                         Data = this.owners[currentName]
                                   });
                }

                return owners.ToArray();
            }
        }

        public void UpdateData(string ownerName, TData data)
        {
            if (string.IsNullOrEmpty(ownerName) || !InQueue(ownerName))
                return;

            owners[ownerName] = data;
        }
    }
}
