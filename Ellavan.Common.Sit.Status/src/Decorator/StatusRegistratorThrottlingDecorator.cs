/*
 * Wraps another status registrator and forwards a pair of message text and level only if more than
 * the configured interval has passed since that pair was last forwarded. Calls inside the interval
 * return false without reaching the inner registrator. Timestamps live in a dictionary that lasts
 * across operations. NotifyOperationStarted clears every entry's mark, each add marks its entry,
 * and NotifyOperationFinished drops the entries left unmarked. A pair unseen for a whole operation
 * therefore loses its timestamp and passes at once the next time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.Status.Decorator
{
	/// <summary>
	/// Дополняет регистратор статусов ограничением скорости регистрации условно одинаковых записей
	/// </summary>
	internal class StatusRegistratorThrottlingDecorator : IStatusRegistrator
	{
		private readonly IStatusRegistrator innerRegistrator;
		private readonly TimeSpan throttling;
		private readonly IDateTime dateTime;

		/// <summary>
		/// Entries are mutable objects changed in place, so updating one after TryGetValue needs no
		/// re-insert.
		/// </summary>
		private readonly Dictionary<MessageKey, ThrottleEntry> lastRegisteredStatuses;

		/// <summary>
		/// Инициализирует экземпляр класса
		/// </summary>
		/// <param name="innerRegistrator">Регистратор событий</param>
		/// <param name="throttling">Минимальный временной промежуток для регистрации условно одинаковых записей</param>
		/// <param name="dateTime">Сервис определения текущей даты/времени</param>
		public StatusRegistratorThrottlingDecorator(IStatusRegistrator innerRegistrator, TimeSpan throttling, IDateTime dateTime = null)
		{
            this.innerRegistrator = innerRegistrator ?? throw new ArgumentNullException(nameof(innerRegistrator));
			this.throttling = throttling;

            this.dateTime = dateTime ?? SystemDateTime.Instance;

			this.lastRegisteredStatuses = new Dictionary<MessageKey, ThrottleEntry>();
		}

		public void NotifyOperationStarted()
		{
			this.RegenerateStatus();
			this.innerRegistrator.NotifyOperationStarted();
		}

		public bool AddError(Exception exception)
		{
            return this.IsNotThrottled(exception.Message, StatusLevel.Error) && this.innerRegistrator.AddError(exception);
		}

		public bool AddError(string message)
		{
            return this.IsNotThrottled(message, StatusLevel.Error) && this.innerRegistrator.AddError(message);
		}

		public bool AddWarning(Exception exception)
		{
            return this.IsNotThrottled(exception.Message, StatusLevel.Warning) && this.innerRegistrator.AddWarning(exception);
		}

		public bool AddWarning(string message)
		{
            return this.IsNotThrottled(message, StatusLevel.Warning) && this.innerRegistrator.AddWarning(message);
		}

		public void NotifyOperationFinished()
		{
			this.CleanUp();
			this.innerRegistrator.NotifyOperationFinished();
		}

		#region Private methods

		private void RegenerateStatus()
		{
			foreach (var item in this.lastRegisteredStatuses.Values)
			{
				item.SetMarked(false);
			}
		}

		private bool IsNotThrottled(string message, StatusLevel statusLevel)
		{
			var now = this.dateTime.UtcNow;

			var key = new MessageKey(message, statusLevel);

			if (!this.lastRegisteredStatuses.TryGetValue(key, out ThrottleEntry statusValue))
			{
				// A new entry's time is DateTime.MinValue, so the first call for a pair passes for
				// any realistic interval.
				this.lastRegisteredStatuses.Add(key, statusValue = new ThrottleEntry());
			}

			// The entry is marked even when the call is refused, so a pair that keeps repeating
			// keeps its entry through CleanUp.
			statusValue.SetMarked(true);

			// The test is strictly greater. With a 10 s interval and a pass at 12:00:00, calls at
			// 12:00:05 and 12:00:10 are refused and one at 12:00:11 passes. Refused calls leave
			// the time unchanged, so the window counts from the last forwarded call.
			if (now - statusValue.GetLastReported() > this.throttling)
			{
				// The time is set before the inner registrator is called, so a pass that the inner
				// registrator rejects still starts a new window.
				statusValue.SetLastReported(now);

				return true;
			}

			return false;
		}

		private void CleanUp()
		{
			// ToArray takes a snapshot, because removing from a Dictionary while enumerating it
			// throws InvalidOperationException.
			foreach (var pair in this.lastRegisteredStatuses.ToArray())
			{
				if (!pair.Value.IsMarked())
				{
					this.lastRegisteredStatuses.Remove(pair.Key);
				}
			}
		}

		#endregion

		#region Helper classes

		/// <summary>
		/// Ключ для однократной регистрации статуса
		/// </summary>
		private sealed class MessageKey
		{
			private readonly string message;
			private readonly StatusLevel statusLevel;

			public MessageKey(string message, StatusLevel statusLevel)
			{
				this.message = message;
				this.statusLevel = statusLevel;
			}

			public string GetMessage() => this.message;

			public StatusLevel GetLevel() => this.statusLevel;

			public override bool Equals(object obj)
			{
				return obj is MessageKey status 
                        && this.GetMessage() == status.GetMessage()
                        && this.GetLevel() == status.GetLevel();
			}

			public override int GetHashCode()
			{
                return (((188420171 + EqualityComparer<string>.Default.GetHashCode(this.GetMessage())) * -1521134295) +
                                this.GetLevel().GetHashCode());
			}
		}

		/// <summary>
		/// Информация о последней регистрации статуса
		/// </summary>
		private sealed class ThrottleEntry
		{
			private bool wasAccessed;
			private DateTime lastRegistered;

			public bool IsMarked() => this.wasAccessed;

			public void SetMarked(bool accessed)
			{
				this.wasAccessed = accessed;
			}

			public DateTime GetLastReported() => this.lastRegistered;

            public void SetLastReported(DateTime lastRegistered)
			{
				this.lastRegistered = lastRegistered;
			}
		}

        #endregion
    }
}
