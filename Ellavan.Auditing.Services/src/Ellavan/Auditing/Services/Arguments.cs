/*
 * Parses command-line arguments into a required container GUID, an optional scope item GUID and an
 * optional error file name. Missing trailing arguments leave their properties at their defaults.
 */
using System;
using Ellavan.Common;
using Ellavan.Common.Services;

namespace Ellavan.Auditing.Services
{
    public class Arguments
    {
        public Guid ContainerId { get; set; }

        public Guid ScopeItemId { get; set; }
        
        public string ErrorFileName { get; set; }


        /// <summary>
        /// Returns false for an empty array or a first argument that is not a GUID. Arguments after
        /// the third are ignored.
        /// </summary>
        public static bool TryParse(string[] args, out Arguments arguments)
        {
            arguments = null;
            if(args.Length < 1)
                return false;

            Guid containerId;
            if(!GuidServices.TryParse(args[0], out containerId))
                return false;

            arguments = new Arguments {ContainerId = containerId};
            if(args.Length > 1)
            {
                Guid scopeItemId;
                // If this check fails, the method returns false, but arguments still holds the
                // object already built with ContainerId set.
                if (!GuidServices.TryParse(args[1], out scopeItemId))
                    return false;
                arguments.ScopeItemId = scopeItemId;
            }
            if(args.Length > 2)
            {
                arguments.ErrorFileName = args[2];                
            }
            return true;
        }
    }
}
