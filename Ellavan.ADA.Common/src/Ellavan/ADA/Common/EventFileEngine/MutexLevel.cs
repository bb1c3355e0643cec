/*
 * Two mutex scopes with fixed values: Global is 0 and Local is 1.
 */
namespace Ellavan.ADA.Common.EventFileEngine
{
    public enum MutexLevel
    {
        Global = 0,
        Local = 1
    }
}
