using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// This class is thread safe decorator for common snapshot writes.
    /// </summary>
    internal partial class CommonWriterThreadSafe : ICommonWriter
    {
        /// <summary>
        /// Декорируемный источник.
        /// </summary>
        private readonly ICommonWriter source;

        /// <summary>
        /// Синхронизация для методов <see cref="SetSnapshotInfo(SnapshotInfo)"/>.
        /// </summary>
        private readonly object snapshotSync;

        /// <summary>
        /// Синхронизация для методов <see cref="SetTenant(Tenant)"/>.
        /// </summary>
        private readonly object tenantSync;

        /// <summary>
        /// Синхронизация для методов <see cref="SetCommonMetrics(CommonMetrics)"/>.
        /// </summary>
        private readonly object commonMetricsSync;

        /// <summary>
        /// Синхронизация для методов <see cref="Dispose()"/>.
        /// </summary>
        private readonly object disposeSync;

        /// <summary>
        /// Признак того, что экземпляр объекта <see cref="CommonWriterThreadSafe"/> уже освобождён.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Инициализировать новый экземпляр объекта.
        /// </summary>
        /// <param name="source">Декорируемый источник.</param>
        public CommonWriterThreadSafe(ICommonWriter source)
        {
            // Fails fast on a null source rather than at first use.
            this.source          = source.IfNullElseReturn();
            this.snapshotSync    = new object();
            this.tenantSync      = new object();
            this.commonMetricsSync = new object();
            this.disposeSync       = new object();
        }

        /// <summary>
        /// Вызвать такой же метод на <see cref="source"/> с синхронизацией.
        /// </summary>
        /// <param name="tenant">Данные МС365 тенант.</param>
        public void SetTenant(Tenant tenant)
        {
            // Each setter has its own lock, so calls to different setters can run at once while
            // calls to the same setter are serialized.
            lock (this.tenantSync)
            {
                this.source.SetTenant(tenant);
            }
        }

        /// <summary>
        /// Вызвать такой же метод на <see cref="source"/> с синхронизацией.
        /// </summary>
        /// <param name="snapshotInfo">Данные МС365 снэпшота.</param>
        public void SetSnapshotInfo(SnapshotInfo snapshotInfo)
        {
            lock (this.snapshotSync)
            {
                this.source.SetSnapshotInfo(snapshotInfo);
            }
        }

        /// <summary>
        /// Вызвать такой же метод на <see cref="source"/> с синхронизацией.
        /// </summary>
        public void SetCommonMetrics(CommonMetrics commonMetrics)
        {
            lock (this.commonMetricsSync)
            {
                this.source.SetCommonMetrics(commonMetrics);
            }
        }

        /// <summary>
        /// Dispose is idempotent: repeated or concurrent calls dispose the source at most once.
        /// </summary>
        public void Dispose()
        {
            // Fast path that skips the lock once disposal is done.
            if (this.isDisposed)
            {
                return;
            }

            lock (this.disposeSync)
            {
                // Checked again under the lock because another thread may have finished disposing
                // between the first check and acquiring it.
                if (this.isDisposed)
                {
                    return;
                }

                // The flag is set only after the source disposes without throwing, so a failed
                // dispose can be retried.
                this.source.Dispose();
                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Декорировать потребителя потребтелем безопасным для использования в разных потоках.
        /// Оригинальный потребитель, который будет декорирован.
        /// </summary>
        /// <typeparam name="T">Тип, который обрабатывает потребитель.<typeparamref name="T"/>.</typeparam>
        /// <param name="consumer">Декорированный потребитель.</param>
        private IDisposableConsumer<T> ThreadSafty<T>(IDisposableConsumer<T> consumer) =>
            new DisposableConsumerThreadSafeDecorator<T>(consumer);
    }
}
