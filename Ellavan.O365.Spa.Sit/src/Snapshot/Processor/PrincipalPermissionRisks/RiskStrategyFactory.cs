/*
 * Builds RiskAlgorithm instances exposed as IRiskIndexer, handing each one the reader, writer and
 * expert factories and the two flags captured at construction. Logger is an optional property set
 * after construction; Create copies its current value into each new algorithm.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks 
{
    using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
    using Ellavan.O365.Spa.Sit.Snapshot.Reader;
    using Ellavan.O365.Spa.Sit.Snapshot.Writer;
    using Ellavan.Spa.Common;
    using global::Common.Logging;

    /// <summary>
    /// Strategy factory for creation of RiskEngine.
    /// </summary>
    internal class RiskStrategyFactory : ICreationPolicy<IRiskIndexer>
    {
        #region Private Fields

        /// <summary>
        /// These factories, not reader or writer instances, are passed unchanged to every
        /// RiskAlgorithm this factory creates.
        /// </summary>
        private readonly ICreationPolicy<ISnapshotReader> snapshotReaderFactory;
        private readonly ICreationPolicy<ISnapshotWriter> snapshotWriterFactory;
        private readonly IContextCreationPolicy<IRiskExpertFactory, ISnapshotReader> riskExpertFactory;

        /// <summary>
        /// The flags are fixed at construction, so every created algorithm receives the same
        /// values.
        /// </summary>
        private readonly bool ownershipRiskTrackChanges;
        private readonly bool writeFragments;

        #endregion

        #region Public Constructors

        public RiskStrategyFactory(
            ICreationPolicy<ISnapshotReader> snapshotReaderFactory,
            ICreationPolicy<ISnapshotWriter> snapshotWriterFactory,
            IContextCreationPolicy<IRiskExpertFactory, ISnapshotReader> riskExpertFactory,
            bool ownershipRiskTrackChanges,
            bool writeFragments)
        {
            this.snapshotReaderFactory = snapshotReaderFactory;
            this.snapshotWriterFactory = snapshotWriterFactory;
            this.ownershipRiskTrackChanges = ownershipRiskTrackChanges;
            this.writeFragments = writeFragments;
            this.riskExpertFactory = riskExpertFactory;
        }

        #endregion

        #region Implementation of ICreationPolicy

        /// <summary>
        /// Creates new instance of RiskEngine.
        /// </summary>
        /// <returns>New instance of RiskEngine</returns>
        public IRiskIndexer Create()
        {
            // A new algorithm is built on each call; instances share only the factories and flags
            // held here.
            var retVal = new RiskAlgorithm(
                snapshotReaderFactory,
                snapshotWriterFactory,
                riskExpertFactory,
                ownershipRiskTrackChanges,
                writeFragments);

            // When Logger is null, the algorithm's Logger keeps whatever its own constructor set.
            // Assigning Logger later affects only algorithms created afterwards.
            if (Logger != null)
            {
                retVal.Logger = Logger;
            }

            return retVal;
        }


        /// <summary>
        /// provides <see cref="ILog"/> of this processor instance context
        /// </summary>
        public ILog Logger { get; set; }

        #endregion
    }
}
