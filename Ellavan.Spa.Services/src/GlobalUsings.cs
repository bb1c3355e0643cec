// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the types this
// assembly reaches through Ellavan.Spa.Common and its sub-namespaces stand in 055 under these
// namespaces, with the same names and arity (as in 141, 143 and 147).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using Ellavan.Common.Sit.Provider;
global using Ellavan.Common.Sit.Impersonation;
global using Ellavan.Common.Sit.Cancellation;
global using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
global using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;
// The SharePoint-side keys (SiteKey, WebSiteKey) and principals (SharePointGroup) that the files
// name with only Ellavan.SharePoint.Audit.Services.Interfaces imported stand in its StateInTime
// sub-namespaces.
global using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
global using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
// The collect task's state: the files name it under Ellavan.Spa.Services.Interfaces.StateInTime; it
// stands in Ellavan.Spa.Services.Interfaces.
global using InstanceTaskStates = Ellavan.Spa.Services.Interfaces.InstanceTaskStates;
