/*
 * Runs one investigation-package installation at a time. Execute first awaits Abort, which cancels
 * the previous run's token and waits for that run to end while swallowing its errors. It then
 * starts a new install with a fresh token and broadcasts each progress report to the web-socket
 * clients as an object whose o names the event and whose d carries the progress. Errors from the
 * current install reach the caller of Execute.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tormenex.Mobile.Forms.Services.EmbedIO.WebApi;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Xamarin.Essentials;

namespace Tormenex.Mobile.Forms.Services.EmbedIO.Tasks
{
    public class InstallInvestigationPackageTask
    {
        /// <summary>
        /// Holds the last started install even after it has finished, so that Abort can await it;
        /// awaiting a completed task returns at once.
        /// </summary>
        private Task _task;
        private CancellationTokenSource _cts;

        private readonly InvestigationDataStore.InvestigationDataStore _investigationDataStore;
        private readonly GameLogicWebSocketModule _gameLogicWebSocketModule;
        
        public InstallInvestigationPackageTask(InvestigationDataStore.InvestigationDataStore investigationDataStore,
            GameLogicWebSocketModule gameLogicWebSocketModule)
        {
            _investigationDataStore = investigationDataStore;
            _gameLogicWebSocketModule = gameLogicWebSocketModule;
        }

        public async Task Execute(Guid id)
        {
            // Awaiting Abort first keeps two installs from running against the data store at the
            // same time.
            await Abort().ConfigureAwait(false);
            _cts = new CancellationTokenSource();
            _task = _investigationDataStore.InstallInvestigationPackage(id, progress => _gameLogicWebSocketModule.BroadcastMessage(new
            {
                o = "InvestigationPackageInstallationProgress",
                d = progress
            }), _cts.Token);
            await _task;
        }

        public async Task Abort()
        {
            if (_cts != null)
            {
                // Cancel signals the running install before Dispose, so the old token has been
                // cancelled before the field is cleared for the next run.
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }

            if (_task != null)
            {
                try
                {
                    // Any exception here, including the expected cancellation, is discarded so
                    // that Abort itself never fails.
                    await _task;
                }
                catch
                {
                }
                _task = null;
            }
        }
    }
}
