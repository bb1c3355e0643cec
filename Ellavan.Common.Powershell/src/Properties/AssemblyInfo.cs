using System.Runtime.CompilerServices;

// BlockingQueue<T> (internal) is built in this assembly only; ProducerConsumer in Ellavan.Common.Services
// uses this copy.
[assembly: InternalsVisibleTo("Ellavan.Common.Services")]
