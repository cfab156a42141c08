/*
 * Shows the scene's questions and lets the player toggle answers. Questions are loaded on
 * appearing and reloaded on the main thread at each QuestionsChangedEvent, until OnDisappearing
 * unsubscribes. ToggleAnswerCommand forwards the answer's question id and answer id to the game
 * service. Questions is only replaced by these loads, so a toggle appears on screen once a reload
 * runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Prism.Commands;
using Prism.Events;
using PropertyChanged;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Xamarin.Forms;
using IExceptionTracker = Tormenex.Mobile.Forms.Services.ExceptionTracker.IExceptionTracker;

namespace Tormenex.Mobile.Forms.ViewModels
{
    [AddINotifyPropertyChangedInterface]
	public class QuestionsScreenViewModel : IGameSceneScreenViewModel, INotifyPropertyChanged
    {
        #region fields

        private readonly IGameService _gameService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IExceptionTracker _exceptionTracker;

        #endregion

        #region properties

		public List<SceneQuestion> Questions { get; set; }
        /// <summary>
        /// The binding must pass the SceneAnswer itself, because both its QuestionId and its Id are
        /// sent.
        /// </summary>
        public DelegateCommand<SceneAnswer> ToggleAnswerCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region .ctors

        public QuestionsScreenViewModel(
            IGameService gameService,
            IEventAggregator eventAggregator,
            IExceptionTracker exceptionTracker)
            : base()
        {
            _gameService = gameService;
            _eventAggregator = eventAggregator;
            _exceptionTracker = exceptionTracker;
            ToggleAnswerCommand = new DelegateCommand<SceneAnswer>(ToggleAnswer);
        }

        #endregion

        #region destructors

        #endregion

        #region methods

        public async void OnAppearing()
        {
            try
            {
                // The subscription is made before the load, so a change published during
                // GetQuestions still triggers a reload.
                _eventAggregator.GetEvent<QuestionsChangedEvent>().Subscribe(_gameService_QuestionsChanged);
				Questions = await _gameService.GetQuestions();
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        public void OnDisappearing()
        {
            try
            {
                // The same method is passed as in OnAppearing, so Prism can match and remove the
                // subscription.
                _eventAggregator.GetEvent<QuestionsChangedEvent>().Unsubscribe(_gameService_QuestionsChanged);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        private void _gameService_QuestionsChanged()
        {
            // The event may be published off the UI thread, and Questions is bound to the view.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Questions = await _gameService.GetQuestions();
                }
                catch (Exception ex)
                {
                    _exceptionTracker.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// A null parameter throws when its properties are read, and that error goes to the
        /// tracker; no toggle is sent.
        /// </summary>
        private async void ToggleAnswer(SceneAnswer sceneAnswer)
        {
            try
            {
				await _gameService.ToggleAnswer(sceneAnswer.QuestionId, sceneAnswer.Id);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        #endregion
    }
}
