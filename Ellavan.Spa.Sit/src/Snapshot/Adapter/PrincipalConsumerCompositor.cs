/*
 * Routes collected principals to one of two snapshot consumers. Principals with a positive
 * TransitId become TransitPrincipal records, and all others become Principal records. The private
 * constructor creates both converters. The public constructor chains to it, then validates and
 * stores the two target consumers. This class never disposes those consumers.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Sit.Collect.Consumer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Sit.Snapshot.Adapter.Converter;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
// (Ellavan.Spa.Sit.Core.BasicLogic: nothing of it is used here; a namespace Ellavan.Spa.Sit.Core would capture the relative Core.* names.)
using MPrincipal = Ellavan.Spa.Sit.Collect.PrincipalProcessor.MPrincipal;
using Constants = Ellavan.Spa.Sit.Snapshot.Adapter.MenuConstants.Constants;

namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
    internal class PrincipalConsumerCompositor: IPrincipalConsumer
    {
        #region Constructors

        public PrincipalConsumerCompositor(IDisposableConsumer<Principal> principalConsumer,
            IDisposableConsumer<TransitPrincipal> transitPrincipalConsumer):this()
        {
            this.principalConsumer = Throw.IfNullElseReturn(principalConsumer, Constants.PrincipalConsumerName);
            this.transitPrincipalConsumer = Throw.IfNullElseReturn(transitPrincipalConsumer, Constants.TransitPrincipalConsumerName);
        }

        private PrincipalConsumerCompositor()
        {
            principalConverter = new PrincipalConverter();
            transitPrincipalConverter = new TransitPrincipalConverter();
        }

        #endregion

        #region Public methods

        public void Put(MPrincipal item)
        {
            // Exactly one consumer receives each item. Example: TransitId 5 goes to the transit
            // consumer, while TransitId 0 or a negative id falls through to the regular principal
            // path.
            if (item.TransitId > 0)
            {
                this.transitPrincipalConsumer.Put(this.transitPrincipalConverter.Convert(item));
                return;
            }

            this.principalConsumer.Put(this.principalConverter.Convert(item));
        }

        /// <summary>
        /// Items are routed one at a time in input order, so a mixed sequence is split between both
        /// consumers; a null sequence throws from the foreach.
        /// </summary>
        public void Put(IEnumerable<MPrincipal> items)
        {
            foreach (MPrincipal item in items)
            {
                this.Put(item);
            }
        }

        #endregion

        #region Private fields

        private readonly IDisposableConsumer<Principal> principalConsumer;
        private readonly IDisposableConsumer<TransitPrincipal> transitPrincipalConsumer;

        private readonly IConverter<MPrincipal, Principal> principalConverter;
        private readonly IConverter<MPrincipal, TransitPrincipal> transitPrincipalConverter;

        #endregion
    }
}
