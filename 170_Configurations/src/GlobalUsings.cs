// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.* (see ../shared/PLAN.md): the lock and
// creation policies this host names stand in 055 under these namespaces (as in 126).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using System.Collections.Concurrent;
