/*
 * Builds, once per process, two tables from assemblies loaded out of the application base
 * directory. One maps each interface type to the GUID on its GuidAttribute; the other maps it to a
 * wrapper class constructible from a ComponentBaseHandle. GetInstance and QueryInterface open a
 * ComponentsLib initialization scope and look up the GUID and wrapper for the requested type. They
 * then obtain a native handle, either by name or from an existing wrapper, and construct the
 * wrapper around it. The tables are filled only here and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Ellavan.AuditCore.Internal;

namespace Ellavan.Interop
{
	public static class ComponentsFactory
	{
		private static Dictionary<Type, Guid> interfaceGuids;

		private static Dictionary<Type, Type> implementationTypes;

		/// <summary>
		/// Any exception here (missing file, type-load failure, duplicate key) leaves the static
		/// constructor, so the runtime reports TypeInitializationException and the class is
		/// unusable for the rest of the process.
		/// </summary>
		static ComponentsFactory()
		{
			interfaceGuids = new Dictionary<Type, Guid>();
			implementationTypes = new Dictionary<Type, Type>();
			// The implementation assembly is loaded before the interface assembly is scanned; both
			// file names come from StringResolver.
			Assembly implementationAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, global::StringResolver.GetString(776700325)));
			foreach (Type interfaceType in Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, global::StringResolver.GetString(776700302))).GetTypes())
			{
				GuidAttribute guidAttribute = (GuidAttribute)Attribute.GetCustomAttribute(interfaceType, typeof(GuidAttribute));
				if (guidAttribute != null)
				{
					Guid guid = new Guid(guidAttribute.Value);
					interfaceGuids.Add(interfaceType, guid);
				}
			}
			Type[] constructorSignature = new Type[] { typeof(ComponentBaseHandle) };
			foreach (Type implementationType in implementationAssembly.GetTypes())
			{
				// Matches only a public instance constructor taking exactly one
				// ComponentBaseHandle, the shape Activator.CreateInstance is given below.
				if (implementationType.GetConstructor(constructorSignature) != null)
				{
					foreach (Type implementedInterface in implementationType.GetInterfaces())
					{
						// Only interfaces that carried a GuidAttribute are mapped; two
						// implementation types sharing such an interface make Add throw.
						if (interfaceGuids.ContainsKey(implementedInterface))
						{
							implementationTypes.Add(implementedInterface, implementationType);
						}
					}
				}
			}
		}

		public static T GetInstance<T>(string name) where T : class
		{
			T result = default(T);
			// Disposed last, so the library stays initialized for the lookups, the native call and
			// the wrapper's construction.
			using (CompLibInitHandle initHandle = ComponentsLib.Initialize())
			{
				Guid interfaceGuid = GetInterfaceGuid(typeof(T));
				Type implementationType = GetImplementationType(typeof(T));
				// This handle is disposed as soon as the constructor returns; an exception inside
				// the constructor arrives wrapped in TargetInvocationException.
				using (ComponentBaseHandle handle = ComponentsLib.GetNamedInstance(name, interfaceGuid))
				{
					result = Activator.CreateInstance(implementationType, new object[] { handle }) as T;
				}
			}
			return result;
		}

		public static TNew QueryInterface<TNew>(object old) where TNew : class
		{
			TNew result = default(TNew);
			using (CompLibInitHandle initHandle = ComponentsLib.Initialize())
			{
				Guid interfaceGuid = GetInterfaceGuid(typeof(TNew));
				Type implementationType = GetImplementationType(typeof(TNew));
				// A null old, or one not implementing IComponentHandleHolder, makes the as cast
				// yield null and this call throw NullReferenceException.
				using (ComponentBaseHandle handle = (old as IComponentHandleHolder).GetHandle().QueryInterface(interfaceGuid))
				{
					result = Activator.CreateInstance(implementationType, new object[] { handle }) as TNew;
				}
			}
			return result;
		}

		private static Guid GetInterfaceGuid(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(global::StringResolver.GetString(776700404));
			}
			if (!interfaceGuids.ContainsKey(type))
			{
				// The type's string form is passed as the parameter name, not the message.
				throw new ArgumentException(global::StringResolver.GetString(776700353), type.ToString());
			}
			return interfaceGuids[type];
		}

		private static Type GetImplementationType(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(global::StringResolver.GetString(776700370));
			}
			if (!implementationTypes.ContainsKey(type))
			{
				throw new ArgumentException(global::StringResolver.GetString(776700353), type.ToString());
			}
			return implementationTypes[type];
		}
	}
}
