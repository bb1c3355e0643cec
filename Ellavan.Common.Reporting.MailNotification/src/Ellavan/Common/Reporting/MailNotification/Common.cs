using System;

namespace Ellavan.Common.Reporting.MailNotification
{
	// Callers (006, 015, 017, 026, 030, 102, 113 and ReportNodeBuilder) import this as a namespace:
	// `using Ellavan.Common.Reporting.MailNotification.Common;`.
	namespace Common
	{
		public enum ChangeType
		{
			/// <summary>
			/// Unknown means no type was given; it has no counter in MailSender.
			/// </summary>
			Unknown = 0,                                                                // Событие неизвестного типа
			Added = 1,                                                                  // Добавление объекта 
			Removed = 2,                                                                // Удаление объекта
			/// <summary>
			/// Used when an action fits no other change category.
			/// </summary>
			Modified = 3,                                                               // Описание действия не укладывается в рамки других категорий изменения
			Read = 7,                                                                   // Чтение объекта
			Moved = 10,                                                                 // Перемещение объекта
			Logon = 17,                                                                 // Вход пользователя в систему
			FailedLogon = 18,                                                           // Неудачная попытка входа пользователя в систему
			Copied = 20,                                                                // Копирование объекта
			Sent = 21,                                                                  // Отправка объекта
			/// <summary>
			/// Shares the Modified description; the value stands apart from the small numbers used
			/// by the other types.
			/// </summary>
			Accessed = 666                                                              // Описание действия не укладывается в рамки других категорий изменения
		}

		/// <summary>
		/// Report template sets; the first four count up from Normal, and the Object Access packs
		/// start at 10.
		/// </summary>
		public enum XsltPack
		{
			Normal = 1,                                                                 // Базовый отчет
			LicenseExpired = Normal + 1,                                                // Завершение периода обслуживания (Старое уведомление по активности - Notice)
			Summary = LicenseExpired + 1,                                               // Сводный суммарным звеном по событиям
			UserNotice = Summary + 1,                                                   // Уведомление по активности

			NombaOnline = 10,                                                            // Ellavan Auditor for Object Access
			NombaOnlineNotice = NombaOnline + 1,                                         // Ellavan Auditor for Object Access - Notice Report

			// The packs the collectors name (ADA, Exchange, Group Policy, O365). MailSender hands the
			// pack to the e-mail client by name (ToString), so the numbers only keep them apart.
			Regular = 20,
			ActiveDirectory,
			LicenseExpiration,
			ExchangeOnline,
			ExchangeOnlineReport,
			MailboxAuditReport,
			Nomba,
			NodeInfo,
			LaunchedReport,
			XsltPackAllTasksInfo,
			XsltPackExchangePerRecipientLogs,
		}

		/// <summary>
		/// State of the collection run, passed to the report's configuration node.
		/// </summary>
		public enum CollectionState
		{
			None = 0,
			Warning = 1,
			Error = 2,

			// The states the collectors pass (030's WorkflowStatusConverter, ADA, O365); the report
			// node carries the state by name.
			Unknown,
			Success,
			Failed,
			Collecting,
			Incremental,
			WithoutActivity,
			NoData,
		}
	}
}
