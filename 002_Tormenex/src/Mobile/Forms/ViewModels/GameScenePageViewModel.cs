/*
 * Drives the in-scene page of an investigation game. It receives the investigation and scene
 * through navigation input, hands the scene data to the analysis screen, and shows the completion
 * percent and the remaining time. Five injected tab view models are switched by TabIndex: the
 * selected one is told it appears and the rest that they disappear. Initializing the page
 * registers dialog and timeout handlers on the game service, subscribes to progress events and
 * starts the multiplayer server; navigating away with investigation-detail input pauses the scene
 * and undoes most of this. Ending a scene asks for confirmation, may require a scanned exit code,
 * and returns to the investigation detail page.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.Multiplayer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class GameScenePageViewModel :
        INavigationAware,
        IInitializeAsync,
        INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter calls this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private InvestigationDto _investigation;
        /// <summary>
        /// Each setter in this class returns early when the value is unchanged, so PropertyChanged
        /// is raised only on a real change; object.Equals also copes with a null old value.
        /// </summary>
        public InvestigationDto Investigation
        {
            get { return _investigation; }
            set
            {
                if (object.Equals(_investigation, value))
                {
                    return;
                }

                _investigation = value;
                OnPropertyChanged();
            }
        }

        private InvestigationSceneJsonDto _sceneDefinition;
        public InvestigationSceneJsonDto SceneDefinition
        {
            get { return _sceneDefinition; }
            set
            {
                if (object.Equals(_sceneDefinition, value))
                {
                    return;
                }

                _sceneDefinition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Navigation payload read by InitializeAsync; Scene is not stored on this view model and
        /// only reaches AnalysisScreenViewModel.
        /// </summary>
        public class Input : NavigationData
        {
            public InvestigationDto Investigation { get; set; }
            public SceneListItem Scene { get; set; }
            public InvestigationSceneJsonDto SceneDefinition { get; set; }
        }

        /// <summary>
        /// -1 means no tab is selected; OnTabIndexChanged maps 0 to 4 to the inventory, log,
        /// analysis, people and questions screens.
        /// </summary>
        private int _tabIndex;
        public int TabIndex
        {
            get { return _tabIndex; }
            set
            {
                if (_tabIndex == value)
                {
                    return;
                }

                _tabIndex = value;
                // Screens are switched before PropertyChanged is raised, so bindings see the new
                // index only after the appearing and disappearing calls have run.
                OnTabIndexChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The five screen view model properties compare by reference; they are set in the
        /// constructor and are the instances OnTabIndexChanged and OnNavigatedFrom notify.
        /// </summary>
        private InventoryScreenViewModel _inventoryScreenViewModel;
        public InventoryScreenViewModel InventoryScreenViewModel
        {
            get { return _inventoryScreenViewModel; }
            set
            {
                if (_inventoryScreenViewModel == value)
                {
                    return;
                }

                _inventoryScreenViewModel = value;
                OnPropertyChanged();
            }
        }

        private LogScreenViewModel _logScreenViewModel;
        public LogScreenViewModel LogScreenViewModel
        {
            get { return _logScreenViewModel; }
            set
            {
                if (_logScreenViewModel == value)
                {
                    return;
                }

                _logScreenViewModel = value;
                OnPropertyChanged();
            }
        }

        private AnalysisScreenViewModel _analysisScreenViewModel;
        public AnalysisScreenViewModel AnalysisScreenViewModel
        {
            get { return _analysisScreenViewModel; }
            set
            {
                if (_analysisScreenViewModel == value)
                {
                    return;
                }

                _analysisScreenViewModel = value;
                OnPropertyChanged();
            }
        }

        private PeopleScreenViewModel _peopleScreenViewModel;
        public PeopleScreenViewModel PeopleScreenViewModel
        {
            get { return _peopleScreenViewModel; }
            set
            {
                if (_peopleScreenViewModel == value)
                {
                    return;
                }

                _peopleScreenViewModel = value;
                OnPropertyChanged();
            }
        }

        private QuestionsScreenViewModel _questionsScreenViewModel;
        public QuestionsScreenViewModel QuestionsScreenViewModel
        {
            get { return _questionsScreenViewModel; }
            set
            {
                if (_questionsScreenViewModel == value)
                {
                    return;
                }

                _questionsScreenViewModel = value;
                OnPropertyChanged();
            }
        }

        private int _sceneCompletionPercent;
        public int SceneCompletionPercent
        {
            get { return _sceneCompletionPercent; }
            set
            {
                if (_sceneCompletionPercent == value)
                {
                    return;
                }

                _sceneCompletionPercent = value;
                OnPropertyChanged();
            }
        }

        private TimeSpan _remainingTime;
        public TimeSpan RemainingTime
        {
            get { return _remainingTime; }
            set
            {
                // object.Equals boxes both TimeSpan values and compares them by value, so an
                // update with the same remaining time raises no PropertyChanged.
                if (object.Equals(_remainingTime, value))
                {
                    return;
                }

                _remainingTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three commands are created in the constructor; their setters only add change
        /// notification for bindings.
        /// </summary>
        private DelegateCommand _navigateBackCommand;
        public DelegateCommand NavigateBackCommand
        {
            get { return _navigateBackCommand; }
            set
            {
                if (object.Equals(_navigateBackCommand, value))
                {
                    return;
                }

                _navigateBackCommand = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand _endSceneCommand;
        public DelegateCommand EndSceneCommand
        {
            get { return _endSceneCommand; }
            set
            {
                if (object.Equals(_endSceneCommand, value))
                {
                    return;
                }

                _endSceneCommand = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand _openMultiplayerServerInfoPageCommand;
        public DelegateCommand OpenMultiplayerServerInfoPageCommand
        {
            get { return _openMultiplayerServerInfoPageCommand; }
            set
            {
                if (object.Equals(_openMultiplayerServerInfoPageCommand, value))
                {
                    return;
                }

                _openMultiplayerServerInfoPageCommand = value;
                OnPropertyChanged();
            }
        }



        private readonly INavigationService _navigationService;
        private readonly IGameService _gameService;
        private readonly IPageDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IExceptionTracker _exceptionTracker;
        /// <summary>
        /// Started at the end of InitializeAsync and stopped in OnNavigatedFrom; opening the server
        /// info page leaves it running.
        /// </summary>
        private readonly MultiplayerServer _multiplayerServer;

        public GameScenePageViewModel(
            INavigationService navigationService,
            IGameService gameService,
            IPageDialogService dialogService,
            IEventAggregator eventAggregator,
            IExceptionTracker exceptionTracker,
            InventoryScreenViewModel inventoryScreenViewModel,
            LogScreenViewModel logScreenViewModel,
            AnalysisScreenViewModel analysisScreenViewModel,
            PeopleScreenViewModel peopleScreenViewModel,
            QuestionsScreenViewModel questionsScreenViewModel,
            MultiplayerServer multiplayerServer)
        {
            _navigationService = navigationService;
            _gameService = gameService;
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            _exceptionTracker = exceptionTracker;
            _multiplayerServer = multiplayerServer;

            InventoryScreenViewModel = inventoryScreenViewModel;
            LogScreenViewModel = logScreenViewModel;
            AnalysisScreenViewModel = analysisScreenViewModel;
            PeopleScreenViewModel = peopleScreenViewModel;
            QuestionsScreenViewModel = questionsScreenViewModel;

            NavigateBackCommand = new DelegateCommand(NavigateBack);
            EndSceneCommand = new DelegateCommand(EndScene);
            OpenMultiplayerServerInfoPageCommand = new DelegateCommand(OpenMultiplayerServerInfoPage);
            // The field starts at 0, so this assignment goes through the setter and marks no tab
            // as selected; OnTabIndexChanged skips -1. Without it, InitializeAsync would find 0
            // rather than -1 and would not select the analysis tab.
            TabIndex = -1;
        }

        private void OpenMultiplayerServerInfoPage()
        {
            // Relative navigation pushes the info page on top of this one without
            // InvestigationDetailPageViewModel.Input, so OnNavigatedFrom keeps the scene running.
            // The returned task is not awaited.
            _navigationService.NavigateAsync("MultiplayerServerInfoPage");
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Teardown runs only when leaving with investigation-detail input, as
                // NavigateBack, EndScene and the timeout handler pass; other navigations keep the
                // scene, the event subscriptions and the server live.
                if (parameters.Is<InvestigationDetailPageViewModel.Input>())
                {
                    _gameService.SceneTimeoutHandler = null; //Désabonnement

                    _eventAggregator.GetEvent<SceneCompletionPercentChangedEvent>().Unsubscribe(_gameService_SceneCompletionPercentChanged);
                    _eventAggregator.GetEvent<RemainingTimeChangedEvent>().Unsubscribe(_gameService_RemainingTimeChanged);

                    _gameService.PauseScene();
                    _multiplayerServer.Stop();

                    // All five screens are told to disappear whatever tab is selected, so the
                    // inventory screen drops its InventoryChangedEvent subscription.
                    InventoryScreenViewModel.OnDisappearing();
                    LogScreenViewModel.OnDisappearing();
                    AnalysisScreenViewModel.OnDisappearing();
                    PeopleScreenViewModel.OnDisappearing();
                    QuestionsScreenViewModel.OnDisappearing();
                }
            }
            catch (Exception ex)
            {
                // Errors while leaving are only tracked; no alert is shown.
                _exceptionTracker.TrackException(ex);
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // The parsed input is not used here, because setup happens in InitializeAsync; a
                // failure is tracked and shown in an alert.
                parameters.As<Input>(out Input input);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // When As finds no Input, nothing below runs and TabIndex stays -1.
                if (parameters.As<Input>(out Input input))
                {
                    Investigation = input.Investigation;
                    SceneDefinition = input.SceneDefinition;

                    // The analysis screen receives the scene data directly; it is also the tab
                    // selected first below.
                    AnalysisScreenViewModel.Investigation = Investigation;
                    AnalysisScreenViewModel.Scene = input.Scene;
                    AnalysisScreenViewModel.SceneDefinition = SceneDefinition;

                    // Initial values are fetched once; later changes arrive through the two events
                    // subscribed below.
                    SceneCompletionPercent = await _gameService.GetSceneCompletionPercent();
                    RemainingTime = await _gameService.GetRemainingTime();

                    // The game service calls these back: the dialog handler reports the outcome of
                    // a search and the timeout handler leaves the scene.
                    _gameService.DialogHandler = _gameService_DialogHandler; //Abonnement
                    _gameService.SceneTimeoutHandler = _gameService_SceneTimeoutEnded; //Abonnement

                    _eventAggregator.GetEvent<SceneCompletionPercentChangedEvent>().Subscribe(_gameService_SceneCompletionPercentChanged);
                    _eventAggregator.GetEvent<RemainingTimeChangedEvent>().Subscribe(_gameService_RemainingTimeChanged);
                    _multiplayerServer.Start();

                    // Only the first selection is forced. With TabIndex at -1 it becomes 2, the
                    // analysis tab, and the setter runs OnTabIndexChanged so that screen appears
                    // and the other four disappear; a tab that is already chosen is kept.
                    if (TabIndex == -1)
                    {
                        TabIndex = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                // DisplayAlertAsync is not awaited, so the method ends before the alert is closed.
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// The checks run in this order and only the first that holds shows anything: irrelevant
        /// beats already found, which beats a missing log entry, then a locked object, then
        /// success. An input with none of these flags shows nothing. The handler returns true in
        /// every case, including null input.
        /// </summary>
        private async Task<Boolean> _gameService_DialogHandler(DialogHandlerInput input)
        {
            if (input != null)
            {
                if (!input.IsRelevant)
                {
                    await _dialogService.DisplayAlertAsync("Rien d'intéressant", "Vous ne relevez rien d'intéressant", "OK");
                }
                else if (input.AlreadyFound)
                {
                    await _dialogService.DisplayAlertAsync("Indice déjà relevé", "Vous avez déjà relevé cet indice", "OK");
                }
                else if (input.RequiresLogEntry)
                {
                    await _dialogService.DisplayAlertAsync("Quelque chose manque...", input.DialogMessage, "OK");
                }
                else if (input.IsObjectLocked)
                {
                    await _dialogService.DisplayAlertAsync("Code invalide", "Le code de déverrouillage saisi ne semble pas fonctionner", "OK");
                }
                else if (input.Success)
                {
                    try
                    {
                        // Xamarin.Essentials vibration throws where the feature is unsupported;
                        // that error goes to App Center Crashes instead of the tracker, and the
                        // dialog still opens.
                        Vibration.Vibrate();
                    }
                    catch (Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }

                    // Title and message pass through SubstitutePeopleIdentifiers before display;
                    // media ids, clue and choices are passed unchanged.
                    var commonDialogPageInput = new CommonDialogPageViewModel.Input
                    {
                        Title = _gameService.SubstitutePeopleIdentifiers(input.DialogTitle),
                        Message = _gameService.SubstitutePeopleIdentifiers(input.DialogMessage),
                        ImageFileId = input.DialogImageFileId,
                        VideoFileId = input.DialogVideoFileId,
                        Clue = input.Clue,
                        Choices = input.Choices
                    };

                    // The dialog's result is read from commonDialogPageInput.Task, not from
                    // NavigateAsync.
                    await _navigationService.NavigateAsync("CommonDialogPage", commonDialogPageInput.AsPrism());

                    // Without choices the handler returns right after opening the dialog. With at
                    // least one choice it waits for the dialog to close and records the pick only
                    // when the output, the selected choice and the clue are all present.
                    if (input.Choices != null && input.Choices.Any()) //Cas où on a un ou des choix en sortie
                    {
                        var output = await commonDialogPageInput.Task;
                        if (output != null && output.SelectedChoice != null && output.Clue != null)
                        {
                            _gameService.PickClueChoice(output.Clue, output.SelectedChoice);
                        }
                    }
                }
            }

            return true;
        }




        /// <summary>
        /// Device.BeginInvokeOnMainThread queues the assignment on the UI thread, so the setter's
        /// PropertyChanged reaches bindings there whatever thread published the event; errors are
        /// only tracked.
        /// </summary>
        private void _gameService_SceneCompletionPercentChanged(int completionPercent)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    SceneCompletionPercent = completionPercent;
                }
                catch (Exception ex)
                {
                    _exceptionTracker.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// Same UI-thread marshalling as the completion handler, applied to each remaining-time
        /// update.
        /// </summary>
        private void _gameService_RemainingTimeChanged(TimeSpan remainingTime)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    RemainingTime = remainingTime;
                }
                catch (Exception ex)
                {
                    _exceptionTracker.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// The navigation is queued on the main thread and the method returns true at once, before
        /// it completes; false comes back only if queuing throws. The absolute path starting with /
        /// rebuilds the stack as NavigationPage, MainPage, InvestigationDetailPage. The
        /// InvestigationDetailPageViewModel.Input it passes is the type OnNavigatedFrom checks
        /// before tearing the scene down.
        /// </summary>
        private Task<Boolean> _gameService_SceneTimeoutEnded()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.NavigateAsync("/NavigationPage/MainPage/InvestigationDetailPage", new InvestigationDetailPageViewModel.Input
                    {
                        Investigation = Investigation
                    }.AsPrism());
                });

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }

            return Task.FromResult(false);
        }



        /// <summary>
        /// Example: TabIndex 2 picks AnalysisScreenViewModel, which gets OnAppearing while the
        /// other four get OnDisappearing. A value outside 0 to 4 leaves viewModel null, so every
        /// screen disappears; -1 makes no calls at all.
        /// </summary>
        public void OnTabIndexChanged()
        {
            try
            {
                if (TabIndex != -1)
                {
                    IGameSceneScreenViewModel viewModel = null;
                    // The list sets the order in which the five screens are notified.
                    List<IGameSceneScreenViewModel> viewModels = new List<IGameSceneScreenViewModel>
                {
                    InventoryScreenViewModel,
                    LogScreenViewModel,
                    AnalysisScreenViewModel,
                    PeopleScreenViewModel,
                    QuestionsScreenViewModel
                };

                    switch (TabIndex)
                    {
                        case 0:
                            viewModel = InventoryScreenViewModel; break;
                        case 1:
                            viewModel = LogScreenViewModel; break;
                        case 2:
                            viewModel = AnalysisScreenViewModel; break;
                        case 3:
                            viewModel = PeopleScreenViewModel; break;
                        case 4:
                            viewModel = QuestionsScreenViewModel; break;
                    }

                    foreach (var screen in viewModels)
                    {
                        if (screen == viewModel)
                        {
                            screen.OnAppearing();
                        }
                        else
                        {
                            screen.OnDisappearing();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        /// <summary>
        /// As async void, it must handle every exception inside. GoBackAsync hands the
        /// investigation back to the detail page, and with that input type OnNavigatedFrom pauses
        /// the scene and stops the server.
        /// </summary>
        private async void NavigateBack()
        {
            try
            {
                await _navigationService.GoBackAsync(
                            new InvestigationDetailPageViewModel.Input()
                            {
                                Investigation = Investigation
                            }.AsPrism());
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }

        private async void EndScene()
        {
            try
            {
                // Nothing happens if the player answers NON.
                if (await _dialogService.DisplayAlertAsync("Sortie scène", "Souhaitez-vous sortir de la scène ?\n\nAssurez-vous d'avoir collecté le maximum d'indices car vous ne pourrez plus revenir.", "OUI", "NON"))
                {
                    // Switching to tab 0 first makes the inventory screen appear and the other
                    // four disappear before the scene is ended.
                    TabIndex = 0;

                    var endSceneResult = await _gameService.EndScene();

                    // The scan page supplies the code through scanCodeParams.Task. A null or blank
                    // code leaves the result at NeedsScanCode, so neither branch below runs and
                    // the player stays in the scene.
                    if (endSceneResult == EndSceneResult.NeedsScanCode)
                    {
                        var scanCodeParams = new ScanCodePageViewModel.Input
                        {
                            Title = "Scan du code de sortie"
                        };

                        await _navigationService.NavigateAsync("ScanCodePage", scanCodeParams.AsPrism());

                        string code = await scanCodeParams.Task;
                        if (!string.IsNullOrWhiteSpace(code))
                        {
                            endSceneResult = await _gameService.EndScene(code);
                        }
                    }

                    // Only Ok leaves the scene, and WrongScanCode shows an alert; any other result
                    // keeps the page as it is.
                    if (endSceneResult == EndSceneResult.Ok)
                    {
                        await _navigationService.GoBackAsync(
                            new InvestigationDetailPageViewModel.Input()
                            {
                                Investigation = Investigation
                            }.AsPrism());
                    }
                    else if (endSceneResult == EndSceneResult.WrongScanCode)
                    {
                        await _dialogService.DisplayAlertAsync("Erreur", "Le code de sortie n'est pas valide.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                // The alert is not awaited, so the command returns before it is closed.
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }
    }
}
