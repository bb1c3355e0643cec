using System;

namespace Ellavan.NOMBA
{
    [Serializable]
    public enum OperationSingularType
    {
        /// <summary>
        /// Type is undefined
        /// </summary>
        NotDefined = 0,

        /// <summary>
        /// Copy operation
        /// </summary>
        Copy = 1,

        /// <summary>
        /// Move
        /// </summary>
        Move = 2,

    }
}
