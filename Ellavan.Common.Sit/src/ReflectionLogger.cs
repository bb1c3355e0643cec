/*
 * Builds an indented, one-line-per-item text dump of an object's public instance properties by
 * reflection. Each property goes through AppendFullItemDescription, which does one of three
 * things: it prints table types and enums on one line, it lists enumerables item by item one level
 * deeper, or it recurses into any other object under a header line. Properties marked with
 * MaskValueAttribute print MaskedValue instead of their value. Indentation is three spaces per
 * depth level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace Ellavan.Common.Sit
{
	public static partial class ReflectionLogger
	{
		/// <summary>
		/// Formatters are looked up by exact type, so a subclass of a listed type is not matched. A
		/// SecureString always prints MaskedValue and never its content.
		/// </summary>
		private static readonly IDictionary<Type, Func<object, string>> primitiveTypes = new Dictionary<Type, Func<object, string>>()
		{
			{typeof(int), x=>x.ToString()},
			{typeof(float), x=>x.ToString()},
			{typeof(char), x=>x.ToString()},
			{typeof(uint), x=>x.ToString()},
			{typeof(long), x=>x.ToString()},
			{typeof(double), x=>x.ToString()},
			{typeof(decimal), x=>x.ToString()},
			{typeof(bool), x=>(bool)x?"TRUE":"FALSE"},
			{typeof(string), x=>(string)x},
			{typeof(Guid), x=>x.ToString()},
			{typeof(TimeSpan), x=>x.ToString()},
			{typeof(SecureString), x=>MaskedValue},
			{typeof(DateTime), x=>x.ToString()}
		};


		public static string GetObjectPublicPropertiesDescription<T>(T obj, Type objectType)
		{
			var description = new StringBuilder();

			AppendObjectPublicPropertiesDescription(obj, objectType, description, 0);

			return description.ToString();
		}

		private static void AppendObjectPublicPropertiesDescription(object obj, Type objectType, StringBuilder sb, int depth)
		{
			if (obj == null)
			{
				AppendLineDescription(NullObject, sb, depth);
				return;
			}

			foreach (var pi in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
			{

				var pType = pi.PropertyType;
				// Skips properties of the declaring type itself, which stops direct
				// self-recursion. Also skips indexers, which cannot be read with a null index
				// list.
				if (pType == objectType || pi.GetIndexParameters().Length > 0)
				{
					continue;
				}

				var name = pi.Name;
				var value = pi.GetValue(obj, null);
				// A non-null value is formatted by its runtime type, so a property declared as
				// object or an interface is shown by what it holds. A null value falls back to the
				// declared type.
				var actualType = value?.GetType() ?? pType;

				// Masked properties pass the mask string as a string, so it is printed as is
				// whatever the real type of the property.
				if (pi.GetCustomAttributes(typeof(MaskValueAttribute), false).Any())
				{
					AppendFullItemDescription(name, MaskedValue, typeof(string), sb, depth);
				}
				else
				{
					AppendFullItemDescription(name, value, actualType, sb, depth);
				}
			}
		}

		private static void AppendFullItemDescription(string propertyName, object value, Type propertyType, StringBuilder sb, int depth)
		{
			if (primitiveTypes.ContainsKey(propertyType))
			{
				var text = value != null ? primitiveTypes[propertyType](value) : NullObject;
				AppendSimpleItemDescription(propertyName, text, sb, depth);
			}
			else if (propertyType.IsEnum)
				AppendSimpleItemDescription(propertyName, value.ToString(), sb, depth);
			else if (propertyType.GetInterfaces().Contains(typeof(IEnumerable)))
			{
				// Strings are enumerable but were already caught by the formatter table above.
				var items = (IEnumerable)value;

				if (items == null)
				{
					AppendSimpleItemDescription(propertyName, NullObject, sb, depth);
					return;
				}

				// Starts at -1 so that after the loop i is the last index. If i is still -1, no
				// item was seen. For example, three items are printed at depth+1 with indexes 0, 1
				// and 2.
				int i = -1;
				foreach (var item in items)
				{
					i++;
					AppendFullItemDescription(GetItemName(propertyName, i), item, item != null ? item.GetType() : typeof(object), sb, depth + 1);
				}

				if (i == -1)
				{
					// The collection is empty
					AppendSimpleItemDescription(propertyName, EmptyCollectionValue, sb, depth);
				}
			}
			else
			{
				// Any other type prints a header line, then its properties one level deeper. A
				// null value prints NullObject at that deeper level.
				AppendObjectHeaderDescription(propertyName, sb, depth);
				AppendObjectPublicPropertiesDescription(value, propertyType, sb, depth + 1);
			}
		}

		private static void AppendLineDescription(string text, StringBuilder sb, int depth)
		{
			sb.AppendLine(Depth(depth) + text);
		}

		private static void AppendObjectHeaderDescription(string name, StringBuilder sb, int depth)
		{
			sb.AppendLine(Depth(depth) + name + PropertiesSeparator);
		}

		private static void AppendSimpleItemDescription(string name, string value, StringBuilder sb, int depth)
		{
			sb.AppendLine(Depth(depth) + name + ValueSeparator + value);
		}

		private static string GetItemName(string itemsName, int itemOrder)
		{
			return string.Format(CollectionItemTemplate, itemsName, itemOrder);
		}

		private static string Depth(int depth)
		{
			// Character 32 is a space, so depth 2 gives six spaces.
			return new string((char)32, depth * 3);
		}
	}
}
