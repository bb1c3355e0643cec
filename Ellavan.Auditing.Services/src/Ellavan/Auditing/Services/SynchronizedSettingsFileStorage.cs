/*
 * Wraps another settings storage so every load and save runs only after a SingleInstance named by
 * instanceId succeeds in TryMakeSingleInstance within the timeout, one minute by default. On a
 * failed wait, TryLoad returns false with a fresh T, while Save throws TimeoutException. Each call
 * creates and disposes its own SingleInstance.
 */
namespace Ellavan.Auditing.Services
{
	using System;
	using System.Diagnostics;
	using Ellavan.Common.Services.Threading;

	/// <summary> Implements settings file loading/saving in a synchronized manner. </summary>
	/// <typeparam name="T"> Type of settings class. </typeparam>
	public class SynchronizedSettingsFileStorage<T> : ISettingsStorage<T> where T : new()
	{
		private readonly ISettingsStorage<T> settingsStorage;
		private readonly string instanceId;
		private readonly TimeSpan timeout;

		/// <summary> The wait for the named single instance when no timeout is given. </summary>
		private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);

		public SynchronizedSettingsFileStorage(ISettingsStorage<T> settingsStorage, string instanceId)
			: this(settingsStorage, instanceId, DefaultTimeout)
		{
		}

		public SynchronizedSettingsFileStorage(ISettingsStorage<T> settingsStorage, string instanceId, TimeSpan timeout)
		{
			this.settingsStorage = settingsStorage;
			this.timeout = timeout;
			this.instanceId = instanceId;
		}

		#region ISettingsStorage[T] Members

		public bool TryLoad(string filePath, out T settings)
		{
			using (var singleInstance = new SingleInstance(instanceId))
			{
				if (!singleInstance.TryMakeSingleInstance(timeout))
				{
					Trace.TraceError($"Another instance with id {singleInstance.InstanceId} is currently reading/writing file");
					// A new T is handed back so callers that ignore the false result still get a
					// default object.
					settings = new T();
					return false;
				}

				return settingsStorage.TryLoad(filePath, out settings);
			}
		}

		public void Save(string filePath, T settings)
		{
			using (var singleInstance = new SingleInstance(instanceId))
			{
				// Unlike TryLoad, a failed wait throws, so callers learn that nothing was written.
				if (!singleInstance.TryMakeSingleInstance(timeout))
					throw new TimeoutException($"Another instance with id {singleInstance.InstanceId} is currently reading/writing file");
				settingsStorage.Save(filePath, settings);
			}
		}

		#endregion
	}
}
