/*
 * Helpers for reading and writing a tree of IACNode objects that carry named attributes and named
 * children. Collections are stored as one child per item, keyed by name: Serialize creates or
 * reuses children and prunes leftovers, and Deserialize walks the children back into a collection.
 * Node handles obtained along the way are disposed once used, while the handles these methods
 * return become the caller's to dispose. Path walkers step through nested children and release
 * each intermediate handle, and backslash-joined path strings are built and split. Typed attribute
 * getters choose between the required and defaulting overloads, and enums and TimeSpan values are
 * stored as strings or integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
	public static class NodeExtensions
	{
		/// <summary>
		/// Returns the attribute from the first node, in enumeration order, that has it; returns
		/// null when the sequence is empty or no node has it.
		/// </summary>
		public static IACNodeAttribute FindAttribute( IEnumerable<IACNode> nodes, string name )
		{
			if (nodes == null)throw new ArgumentNullException("nodes");

			IACNodeAttribute attribute = null;
			foreach (var node in nodes)
			{
				var temp = node.CheckAttribute(name);
				if ( temp != null ) {
					attribute = temp;
					break;
				}
			}

			return attribute;
		}

		public static void RemoveChild(this IACNode node, Func<IACNode, bool> predicate)
		{
			if (node == null)throw new ArgumentNullException("node");
			if (predicate == null)throw new ArgumentNullException("predicate");

			// The children are fetched once up front and removed by value, and the finally block
			// disposes every fetched child handle, including those that were not removed.
			var childs = node.GetChildrenDict();
			try
			{
				foreach ( var child in childs ) {
					if ( predicate(child.Value) ) {
						node.RemoveChild(child.Value);
					}
				}
			}
			finally {
				Utils.Dispose(childs.Values, throwOnError: false);
			}
		}

		public static void RemoveChilds( this IACNode node ) {
			// A predicate that is always true removes every child through the same path as the
			// overload above.
			node.RemoveChild(target => true);
		}
		
		public static ICollection<IACNode> GetChildNodes(this IACNode node)
		{
			if (node == null)throw new ArgumentNullException("node");

			var list = new List<IACNode>();
			var childs = node.ChildrenDict;
			try {
				// Each child is shallow-copied so the returned list owns its own handles, while
				// the dictionary's handles are released in finally; if copying fails, the copies
				// already made are disposed before rethrowing.
				list.Assign(childs.Values.Select(child => child.ShallowCopy()));
				return list;
			}
			catch {
				Utils.Dispose(list, throwOnError: false);
				throw;
			}
			finally {
				Utils.Dispose(childs.Values, throwOnError: false);
			}
		}

		private static KeyValuePair<Guid, TValue> ToGuidKeyTuple<TValue>(IACNode node, Func<IACNode, TValue> valueSelector)
		{
			// new Guid throws on a name that is not a GUID, so callers filter with IsGuid first.
			return new KeyValuePair<Guid, TValue>(new Guid(node.Name), valueSelector(node));
		}

		public static void Serialize<TKey, TValue>(IACNode node, IDictionary<TKey, TValue> items, Action<IACNode, TValue> itemSerializer, Func<IACNode, bool> removePredicate)
		{
			// The child name is Key.ToString(), so Guid keys are written in the default hyphenated
			// form that the Guid-keyed Deserialize parses back.
			NodeExtensions.Serialize(node, items, (child, pair) => itemSerializer(child, pair.Value), keyValuePair => keyValuePair.Key.ToString(), removePredicate);
		}

		public static void Serialize<T>( IACNode node, IEnumerable<T> items, Action<IACNode, T> itemSerializer, Func<T,string> keySelector, Func<IACNode, bool> removeChildNodePredicate )
		{
			if (node == null)throw new ArgumentNullException("node");
			if (items == null)throw new ArgumentNullException("items");
			if (itemSerializer == null) throw new ArgumentNullException("itemSerializer");
			if (keySelector == null) throw new ArgumentNullException("keyExtractor");
			if (removeChildNodePredicate == null)throw new ArgumentNullException("removeChildNodePredicate");

			var keysSet = new HashSet<string>();
			foreach (var item in items)
			{
				var name = keySelector(item);
				// The child is reused if one with this name exists and created otherwise, and the
				// using releases the handle after the item is written; two items with the same key
				// write to the same child in turn.
				using (var child = node.CheckChildByName(name) ?? node.AddChild(name))
				{
					itemSerializer(child, item);
				}

				keysSet.Add(name);
			}

			// Remove all child nodes that were not serialized in the collection.
			node.RemoveChild(child => !keysSet.Contains(child.Name) && removeChildNodePredicate(child));
		}

		public static void Deserialize<T>( IACNode node, ICollection<T> items, Func<IACNode, T> itemSerializer, Func<IACNode, bool> predicate )
		{
			if (node == null)throw new ArgumentNullException("node");
			if (items == null) throw new ArgumentNullException("items");
			if (itemSerializer == null)throw new ArgumentNullException("itemSerializer");
			if (predicate == null) throw new ArgumentNullException("predicate");

			var childs = node.GetChildrenDict();
			try
			{
				foreach (var child in childs)
				{
					// Children the predicate rejects are skipped, and the handles are still
					// disposed in finally.
					if (!predicate(child.Value))
						continue;

					items.Add(itemSerializer(child.Value));
				}
			}
			finally
			{
				Utils.Dispose(childs.Values, throwOnError: false);
			}
		}

		public static void Deserialize<T>( IACNode node, IDictionary<Guid, T> items, Func<IACNode, T> itemSerializer )
		{
			if (node == null) throw new ArgumentNullException("node", "Node must be not null.");
			if (items == null) throw new ArgumentNullException("items", "Node must be not null.");
			if (itemSerializer == null) throw new ArgumentNullException("itemSerializer");

			// An IDictionary is an ICollection of KeyValuePair, so this calls the collection
			// overload: only children whose names parse as GUIDs are read, each one into a pair
			// keyed by the parsed name.
			NodeExtensions.Deserialize(node, items, child => NodeExtensions.ToGuidKeyTuple(child, itemSerializer), child => IsGuid(child.Name));
		}


		public static void SerializeEnum<TEnum>( IACNode node, string attributeName, TEnum value ) where TEnum: struct, IComparable, IFormattable, IConvertible
		{
			if (node == null) throw new ArgumentNullException("node");

			EnumExtensions.CheckIsEnum(value.GetType());
			// The IConvertible ToString writes the member name, or comma-separated names for a
			// flags value, and DeserializeEnum reads that back with Enum.Parse.
			node.SetAttribute(attributeName, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SerializeEnumAsUInt64<TEnum>(IACNode node, string attributeName, TEnum value) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if ( node == null )
				throw new ArgumentNullException("node");

			EnumExtensions.CheckIsEnum(value.GetType());
			// Stores the numeric value instead of the name, so renaming a member does not change
			// what is stored.
			node.SetAttribute(attributeName, value.ToUInt64(CultureInfo.InvariantCulture));
		}


		public static TEnum DeserializeEnum<TEnum>(IACNode node, string attributeName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if (node == null) throw new ArgumentNullException("node");

			EnumExtensions.CheckIsEnum(typeof(TEnum));
			return (TEnum)Enum.Parse(typeof(TEnum), node.GetAttributeString(attributeName));
		}

		public static TEnum DeserializeEnumAsUInt64<TEnum>( IACNode node, string attributeName ) where TEnum: struct, IComparable, IFormattable, IConvertible
		{
			if ( node == null )
				throw new ArgumentNullException("node");

			EnumExtensions.CheckIsEnum(typeof(TEnum));
			// The number is turned back into text for Enum.Parse, which accepts numeric strings; a
			// value outside the range of the enum's underlying type makes Enum.Parse throw.
			return (TEnum)Enum.Parse(typeof(TEnum), node.GetAttributeUInt64(attributeName).ToString(CultureInfo.InvariantCulture));
		}

		public static TEnum DeserializeEnum<TEnum>(IACNode node, string attributeName, TEnum defaultValue) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			if (node == null)throw new ArgumentNullException("node");

			EnumExtensions.CheckIsEnum(typeof(TEnum));
			// A missing attribute yields defaultValue, but a present attribute whose text does not
			// parse still throws from Enum.Parse.
			var attribute = node.CheckAttribute(attributeName);
			if ( attribute != null ) {
				return (TEnum)Enum.Parse(typeof(TEnum), attribute.GetString());
			}

			return defaultValue;
		}

		public static IACNode GetChildNode(this IACNode node, string firstChild, params string[] nextChildNames)
		{
			if (node == null)throw new ArgumentNullException("node");
			if (nextChildNames == null) throw new ArgumentNullException("nextChildNames");

			var child = node.GetChildByName(firstChild);
			foreach (var childName in nextChildNames)
			{
				// Each intermediate child is disposed once its next child is fetched, so only the
				// last handle survives and goes to the caller; with no further names the first
				// child is returned.
				using (var child2 = child) {
					child = child2.GetChildByName(childName);
				}
			}

			return child;
		}

		public static bool IsGuid(this string name)
		{
			// Null or empty is rejected here, and other unparsable text is caught below, so the
			// method returns false instead of throwing.
			if ( string.IsNullOrEmpty(name) )
				return false;

			try {
				new Guid(name);
				return true;
			}
			catch ( FormatException ) {
				return false;
			}
			catch ( OverflowException ) {
				return false;
			}
		}

		public static void SetAttribute(this IACNode node, string attributeName, TimeSpan source)
		{
			if (node == null)
					throw new ArgumentNullException("node");

			// Stored as ticks of 100 ns, for example 90 seconds is 900000000.
			node.SetAttribute(attributeName, source.Ticks);
		}

		public static TimeSpan GetAttributeTimeSpan(this IACNode node, string attributeName)
		{
			if (node == null)
					throw new ArgumentNullException("node");

			return new TimeSpan(node.GetAttributeInt64(attributeName));
		}

		public static bool GetAttributeBool(this IACNode node, string attributeName, bool required, bool defaultValue)
		{
			if ( node == null ) 
				throw new ArgumentNullException("node");

			// When required is set, the overload without a default is used, and a missing
			// attribute is handled by that overload.
			if ( !required )
				return node.GetAttributeBool(attributeName, defaultValue);
			else
				return node.GetAttributeBool(attributeName);
		}
	
		public static int GetAttributeInt32(this IACNode node, string attributeName, bool required, int defaultValue)
		{
			if ( node == null ) 
				throw new ArgumentNullException("node");

			if ( !required )
				return node.GetAttributeInt32(attributeName, defaultValue);
			else
				return node.GetAttributeInt32(attributeName);
		}
	
		public static uint GetAttributeUInt32(this IACNode node, string attributeName, bool required, uint defaultValue)
		{
			if ( node == null ) 
				throw new ArgumentNullException("node");

			if ( !required )
				return node.GetAttributeUInt32(attributeName, defaultValue);
			else
				return node.GetAttributeUInt32(attributeName);
		}
	
		public static long GetAttributeInt64(this IACNode node, string attributeName, bool required, long defaultValue)
		{
			if ( node == null ) 
				throw new ArgumentNullException("node");

			if ( !required )
				return node.GetAttributeInt64(attributeName, defaultValue);
			else
				return node.GetAttributeInt64(attributeName);
		}
	
		public static string GetAttributeString(this IACNode node, string attributeName, bool required, string defaultValue)
		{
			if ( node == null ) 
				throw new ArgumentNullException("node");

			if ( !required )
				return node.GetAttributeString(attributeName, defaultValue);
			else
				return node.GetAttributeString(attributeName);
		}

		public static TimeSpan GetAttributeTimeSpan(this IACNode node, string attributeName, bool required, TimeSpan defaultValue)
		{
			if ( node == null ) 
				throw new ArgumentNullException("node");

			if ( !required )
				return new TimeSpan(node.GetAttributeInt64(attributeName, defaultValue.Ticks));
			else
				return GetAttributeTimeSpan(node, attributeName);
		}

		public static IACNode Validate(IACNode node)
		{
			// Returns the same node so the null check can be used inline.
			if (node == null)throw new ArgumentNullException("node");

			return node;
		}

		public static IACNode GetChildByName(this IACNode node, string name, IEnumerable<string> nextPathNames, bool createIfNotExists = false)
		{
			if (node == null)throw new ArgumentNullException("node");
			if (nextPathNames == null) throw new ArgumentNullException("nextPathNames");

			var cloned = GetChildByName(node, name, createIfNotExists);
			try
			{
				foreach (var pathName in nextPathNames)
				{
					var old = cloned;
					// If this lookup throws, cloned still refers to old, so the catch disposes it
					// exactly once; after a successful step the previous handle is released.
					cloned = GetChildByName(old, pathName, createIfNotExists);
					old.Dispose();
				}
			}
			catch
			{
				cloned.Dispose();
				throw;
			}

			return cloned;
		}

		public static IACNode GetChildByName(this IACNode node, string name, bool createIfNotExists = false)
		{
			if ( node == null )
				throw new ArgumentNullException("node");

			IACNode child = null;
			if ( createIfNotExists ) {
				child = node.CheckChildByName(name);
				if ( child == null ) {
					// With createIfNotExists, missing segments are added, so a full path is built
					// on demand.
					child = node.AddChild(name);
				}
			}
			else {
				child = node.GetChildByName(name);
			}

			return child;
		}

		public static IACNode FindChildByName(this IACNode node, string name, IEnumerable<string> nextPathNames)
		{
			if (node == null)throw new ArgumentNullException("node");
			if (nextPathNames == null) throw new ArgumentNullException("nextPathNames");

			var cloned = node.CheckChildByName(name);
			try {
				foreach (var pathName in nextPathNames) {
					// A missing segment ends the walk and null is returned, instead of the
					// exception the Get variant may raise.
					if (cloned == null)
						break;

					var old = cloned;
					cloned = old.CheckChildByName(pathName);
					old.Dispose();
				}
			}
			catch {
				if (cloned != null) 
					cloned.Dispose();

				throw;
			}
			return cloned;
		}


		public static IACNode GetParent(this IACNode node, uint level)
		{
			if (node == null)throw new ArgumentNullException("node");

			// The start node is copied so the caller always gets a handle of its own, and level 0
			// returns just that copy.
			var cloned = node.ShallowCopy();
			try
			{
				for (uint index = 0; index < level; ++index)
				{
					using (var old = cloned)
					{
						// For level 2, two GetParent calls are made, and each intermediate handle
						// is disposed by the using; reaching the root early throws.
						cloned = cloned.GetParent();
						if (cloned == null) throw new InvalidOperationException("Node does not have parent.");
					}
				}
			}
			catch
			{
				if (cloned != null) cloned.Dispose();

				throw;
			}

			return cloned;
		}

		public static string BuildPath( params string[] items )
		{
			if (items == null) throw new ArgumentNullException("items");

			var stringBuilder = new StringBuilder();

			bool added = false;
			foreach (var item in items)
			{
				if (added)
				{
					// A separator goes only between items: ("a", "b", "c") gives a\b\c, and an
					// empty array gives an empty string.
					stringBuilder.Append('\\');
				}
				else
				{
					added = true;
				}

				stringBuilder.Append(item);
			}

			return stringBuilder.ToString();
		}

		public static string[] SeparatePath( string path )
		{
			if (path == null) throw new ArgumentNullException("path");

			// The inverse of BuildPath, but a name that itself contains a backslash splits into
			// extra segments and does not round-trip.
			return path.Split('\\');
		}

		public static bool AttributeExists(this IACNode source, string attributeName)
		{
			if (source == null)throw new ArgumentNullException("source");

			return source.CheckAttribute(attributeName) != null;
		}

		public static bool ChildExists(this IACNode source, string childName)
		{
			if (source == null) throw new ArgumentNullException("source");

			// The probe handle is disposed, so this only reports existence.
			using (var child = source.CheckChildByName(childName)) {
				return child != null;
			}
		}

		public static bool RemoveChild( this IACNode source, string childName )
		{
			if (source == null) throw new ArgumentNullException("source");

			uint childCount = source.GetChildCount();
			for ( uint index = 0; index < childCount; ++index ) {
				// Children are scanned by index and compared by name; only the first match is
				// removed, and a null child at an index is skipped.
				using ( var child = source.GetChildByIndex(index) ) {
					if (child == null)
						continue;

					if ( child.GetName() == childName ) {
						source.RemoveChildByIndex(index);
						return true;
					}
				}
			}

			return false;
		}

		public static bool IsEmpty(this IACNode source)
		{
			if (source == null)throw new ArgumentNullException("source");

			// A node is empty only when it has neither children nor attributes.
			if ( source.ChildCount == 0 ) {
				if (source.AttributesDict.Count < 1)
					return true;
				else
					return false;
			} else {
				return false;
			}
		}

		public static IACNode TryGetChildByName( this IACNode source, string childName )
		{
			if (source == null) throw new ArgumentNullException("source");

			// Looks the child up twice, once to check and once to fetch, so a null result means
			// the name was absent and the returned handle is the caller's to dispose.
			return source.ChildExists(childName) ? source.GetChildByName( childName ) : null;
		}
	}
}
