/*
 * Relays game changes to the web app. Each public handler reads fresh data from IGameService and
 * broadcasts it through the shared GameLogicWebSocketModule, under a name that tells the client
 * what changed. A failure of either the read or the send goes to the exception tracker instead of
 * propagating.
 */
using System;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;

namespace Tormenex.Mobile.Forms.Services.EmbedIO.Tasks
{
    /// <summary>
    /// Pushes the game's current log entries and questions to the web app over the web socket.
    /// </summary>
    public class StartSceneTask
    {
        private readonly IGameService _gameService;
        private readonly GameLogicWebSocketModule _gameLogicWebSocketModule;
        private readonly IExceptionTracker _exceptionTracker;

        public StartSceneTask(IGameService gameService,
            GameLogicWebSocketModule gameLogicWebSocketModule,
            IExceptionTracker exceptionTracker)
        {
            _gameService = gameService;
            _gameLogicWebSocketModule = gameLogicWebSocketModule;
            _exceptionTracker = exceptionTracker;
        }

        /// <summary>
        /// This is async void, so a caller cannot await it or see its errors, and Broadcast's catch
        /// keeps exceptions from escaping.
        /// </summary>
        public async void GameService_LogChanged()
        {
            await Broadcast("LogChanged", async () => await _gameService.GetLogEntries());
        }

        public async void GameService_QuestionsChanged()
        {
            await Broadcast("QuestionsChanged", async () => await _gameService.GetQuestions());
        }

        // Sends { o, d } as InstallInvestigationPackageTask does; a failure is only tracked.
        private async Task Broadcast(string name, Func<Task<object>> read)
        {
            // The read runs inside the try, so a failing GetLogEntries or GetQuestions is tracked
            // just like a failed send.
            try
            {
                await _gameLogicWebSocketModule.BroadcastMessage(new
                {
                    o = name,
                    d = await read()
                });
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }
    }
}
