// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the lock policy
// this assembly reaches through Ellavan.Spa.Common stands in 055 (as in 120 and 141).
global using Ellavan.Common.Sit.LockPolicy;
global using Throw = Ellavan.Common.Sit.Throw;
