// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the types this
// assembly reaches through Ellavan.Spa.Common and its sub-namespaces stand in 055 under these
// namespaces, with the same names and arity (as in 141 and 120).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.CreationPolicyBinder;
global using Ellavan.Common.Sit.Converter;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using Ellavan.Common.Sit.Provider;
global using Ellavan.Common.Sit.Impersonation;
global using Throw = Ellavan.Common.Sit.Throw;
// The reflection logger's MaskValue attribute stands in 055's ReflectionLogger (as in 120).
global using static Ellavan.Common.Sit.ReflectionLogger;
// Ellavan.Common.AzureApiHelper.Common.Services.Threading (imported by SingleInstance) is a copy of
// 054's Ellavan.Common.Services.Threading: its SynchronizationHelper is reached there.
global using SynchronizationHelper = Ellavan.Common.Services.Threading.SynchronizationHelper;
global using ReflectionLogger = Ellavan.Common.Sit.ReflectionLogger;
