/*
 * Starts AIC synchronization on a background worker. Upload reads the queue interval from the
 * settings and hands the worker three things: a task that calls Synchronize, that interval and a
 * controller. Dispose disposes the worker if one was started.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.Utilities;
using Ellavan.Common.Services;

namespace Ellavan.ADA.AicIntegration
{
    public class AicUploader : IDisposable
    {
        private BackgroundWorker worker;
        private IWorkerController controller;
        private readonly IAicSettingsReader settingsReader;
        private readonly AicSynchronization aicSynchronization;

        public AicUploader()
        {
            Controller = new AicUploaderWorkerController();
            settingsReader = new AicSettingsReader();
            aicSynchronization = new AicSynchronization(SettingsReader);
        }

        private BackgroundWorker Worker
        {
            get => worker;
            set => worker = value;
        }

        private IWorkerController Controller
        {
            get => controller;
            set => controller = value;
        }

        private IAicSettingsReader SettingsReader => settingsReader;

        private AicSynchronization AicSynchronization => aicSynchronization;

        public void Upload()
        {
            StartUpload();
        }

        private void StartUpload()
        {
            var settingsDataModel = GetSettings();
            // Exceptions from Synchronize are caught and traced inside the task, so they do not
            // propagate out of it.
            Worker = new BackgroundWorker(() =>
            {
                try
                {
                    AicSynchronization.Synchronize();
                }
                catch (Exception e)
                {
                    Trace.TraceError("AIC/Aud+ synchronization failed: " + e.ToString());
                }
            }, TimeSpan.FromSeconds(settingsDataModel.UploadQueueInterval), Controller);

            Worker.WaitingStart();
        }

        private AicIntegrationSettings GetSettings()
        {
            return SettingsReader.ReadSettings();
        }

        public void Dispose()
        {
            Worker?.Dispose();
        }
    }
}
