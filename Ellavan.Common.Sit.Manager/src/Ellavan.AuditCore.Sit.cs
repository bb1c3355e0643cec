namespace Ellavan.Common.Sit.Manager
{
    using Ellavan.Common.Sit;
    using Ellavan.Common.Sit.Configuration;
    using Ellavan.Common.Sit.Status.Calculator;
    using Ellavan.Common.Sit.Cancellation;
    using System;
    using Ellavan.Common.Sit.Service;
    
    /// <summary>
    /// Provides access to main Services products.
    /// </summary>
    public class SitServiceProducts
    {
        
        /// <summary>
        /// The three references are assigned once in the constructor and never reassigned, so
        /// callers always receive the same instances.
        /// </summary>
        private readonly IService service;
        
        private readonly IStatusCalculator statusCalculator;
        
        private readonly ICancellationTokenSource cancellationTokenSource;
        
        /// <summary>
        /// Each argument is checked before it is stored, so a null in any position throws
        /// ArgumentNullException and no partially built instance is returned.
        /// </summary>
        public SitServiceProducts(IService service, IStatusCalculator statusCalculator, ICancellationTokenSource cancellationTokenSource)
        {
            if ((service == null))
            {
                throw new ArgumentNullException(j.kd(-964573339));
            }
            this.service = service;
            if ((statusCalculator == null))
            {
                throw new ArgumentNullException(j.kd(-964573314));
            }
            this.statusCalculator = statusCalculator;
            if ((cancellationTokenSource == null))
            {
                throw new ArgumentNullException(j.kd(-964573365));
            }
            this.cancellationTokenSource = cancellationTokenSource;
        }
        
        /// <summary>
        /// Gets product exposed by IService interface, that implements control over the Services functionality.
        /// </summary>
        public IService Service
        {
            get
            {
                return this.service;
            }
        }
        
        /// <summary>
        /// Gets product exposed by IStatusCalculator interface, that implements control over the statuses of the data Snapshots.
        /// </summary>
        public IStatusCalculator StatusCalculator
        {
            get
            {
                return this.statusCalculator;
            }
        }
        
        /// <summary>
        /// Gets product exposed by ICancellationTokenSource interface, that must be used to cancel requested Service operations.
        /// </summary>
        public ICancellationTokenSource CancellationTokenSource
        {
            get
            {
                return this.cancellationTokenSource;
            }
        }
    }
}
