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

        public async void GameService_LogChanged()
        {
            try
            {
                await _gameLogicWebSocketModule.BroadcastMessage(new
                {
                    o = "LogChanged",
                    d = await _gameService.GetLogEntries()
                });
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        public async void GameService_QuestionsChanged()
        {
            try
            {
                await _gameLogicWebSocketModule.BroadcastMessage(new
                {
                    o = "QuestionsChanged",
                    d = await _gameService.GetQuestions()
                });
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }
    }
}
