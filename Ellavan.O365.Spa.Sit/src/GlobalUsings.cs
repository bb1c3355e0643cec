// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the types this
// assembly reaches through Ellavan.Spa.Common and its sub-namespaces stand in 055 under these
// namespaces, with the same names and arity (as in 120, 141, 143 and 147).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.Converter;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using Ellavan.Common.Sit.Provider;
global using Ellavan.Common.Sit.Impersonation;
global using Throw = Ellavan.Common.Sit.Throw;
global using ReflectionLogger = Ellavan.Common.Sit.ReflectionLogger;
// The task bases of 143 take System.Threading's token (as in 147).
global using CancellationToken = System.Threading.CancellationToken;
// The providers the files import from Ellavan.Spa.Common.ContextProvider / .Provider
// (IContextProvider, IRefreshableProvider) stand in Ellavan.Spa.Common's root namespace.
global using Ellavan.Spa.Common;
// The snapshot entities name Ellavan.Spa.Common.CsvHelper; the obsolete ones import the Meissa
// namespace, whose CsvHelper (same format) would clash with it under the global using above.
global using CsvHelper = Ellavan.Spa.Common.CsvHelper;
// The request factories name the application modes CaModes (CommonAppMode of Collect.Configuration).
global using CaModes = Ellavan.O365.Spa.Sit.Collect.Configuration.CommonAppMode;
// TenantCollector names the same modes ConnectMode.
global using ConnectMode = Ellavan.O365.Spa.Sit.Collect.Configuration.CommonAppMode;
