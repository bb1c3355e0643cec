// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the types this
// assembly reaches through Ellavan.Spa.Common and its sub-namespaces stand in 055 under these
// namespaces, with the same names and arity (as in 141, 143 and 120). The empty namespaces its
// using lines name are declared in src/ImportedNamespaces.cs.
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.Converter;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using Ellavan.Common.Sit.Provider;
global using Ellavan.Common.Sit.Impersonation;
global using Throw = Ellavan.Common.Sit.Throw;
global using ReflectionLogger = Ellavan.Common.Sit.ReflectionLogger;
// The task bases of 143 (FullTask, NoReportTask) take System.Threading's token; the Spa token the
// files name (Ellavan.Spa.Common.CancellationToken) has the same members (None,
// IsCancellationRequested, WaitHandle, ThrowIfCancellationRequested).
global using CancellationToken = System.Threading.CancellationToken;
