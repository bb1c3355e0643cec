// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the types this
// assembly reaches through Ellavan.Spa.Common and its sub-namespaces stand in 055 under these
// namespaces, with the same names and arity (as in 141, 143, 147 and 171).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using Ellavan.Common.Sit.Provider;
global using Ellavan.Common.Sit.Impersonation;
global using Ellavan.Common.Sit.Cancellation;
global using System.Collections.Concurrent;
global using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
global using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;
