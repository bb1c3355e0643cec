// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the cancellation
// token this assembly takes stands in 055 under Ellavan.Common.Sit.Cancellation (as in 119).
global using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
