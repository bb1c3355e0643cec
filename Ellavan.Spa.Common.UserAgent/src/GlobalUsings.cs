// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the argument guards
// this assembly reaches through Ellavan.Spa.Common stand in 055 (as in 141).
global using Throw = Ellavan.Common.Sit.Throw;
