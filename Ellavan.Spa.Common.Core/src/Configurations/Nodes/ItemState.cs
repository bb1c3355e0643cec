/*
 * Stores an item's current and previous state strings and copies both through Clone.
 */
using System;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// Holds an item's current state together with its previous one.
    /// </summary>
    public class ItemState : ICloneable<ItemState>
    {
        private string _state;
        private string _lastState;

        public ItemState()
        {
        }

        /// <summary>
        /// Protected, so outside code copies through Clone. Strings are immutable, so after
        /// cloning, setting a property on one object leaves the other unchanged.
        /// </summary>
        protected ItemState(ItemState other)
        {
            State = other.State;
            LastState = other.LastState;
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string LastState
        {
            get { return _lastState; }
            set { _lastState = value; }
        }

        public ItemState Clone()
        {
            return new ItemState(this);
        }
    }
}
