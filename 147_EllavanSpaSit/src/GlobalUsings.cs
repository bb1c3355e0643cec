// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.* (see ../shared/PLAN.md): the types this
// assembly reaches through Ellavan.Spa.Common and its sub-namespaces stand in 055 under these
// namespaces, with the same names and arity (as in 143, 141 and 120). The empty Spa.Common
// namespaces its using lines name are declared in 143 (src/LostNamespaces.cs).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.CreationPolicyBinder;
global using Ellavan.Common.Sit.Converter;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using Ellavan.Common.Sit.Provider;
global using Ellavan.Common.Sit.Impersonation;
global using Ellavan.Common.Sit.Cancellation;
global using Throw = Ellavan.Common.Sit.Throw;
