namespace Ellavan.O365.MailboxAuditLog
{
    /// <summary>
    /// Notification interface. Provides notifications about the enumeration action proccess
    /// </summary>
    public abstract class EnumeratorOperation<T>
    {
        /// <summary>
        /// This method will be invoked repeatedly for each <see cref="PSMailbox"/>
        /// related to the processing command result
        /// </summary>
        public abstract void EnumerationAction(T mailbox);

        /// <summary>
        /// Performs prepare actions before enumeration
        /// </summary>
        public virtual void BeforeEnumerationAction()
        {
            //Implement prepare actions in inherited classes if any.
        }

        /// <summary>
        /// Performs final actions after enumeration is finished
        /// </summary>
        public virtual void AfterEnumerationAction()
        {
            //Implement final actions in inherited classes if any.
        }

        /// <summary>
        /// Performs actions in case of error generated during enumeration
        /// </summary>
        public virtual void ErrorEnumerationAction()
        {
            //Implement actions in case of enumeration error
        }
    }
}
