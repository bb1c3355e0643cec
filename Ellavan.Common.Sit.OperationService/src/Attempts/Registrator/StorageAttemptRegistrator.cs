/*
 * Keeps one current attempt in an IStorage<Attempt> and moves it through its life: the Set methods
 * save a newly scheduled attempt, Start moves a Scheduled attempt to InProgress, and the finishing
 * methods close it with an OperationResult. Each step loads the stored attempt and has its
 * concrete type (forced, retry or schedule) build the next attempt, stamped with the current UTC
 * time where needed. It then saves that result back. Calls made in the wrong state, or with
 * nothing stored, throw InvalidOperationException and save nothing.
 */
namespace Ellavan.Common.Sit.OperationService.Attempts.Registrator
{
    using System;

    using Ellavan.Common.Sit.OperationService.Configuration.Retry;
    using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
    using Ellavan.Common.Sit.Storage;
    using Ellavan.Common.Sit.Time;

    internal class StorageAttemptRegistrator : IAttemptRegistrator
    {
        private IStorage<Attempt> attemptStorage;
        private readonly IDateTime dateTime;
        public StorageAttemptRegistrator(IStorage<Attempt> attemptStorage, IDateTime dateTime)
        {
            this.attemptStorage = attemptStorage ?? throw new ArgumentNullException("attemptStorage");
            // A missing clock falls back to the system clock, while a missing storage throws.
            this.dateTime = (dateTime) ?? SystemDateTime.Instance;
        }
        public void Reset()
        {
            // Saving null clears the current attempt, so Start and every finishing call throw "Has
            // not been started" until one of the Set methods runs again.
            this.attemptStorage.Save(null);
        }
        public void SetForced(DateTime expectedStart)
        {
             this.attemptStorage.Save(ForcedAttempt.Schedule(expectedStart, this.attemptStorage.Load()));
        }
        public void SetRetry(DateTime expectedStart, RetryOptions retryOptions)
        {
            // The stored attempt must exist, because RetryAttempt.Schedule throws when it is null;
            // the retry count and previous schedule attempt are taken from it.
            this.attemptStorage.Save(RetryAttempt.Schedule(expectedStart, this.attemptStorage.Load(), retryOptions));
        }
        public void SetScheduled(DateTime expectedStart, ScheduleOptions schOpt)
        {
            // Only the schedule options and start time are used here, and the stored attempt is
            // not read.
            this.attemptStorage.Save(ScheduleAttempt.Schedule(expectedStart, schOpt, null));
        }
        public void Start()
        {
            var attemptBefore = this.attemptStorage.Load();
            // A null attempt passes this check and reaches case null below, which throws; any
            // other attempt must be Scheduled, so calling Start twice throws.
            if (attemptBefore != null && attemptBefore.State != AttemptState.Scheduled)
            {
                this.ProcessAttemptStateNotSupported(attemptBefore.State, string.Format("{0}", AttemptState.Scheduled));
                return;
            }
            // Each concrete type builds its own started copy; types not listed here throw instead
            // of being saved unchanged.
            switch (attemptBefore)
            {
                case null: { ProcessAttemptNotFound(); break; }
                case ForcedAttempt forcedAttempt: { this.attemptStorage.Save(forcedAttempt.Start(this.dateTime.UtcNow)); break; }
                case RetryAttempt retryAttempt: { this.attemptStorage.Save(retryAttempt.Start(this.dateTime.UtcNow)); break; }
                case ScheduleAttempt scheduleAttempt: { this.attemptStorage.Save(scheduleAttempt.Start(this.dateTime.UtcNow)); break; }
                default: { ProcessAttemptTypeNotSupported(attemptBefore.GetType()); break; }
            }
        }
        public void FinishSuccessfully()
        {
            this.FinishAttempt(OperationResult.Succeeded);
        }
        public void Cancel()
        {
            this.FinishAttempt(OperationResult.Cancelled);
        }
        public void Abort()
        {
            this.FinishAttempt(OperationResult.Aborted);
        }
        public void Reschedule()
        {
            this.FinishAttempt(OperationResult.Rescheduled);
        }
        public void Fail()
        {
            this.FinishAttempt(OperationResult.Failed); 
        }
        public void DropAsUnknown()
        {
            this.FinishAttempt(OperationResult.Unknown);
        }

        public Attempt GetLastAttempt()
        {
            return this.attemptStorage.Load();
        }
        private void FinishAttempt(OperationResult result)
        {
            var attemptBefore = this.attemptStorage.Load();
            switch (attemptBefore)
            {
                case null: { ProcessAttemptNotFound(); break; }
                default: 
                {
                    // Succeeded, Cancelled, Aborted, Rescheduled and Failed need an InProgress
                    // attempt; Unknown is checked separately below.
                    if (result != OperationResult.Unknown && attemptBefore.State != AttemptState.InProgress )
                    {
                        this.ProcessAttemptStateNotSupported(attemptBefore.State, string.Format("{0}", AttemptState.InProgress));
                        break;
                    }

                    // Unknown may also close an attempt that never started. For example,
                    // DropAsUnknown on a Scheduled attempt saves what its Finish returns with
                    // result Unknown, while on a Finished attempt it throws.
                    if (result == OperationResult.Unknown && attemptBefore.State != AttemptState.Scheduled && attemptBefore.State != AttemptState.InProgress)
                    {
                        this.ProcessAttemptStateNotSupported(attemptBefore.State, string.Format("{0}, {1}", AttemptState.Scheduled, AttemptState.InProgress));
                        break;
                    }

                    switch (attemptBefore)
                    {
                        case ForcedAttempt forcedAttempt: { this.attemptStorage.Save(forcedAttempt.Finish(result, this.dateTime.UtcNow)); break; }
                        case RetryAttempt retryAttempt: { this.attemptStorage.Save(retryAttempt.Finish(result, this.dateTime.UtcNow)); break; }
                        case ScheduleAttempt scheduleAttempt: { this.attemptStorage.Save(scheduleAttempt.Finish(result, this.dateTime.UtcNow)); break; }
                        default: { ProcessAttemptTypeNotSupported(attemptBefore.GetType()); break; }
                    }
                    break;
                }
            }
            
        }

        private void ProcessAttemptNotFound()
        {
            throw new InvalidOperationException("Has not been started");
        }

        /// <summary>
        /// Always throws; the second argument lists the states that would have been accepted, and
        /// the first is the state actually found.
        /// </summary>
        private void ProcessAttemptStateNotSupported(AttemptState state, string currentState)
        {
            throw new InvalidOperationException(string.Format("Operation in {0} state can not be processed. Current operation state must be: {1}", state, currentState));
        }

        private void ProcessAttemptTypeNotSupported(Type attemptType)
        {
            throw new InvalidOperationException("Attempt type " + attemptType.FullName + " is not supported");
        }
    }
}
