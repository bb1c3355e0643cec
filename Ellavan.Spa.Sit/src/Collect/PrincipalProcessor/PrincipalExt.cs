/*
 * Pairs a PrincipalInfo with an integer Id and holds no logic.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor {

    internal class PrincipalExt {

        public PrincipalInfo Info {
            get;
            set;
        }

        public int Id {
            get;
            set;
        }
    }
}
