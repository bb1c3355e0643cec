// Ellavan.Spa.Common.* is a fork of Ellavan.Common.Sit.*: the types this
// assembly reaches through its parent namespace Ellavan.Spa.Common stand in 055 under these
// namespaces, with the same names and arity (as in 141).
global using Ellavan.Common.Sit.LockPolicy;
global using Ellavan.Common.Sit.CreationPolicy;
global using Ellavan.Common.Sit.Converter;
global using Ellavan.Common.Sit.Consumer;
global using Ellavan.Common.Sit.Storage;
global using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
global using Throw = Ellavan.Common.Sit.Throw;
// IProvider<> and the reflection logger (with its MaskValue attribute) stand in 055 as well.
global using Ellavan.Common.Sit.Provider;
global using static Ellavan.Common.Sit.ReflectionLogger;
global using ReflectionLogger = Ellavan.Common.Sit.ReflectionLogger;
// Ellavan.Spa.Common's clock (IDateTimeProvider) stands in 055 as IDateTime (Now, UtcNow).
global using IDateTimeProvider = Ellavan.Common.Sit.Time.IDateTime;
// Two types of these names stand in the namespaces this assembly imports; these are the ones meant
// (as 120's IBackgroundTaskManager and 170 take them): the O365 managed-object node, which 170 hands
// in, and 141's Running/Completed status of the default data collection task.
global using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;
global using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;
// The clock that 120's ConfigurationSynchronizer and SharePointEventStorageManager take: 055's.
global using SystemDateTime = Ellavan.Common.Sit.Time.SystemDateTime;
