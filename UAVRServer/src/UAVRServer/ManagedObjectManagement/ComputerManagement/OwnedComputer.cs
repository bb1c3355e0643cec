/*
 * Keeps the owners claiming one computer, each with its own data, in an ownership queue that
 * decides the current owner. SetupOwner adds or updates an owner and RemoveOwner drops one, and
 * both mark the object changed. Commit raises Committing only when something changed since the
 * last commit, then clears the flag.
 */
using System;
using System.Collections.Generic;
using UavrServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement
{
    public class OwnedComputer<TData>  
    {
        private readonly OwnershipQueue<TData> _queue = new OwnershipQueue<TData>();
        private bool _isChanged;

        public void SetupOwner(string ownerName, TData data)
        {

            // Null or empty owner names are ignored and do not mark a change.
            if (string.IsNullOrEmpty(ownerName)) return;

            if (_queue.InQueue(ownerName) )
            {
                _queue.UpdateData(ownerName, data);
            }
            else
            {
                _queue.Enqueue(ownerName, data);
            }
            RegisterChange();
        }


        public ComputerRegistry.Ownership.Owner<TData> CurrentOwner
        {
            get { return _queue.CurrentOwner; }
        }

        public bool IsCurrentOwner(string ownerName)
        {
            // The comparison ignores case using the invariant culture, and returns false when the
            // queue has no current owner.
            return CurrentOwner != null && (string.Compare(CurrentOwner.OwnerName, ownerName, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        public void RemoveOwner(string ownerName)
        {
            if (string.IsNullOrEmpty(ownerName)) return;

            _queue.Remove(ownerName);
            // A change is marked even when the name was not in the queue, so the next Commit still
            // raises Committing.
            RegisterChange();
        }

        public bool HasOwner(string ownerName)
        {
            return _queue.InQueue(ownerName);
        }


        public ComputerRegistry.Ownership.Owner<TData>[] Owners => _queue.Owners;

        public event CommitHandler Committing;

        private void OnCommitting()
        {
            Committing?.Invoke();
        }

        /// <summary>
        /// Handlers run before the flag is cleared, so if one throws, the change stays pending and
        /// the next Commit raises the event again.
        /// </summary>
        public void Commit()
        {
            if (IsChanged)
            {
                OnCommitting();                
            }

            _isChanged = false;
        }

        protected void RegisterChange()
        {
            _isChanged = true;
        }

        private bool IsChanged
        {
            get { return _isChanged; }
        }
    }
}
