using System;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Utils;
using System.Threading;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Common.Status
{
    /// <summary>
    /// Предоставляет возможность ожидать уведомление об изменении статуса по узлу 
    /// </summary>
    public class StatusWaiter : IStatusWaiter, IDisposable
    {
        /// <summary>
        /// Имя узла статуса сборщика SPO
        /// </summary>
        public const string SPOCollectStatusNodeName = "SharePointOnlineCollectorDaily";

        /// <summary>
        /// Имя узла статуса сборщика Azure AD
        /// </summary>
        public const string AzureADCollectStatusNodeName = "MSTeamsActivityDataCollector";

        private readonly IStatusManager manager;
        private readonly string itemId;
        private readonly bool watchItemStatus;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Stays null when subscribing failed; Wait then falls back to polling.
        /// </summary>
        private IConfigServerSubscription statusSubscription; // Подписка на уведомления об изменении
        private AutoResetEvent notifySignal;        // Событие уведомления об изменениях
        /// <summary>
        /// Volatile because the notification handler writes it on another thread while WaitByEvents
        /// reads it.
        /// </summary>
        private volatile StatusRecord statusRecord;      // Последний считанный статус

        /// <summary>
        /// Инициирует новый провайдер статуса в режиме ожидания событий изменения статуса
        /// </summary>
        /// <param name="statusManager">Объект управления статусом</param>
        /// <param name="itemId">Идентификатор элемента</param>
        /// <param name="cancellationToken">Токен прерывания</param>
        /// <param name="watchItemStatus">Режим контроля изменения статуса по элементу/общему статусу</param>
        public StatusWaiter(IStatusManager statusManager, string itemId, CancellationToken cancellationToken, bool watchItemStatus = false)
        {
            // Parameters initialization 
            notifySignal = new AutoResetEvent(false);
            manager = statusManager;
            this.itemId = itemId;
            this.watchItemStatus = watchItemStatus;
            this.cancellationToken = cancellationToken;
            Logger.Info($"Status waiting was initialized with '{itemId}' ItemId and {watchItemStatus} WatchItemStatus values");
            // A failed subscription is not fatal; it is logged and waiting switches to polling.
            try
            {
                // Создание подписки на события изменения узла статуса
                statusSubscription = ConfigSubscriptionsMgrFactory.GetInstance().CreateSubscription(
                    EnumSubscribeOptions.PartSync | EnumSubscribeOptions.AttribsEq | (watchItemStatus ? EnumSubscribeOptions.AttribsUpdate : 0),
                    EnumNodeModifyContent.NodeAll,
                    statusManager.StatusNodePath,
                    (uint)(watchItemStatus ? EnumSubscribeAttribMask.VoiceNotify | EnumSubscribeAttribMask.DataUpdate : 0),
                     HandleConfigChange);
            }
            catch (Exception e)
            {
                Logger.Warning("Can't subscribe on config node changes", e);
            }
        }

        /// <summary>
        /// Возвращает код завершения
        /// </summary>
        public CompletionCode CompletionCode
        {
            get
            {
                // Получаем данные статуса
                // В общем случае полученные данные относятся к совокупности статусов элементов
                // В режиме отслеживания статуса элемента полученные данные соответствуют статусу элемента
                try
                {
                    // With no status or a status still in progress this returns None instead of
                    // throwing.
                    return GetCompletionCode(manager.ReadStatus());
                }
                catch (StatusNotReady)
                {
                    return CompletionCode.None;
                }
            }
        }

        /// <summary>
        /// Отменяет подписку на уведомления об изменении статуса
        /// </summary>
        public void Dispose()
        {
            if (statusSubscription == null)
                return;

            try
            {
                // Errors on removal are ignored so Dispose never throws; the field is left set if
                // removal failed, so a later Dispose tries again.
                ConfigSubscriptionsMgrFactory.GetInstance().RemoveSubscription(statusSubscription);
                statusSubscription = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ожидает завершение подготовки статуса и выгружает его в виде кода завершения
        /// </summary>
        /// <param name="wait">Время ожидания. В случае недостаточного времени ожидания метод завершается с исключением <see cref="StatusNotReady"/></param>
        /// <param name="pollInterval">Интервал опроса. В случае отсутствия уведомлений об изменении статуса он будет проверен через указанный интервал</param>
        public CompletionCode Wait(TimeSpan wait, TimeSpan pollInterval)
        {
            try
            {
                // Both paths throw StatusNotReady on timeout, which is turned into None below.
                CompletionCode result = statusSubscription != null ? WaitByEvents(wait) : WaitByPull(wait, pollInterval);

                // Время ожидания сигнала отмены перед повторным чтением результата
                TimeSpan checkResultTimeout = TimeSpan.FromSeconds(65);
                // Waits up to 65 seconds or until cancelled, so a late cancellation written just
                // after the result can still be picked up by the reread below.
                WaitHandle.WaitAny(new WaitHandle[] { cancellationToken.WaitHandle }, checkResultTimeout);

                // Результат может быть уже готов, но поступило уведомление о его отмене.
                // Поэтому новый код завершения просто прибавляем к старому.
                result |= CompletionCode;
                Logger.Info($"Completion code: {result}");
                return result;
            }
            catch (StatusNotReady)
            {
                Logger.Warning("Status was not received from source. The reason may be status source problem.");
                return CompletionCode.None;
            }
            
        }

        /// <summary>
        /// Возвращает статус завершения сборки статуса. Ожидает получение уведомления об изменении
        /// </summary>
        /// <param name="wait">Время ожидания уведомления. По истечении времени метод завершается с исключением</param>
        /// <returns>Статус завершения</returns>
        /// <exception cref="StatusNotReady">Информация о статусе не была получена во время выполнения ожидания</exception>
        /// <exception cref="OperationCanceledException">Операция была отменена через токен прерывания</exception>
        private CompletionCode WaitByEvents(TimeSpan wait)
        {
            Logger.Info($"Try to get {manager.StatusNodeName} status with {wait} timeout using notification");
            // Фиксируем время начала работы подписки
            var start = DateTime.UtcNow;
            // Запускаем подписку. Активация получения событий
            statusSubscription.Start();
            while (true)
            {
                // Ожидаем поступление множества событий - токена прреывания операции и события уведомления об изменении статуса
                WaitHandle.WaitAny(new WaitHandle[] { cancellationToken.WaitHandle, notifySignal }, wait);
                // Отмена выполнения задачи - завершит выполнение токена прерывания, что приведет к сгенрированию исключения-прерывания выполнения методом 
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // On a timeout with no notification this reuses the last record seen, which is
                    // null until the first notification.
                    return GetCompletionCode(statusRecord);
                }
                catch (StatusNotReady)
                {
                    // Если время работы подписки не истекло, ожидаем следующее уведомление
                    if (DateTime.UtcNow - start <= wait)
                    {
                        continue;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Возвращает статус завершения сборки статуса, регулярно запрашивая данные статуса в источнике
        /// </summary>
        /// <param name="wait">Время ожидания уведомления. По истечении времени метод завершается с исключением</param>
        /// <param name="pollInterval">Интервал опроса</param>
        /// <returns></returns>    
        private CompletionCode WaitByPull(TimeSpan wait, TimeSpan pollInterval)
        {
            Logger.Info($"Try to get {manager.StatusNodeName} status with {wait} timeout and {pollInterval} poll interval using pull data");
            // Создание механизма повтора RetryHelper
            // Этот механизм позволяет найти данные в общем случае (когда они поступили со значительной задержкой) 
            var retryHelper = new RetryHelper(
                e => e is StatusNotReady,
                (int)(wait.TotalSeconds / Math.Max(1, pollInterval.TotalSeconds)),
                (int)pollInterval.TotalMilliseconds,
                1,
                false,
                true);
            try
            {
                // Вызов механизма повтора для подготовки результата
                return retryHelper.Execute(
                    PrepareResult,
                    cancellationToken,
                    "Failed to obtain a completion code from status node. Node:" + manager.StatusNodeName);
            }
            catch (StatusNotReady)
            {
                Logger.Warning("Status was not received from source. The reason may be status source problem.");
                // Only reached if the retry helper rethrows StatusNotReady after its last try.
                return CompletionCode.None;
            }

        }

        /// <summary>
        /// Выполняет подготовку кода завершения
        /// </summary>
        /// <returns>Код завершения</returns>
        /// <exception cref="StatusNotReady">Невозможно подготовить код завершения</exception>
        private CompletionCode PrepareResult()
        {
            // Читаем статус из источника и получаем по нему код завершения
            return GetCompletionCode(manager.ReadStatus());
        }

        /// <summary>
        /// Получает код завершения по статусу в соответствии с настройками
        /// </summary>
        /// <param name="status">Статус</param>        
        /// <returns>>Код завершения</returns>
        private CompletionCode GetCompletionCode(StatusRecord status)
        {
            // Запись статуса еще не обновлена при старте сборока - ждем ее обновления 
            if (status == null)
                throw new StatusNotReady();

            // По полученной записи статуса проверяем состояние
            if (status.State == StatusRecord.RunningState)
            {
                // Если указан режим контроля статуса вн.сборщика, и его статус указан и не "в работе", то возвращаем код завершения по нему
                // Иначе кидаем исключение - заново отправляемся в ожидание кода в статусе
                if (watchItemStatus && status.ItemsStatus.TryGetValue(itemId, out var itemsStatus) && itemsStatus != StatusRecord.RunningState)
                {
                    Logger.Info("Got item status (SPO collector) with '" + itemsStatus + "' state");
                    return StatusRecord.ToCompletionCode(itemsStatus);
                }
                throw new StatusNotReady();
            }
            
            
            // Статус не "в работе" - значит его можно анализировать по разным режимам.
            // Если по ключу нет информации, то необходимо повторить получение статуса. Иначе будет возращен результат предыдущей выгрузки статуса
            if (!status.ItemsStatus.ContainsKey(itemId))
            {
                status = manager.ReadStatus();
            }
            
            // Если по ключу есть информация, то код завершения является корректным
            if (status.ItemsStatus.TryGetValue(itemId, out var state))
            {
                if (state != StatusRecord.RunningState)
                {
                    return StatusRecord.ToCompletionCode(state);
                }
                // An item still marked running under a finished overall state falls through to the
                // overall completion code.
                Logger.Warning("Obtained a status " + itemId + " with RunningState. This means collecting task is not yet completed.");
            }
            else
            {
                // Работа может быть пропущена если сборщик статуса не работает.
                Logger.Info("Obtained a status " + itemId + " without information about item status. Last run of collector is not found.");
            }
            // В противном случае считаем что статус получен и с ним можно работать
            return status.GetCompletionCode();

        }

        /// <summary>
        /// Обработчик уведомлений об изменении ноды со статусом
        /// </summary>
        /// <param name="subscription">Подписка</param>
        /// <param name="initialNotify">Признак инициализации</param>
        /// <param name="changes">Изменяемый контент</param>
        private void HandleConfigChange(IConfigServerSubscription subscription, bool initialNotify, System.Collections.Generic.IEnumerable<ISubscribeModification> changes)
        {
            foreach (var modification in changes)
            {
                var data = modification.ModifiedData;
                try
                {
                    // Changes limited to node attributes are skipped; only data changes of the
                    // status node wake the waiter.
                    if (data.Name == manager.StatusNodeName && modification.ModifyMask != EnumNodeModifyContent.NodeAttribs)
                    {
                        try
                        {
                            Logger.Verbose("Received status node changes: " + data.ToStringPresentation(true));
                            // The record is stored before the signal is set so the waiting thread
                            // always sees the new record once it wakes.
                            statusRecord = manager.ReadStatus(data);
                            notifySignal.Set();
                        }
                        catch (Exception e)
                        {
                            Logger.Warning("Failed to receive notification about status changes for " + data.ToStringPresentation(false) + ": " + e.Message);
                        }                            
                    }
                }
                finally { data?.Dispose(); }
            }
        }
    }
}
