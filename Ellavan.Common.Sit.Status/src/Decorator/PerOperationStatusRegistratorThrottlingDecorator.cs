/*
 * Wraps another status registrator so that, within one operation, each pair of message text and
 * level is forwarded at most once. A repeat returns false without reaching the inner registrator.
 * NotifyOperationStarted replaces the record of seen pairs before passing the call on, so the same
 * message can pass again in the next operation.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Status.Decorator
{
	/// <summary>
	/// Дополняет регистратор статусов ограничением дублированных записей в рамках одной операции
	/// </summary>
	internal class PerOperationStatusRegistratorThrottlingDecorator : IStatusRegistrator
	{
		private readonly IStatusRegistrator innerStatusRegistrator;

		/// <summary>
		/// Holds the pairs seen since the last start. It is kept after NotifyOperationFinished, so
		/// adds made between operations still count as repeats. List.Contains compares entries one
		/// by one with ErrorKey.Equals.
		/// </summary>
		private List<ErrorKey> registeredStatusKeys;

		/// <summary>
		/// Инициализирует экземпляр класса
		/// </summary>
		public PerOperationStatusRegistratorThrottlingDecorator(IStatusRegistrator innerStatusRegistrator)
		{
            this.innerStatusRegistrator = innerStatusRegistrator ?? throw new ArgumentNullException(nameof(innerStatusRegistrator));
			this.registeredStatusKeys = new List<ErrorKey>();
		}

		public void NotifyOperationStarted()
		{
			this.registeredStatusKeys = new List<ErrorKey>();
			this.innerStatusRegistrator.NotifyOperationStarted();
		}

		public bool AddError(Exception exception)
		{
            // An exception is keyed by its Message alone, so different exception types with equal
            // text count as one. The same text as an error and as a warning makes two separate
            // keys.
            return this.IsNotThrottled(exception.Message, StatusLevel.Error) && this.innerStatusRegistrator.AddError(exception);
		}

		public bool AddError(string message)
		{
            return this.IsNotThrottled(message, StatusLevel.Error) && this.innerStatusRegistrator.AddError(message);
		}

		public bool AddWarning(Exception exception)
		{
            return this.IsNotThrottled(exception.Message, StatusLevel.Warning) && this.innerStatusRegistrator.AddWarning(exception);
		}

		public bool AddWarning(string message)
		{
            return this.IsNotThrottled(message, StatusLevel.Warning) && this.innerStatusRegistrator.AddWarning(message);
		}

		public void NotifyOperationFinished()
		{
			this.innerStatusRegistrator.NotifyOperationFinished();
		}

		private bool IsNotThrottled(string message, StatusLevel statusLevel)
		{
			ErrorKey key = new ErrorKey(message, statusLevel);
			if (this.registeredStatusKeys.Contains(key))
				return false;

			// The pair is recorded before the inner registrator runs, so if that call returns
			// false the pair still counts as seen and a later identical call never reaches it.
			this.registeredStatusKeys.Add(key);

			return true;
		}

		/// <summary>
		/// Ключ для однократной регистрации статуса
		/// </summary>
		private sealed class ErrorKey
		{
			private readonly string message;
			private readonly StatusLevel statusLevel;

			public ErrorKey(string message, StatusLevel statusLevel)
			{
				this.message = message;
				this.statusLevel = statusLevel;
			}

			public string GetMessage() => this.message;

			public StatusLevel GetLevel() => this.statusLevel;

			public override bool Equals(object obj)
			{
                return obj is ErrorKey status 
                        && this.GetMessage() == status.GetMessage()
                        && this.GetLevel() == status.GetLevel();
			}

			public override int GetHashCode()
			{
                // The hash agrees with Equals. A null message hashes as zero through the default
                // comparer, and string == matches two nulls, so null text is deduplicated too.
                return (((188420171 + EqualityComparer<string>.Default.GetHashCode(this.GetMessage())) * -1521134295) +
                                this.GetLevel().GetHashCode());
			}
		}
	}
}
