/*
 * Records container-level errors and warnings in an event writer, then passes each one on to a
 * wrapped status registrator. Every Add call resolves the container name from the operation key
 * through the name provider, runs the message through the converter and writes it. Only when the
 * writer returns true is the same error or warning handed to the inner registrator, whose result
 * becomes the return value. Start and finish notifications go straight to the inner registrator
 * without touching the writer.
 */
using System;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.Common.Sit.Status;

namespace Ellavan.Common.Sit.Status.EventViewer
{
    internal class ContainerEventViewerRegistratorWithStatus : IStatusRegistrator
    {
        private readonly ISitEventWriter _eventWriter;
        private readonly IStatusRegistrator _registrator;
        private readonly ContainerOperationKey _cKey;
        private readonly IConverter<string, string> _converter;
        /// <summary>
        /// Maps the operation's ContainerKey to the name passed to the writer; it is queried again
        /// on every Add call, so nothing is cached here.
        /// </summary>
        private readonly IProvider<ContainerKey, string> _containerNameProvider; 

        public ContainerEventViewerRegistratorWithStatus(ISitEventWriter eventWriter, IStatusRegistrator registrator, ContainerOperationKey cKey, IConverter<string, string> converter, IProvider<ContainerKey, string> containerNameProvider)
        {
            // All five dependencies are required, so a null argument fails at construction with
            // ArgumentNullException instead of surfacing later inside an Add call.
            _eventWriter = eventWriter ?? throw new ArgumentNullException(nameof(eventWriter));
            _registrator = registrator ?? throw new ArgumentNullException(nameof(registrator));
            _cKey = cKey ?? throw new ArgumentNullException(nameof(cKey));
            _converter = converter ?? throw new ArgumentNullException(nameof(converter));
            _containerNameProvider = containerNameProvider ?? throw new ArgumentNullException(nameof(containerNameProvider));
        }

        public void NotifyOperationStarted()
        {
            _registrator.NotifyOperationStarted();
        }
        public bool AddError(Exception err)
        {
            // The writer's result gates the inner registrator: a false write returns false and the
            // inner registrator never sees the error. The writer gets only err.Message, while the
            // inner registrator receives the whole exception.
            if (_eventWriter.AddContainerError(_containerNameProvider.Get(_cKey.ContainerKey), _converter.Convert(err.Message)))
                return _registrator.AddError(err);
            return false;
        }
        public bool AddError(string err)
        {
            if (_eventWriter.AddContainerError(_containerNameProvider.Get(_cKey.ContainerKey), _converter.Convert(err)))
                return _registrator.AddError(err);
            return false;
        }

        public bool AddWarning(Exception warn)
        {
            // Warnings follow the same gate as errors, using AddContainerWarning and the inner
            // AddWarning.
            if (_eventWriter.AddContainerWarning(_containerNameProvider.Get(_cKey.ContainerKey), _converter.Convert(warn.Message)))
                return _registrator.AddWarning(warn);
            return false;
        }
        public bool AddWarning(string warn)
        {
            if (_eventWriter.AddContainerWarning(_containerNameProvider.Get(_cKey.ContainerKey), _converter.Convert(warn)))
                return _registrator.AddWarning(warn);
            return false;
        }
        public void NotifyOperationFinished()
        {
            _registrator.NotifyOperationFinished();
        }
    }
}
