/*
 * Cloneable detail whose DetailType reports which ScDetailsTypes kind it is.
 */
using System;

namespace SCMLib.DatabaseManagement
{
    public interface IScDetail : ICloneable
    {
        ScDetailsTypes DetailType { get; }
    }
}
