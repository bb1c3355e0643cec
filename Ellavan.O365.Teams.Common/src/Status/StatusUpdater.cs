using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.O365.Teams.Common.Status
{
    /// <summary>
    /// Поддерживает запись статуса в источник данных статуса
    /// Запускается во время основной операции и позволяет поддерживать ведущий алгоритм в неограниченном потоке выполнения операции
    /// После окончания основной операции необходимо записать результат работы
    /// </summary>
    public class StatusUpdater
    {
        /// <summary>
        /// Интервал обновления даты
        /// </summary>
        private static readonly TimeSpan refreshTime = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Объект управления статусом
        /// </summary>
        private readonly IStatusManager manger;

        /// <summary>
        /// Предыдущий статус - используется для восстановления при ошибке в обновлении
        /// </summary>
        private readonly StatusRecord previousState;
        /// <summary>
        /// Observed only by the update loop; when signalled, the loop ends its wait early and stops
        /// writing the running status.
        /// </summary>
        private readonly CancellationToken cancellationToken;

        /// <summary>
        /// Режим обновления статуса
        /// </summary>
        private UpdateStatusMode updateMode;

        /// <summary>
        /// Текущее состояние алгоритма обновления статуса - завершен/нет
        /// </summary>
        private volatile bool running;

        /// <summary>
        /// Значение счетчика жизнедеятельности на момент последней записи статуса "в работе"
        /// </summary>
        private volatile int updateModeChecker;

        /// <summary>
        /// Встроенный счетчик обновлений статуса
        /// Используется для предотвращения записи различных состояний с одной и той же датой
        /// </summary>
        private volatile int livenessChecker;

        /// <summary>
        /// Инициирует новый объект - объект готов к работе после create в методе <see cref="Start"/>
        /// </summary>
        /// <param name="statusManger">Менеджер статуса</param>
        /// <param name="cancellationToken">Токен отмены</param>
        public StatusUpdater(IStatusManager statusManger, CancellationToken cancellationToken)
        {
            // The constructor assigns to the new Field object the corresponding values of the parameter object.
            manger = statusManger;
            this.cancellationToken = cancellationToken;
            // The status read before this run starts is kept so that a cancelled run can put it
            // back instead of leaving "running" in the store.
            previousState = statusManger.ReadStatus();
            Logging.Logger.Info("Status initialized with '" + manger.StatusNodeName + "' node and '" + previousState?.State);
        }

        /// <summary>
        /// Запускает новый экземпляр обновления статуса
        /// </summary>
        /// <param name="updateMode">Режим обновления статуса</param>
        /// <remarks>Обновление статуса выполняется в фоновом потоке</remarks>
        public void Start(UpdateStatusMode updateMode)
        {
            // A second Start while the loop is active is ignored, so only one background writer
            // exists per updater.
            if (running)
                return;

            running = true;
            this.updateMode = updateMode;
            Logging.Logger.Info($"Status update was initialized with {updateMode} mode");
            // Background thread, so a missed Stop never keeps the process alive; the loop itself
            // only ends when running is cleared or the token is signalled.
            var thread = new Thread(UpdateStatusLoop) { IsBackground = true, Name = "State updater" };
            thread.Start();
        }

        /// <summary>
        /// Информирует менеджер статуса о жизнедеятельности
        /// </summary>
        public void NotifyIsAlive() => livenessChecker++;

        /// <summary>
        /// Останавливает обновление статуса и записывает в него результат работы
        /// </summary>
        /// <param name="completionCode">Результат работы</param>
        public void Stop(CompletionCode completionCode)
        {
            Stop(completionCode, new Dictionary<string, CompletionCode>());
        }

        /// <summary>
        /// Останавливает обновление статуса и записывает в него результат работы. Ошибка записи попадает в лог.
        /// </summary>
        /// <param name="completionCode">Результат работы</param>
        /// <param name="itemsState">Детальный статус по элементами</param>
        public void Stop(CompletionCode completionCode, IDictionary<string, CompletionCode> itemsState)
        {
            try
            {
                // Cleared first so the loop writes no further "running" record after the final
                // state; a loop already inside WriteStatus may still finish one write.
                running = false;
                const string msg = "Status update was finished.";
                Logging.Logger.Info(msg);
                // Cancelled is tested as a flag, so any code that combines Cancelled with other
                // bits restores the previous state instead of writing a result.
                if (IsCancelled(completionCode))
                {
                    RestoreState();
                }
                else
                {
                    WriteCompletionState(completionCode, itemsState);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so a caller of Stop never sees a write error and the
                // store may keep the last "running" record.
                Logging.Logger.Error($"Failed to write complete status for {completionCode} state.", e);
            }
        }

        /// <summary>
        /// Проверяет, что операция была отменена
        /// </summary>
        /// <param name="completionCode">Код завершения</param>
        /// <returns>true - операция отменена</returns>
        private static bool IsCancelled(CompletionCode completionCode) => (completionCode & CompletionCode.Cancelled) == CompletionCode.Cancelled;

        /// <summary>
        /// Обновление статуса по-умолчанию. Выполняют записи статуса в шаблонном потоке обновления статуса
        /// </summary>
        private void UpdateStatusLoop()
        {
            try
            {
                while (running)
                {
                    // Read once per pass so the comparison and the value saved below refer to the
                    // same count even if NotifyIsAlive runs meanwhile.
                    int checker = livenessChecker;
                    // Пишем статус "в работе" всегда, либо только при изменении счетчика жизнедеятельности
                    if (updateMode == UpdateStatusMode.Always || updateModeChecker != checker)
                    {
                        manger.WriteStatus(new StatusRecord(StatusRecord.RunningState));
                        updateModeChecker = checker;
                    }
                    // Waiting on the token instead of sleeping lets cancellation end the loop at
                    // once; otherwise a write happens at most once per refreshTime (one minute).
                    if (cancellationToken.WaitHandle.WaitOne(refreshTime))
                        break;
                }
            }
            catch (Exception e)
            {
                // Any write error ends the loop for good; no further heartbeats are written until
                // Start is called again after Stop.
                Logging.Logger.Error("Failed to update status", e);
            }
        }

        /// <summary>
        /// Восстановление предыдущего статуса
        /// </summary>
        private void RestoreState()
        {
            if (previousState != null)
            {
                // A stored "running" state is never restored, because it would look like a live
                // collector; it is replaced by the initial state.
                var state = previousState.State != StatusRecord.RunningState ? previousState.State : StatusRecord.InitialState;
                manger.WriteStatus(new StatusRecord(state, previousState.ItemsStatus));
            }
            else
            {
                // With no earlier status the node is cleared, so waiters see no record rather than
                // a stale or running one.
                manger.ClearStatus();
            }
        }

        /// <summary>
        /// Записывает код завершения и статус по коллекциям
        /// </summary>
        /// <param name="completionCode">Код завершения. Операция не может быть отменена</param>
        /// <param name="itemsState">Статус по коллекциям</param>
        private void WriteCompletionState(CompletionCode completionCode, IDictionary<string, CompletionCode> itemsState)
        {
            // Each item code is mapped the same way as the overall code, so item and overall
            // states share one string form.
            var state = StatusRecord.GetCompleteState(completionCode);
            var itemsStatus = GetItemsState(itemsState);
            manger.WriteStatus(new StatusRecord(state, itemsStatus));
        }

        /// <summary>
        /// Переводит статусы коллекций к строковому представлению
        /// </summary>
        /// <param name="itemsState">Исходные данные</param>
        /// <returns>Сторое представление</returns>
        private static Dictionary<string, string> GetItemsState(IDictionary<string, CompletionCode> itemsState) => itemsState.ToDictionary(i => i.Key, i => StatusRecord.GetCompleteState(i.Value));
    }
}
