/*
 * Holds a snapshot of a collector's status: its current and last state, a description, a time and
 * per-item states keyed by string. The copy constructor and Clone produce a deep copy, so changing
 * the copy's dictionary or its ItemState values leaves the original unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
	public class CollectorStatus : ICloneable<CollectorStatus>
	{
		private string state;
		private string lastState;
		private string description;
		private DateTime time;
		/// <summary>
		/// The reference is readonly but the contents are mutable through ItemStates.
		/// </summary>
		private readonly Dictionary<string, ItemState> itemStates;

		public CollectorStatus()
		{
			itemStates = new Dictionary<string, ItemState>();
		}

		public CollectorStatus(CollectorStatus other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			State = other.State;
			LastState = other.LastState;
			Description = other.Description;
			Time = other.Time;

			// A new dictionary is built and each ItemState is cloned, so the copy shares no item
			// state with the original.
			itemStates = other.ItemStates.ToDictionary(x => x.Key, x => x.Value.Clone());
		}

		public string State { get { return state; } set { state = value; } }

		public string LastState { get { return lastState; } set { lastState = value; } }

		public string Description { get { return description; } set { description = value; } }

		public DateTime Time { get { return time; } set { time = value; } }

		public Dictionary<string, ItemState> ItemStates { get { return itemStates; } }

		/// <summary>
		/// This always builds a base CollectorStatus, so a subclass must override it to keep its
		/// own type.
		/// </summary>
		public virtual CollectorStatus Clone()
		{
			return new CollectorStatus(this);
		}
	}
}
