using System;

namespace Ellavan.Common.Sit
{
	// The rest of ReflectionLogger, lost from the decompiled tree: the texts the other half
	// prints, written from where it prints them.
	public static partial class ReflectionLogger
	{
		private const string MaskedValue = "******";
		private const string NullObject = "<null>";
		private const string EmptyCollectionValue = "<empty>";
		private const string PropertiesSeparator = ":";
		private const string ValueSeparator = ": ";
		private const string CollectionItemTemplate = "{0}[{1}]";

		// Lost from the decompiled tree; ReflectionLogger prints the mask instead of the value of a
		// property that carries it (callers write [ReflectionLogger.MaskValue]).
		[AttributeUsage(AttributeTargets.Property)]
		public sealed class MaskValueAttribute : Attribute
		{
		}
	}
}
