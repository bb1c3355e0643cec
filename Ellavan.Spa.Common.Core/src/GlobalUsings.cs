// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the types this
// assembly reaches through its parent namespace Ellavan.Spa.Common stand in 055 under these
// namespaces, with the same names and arity.
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.Converter;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
global using Throw = Ellavan.Common.Sit.Throw;
