/*
 * Drives the detail page for one investigation. The page receives the investigation through
 * navigation and refreshes it from the local data store, then again in the background after the
 * store reloads its list. When the package is installed locally, it loads the definition into the
 * game service and lists its scenes. Commands cover installing with progress, prompting for a
 * newer package, starting a scene after permission checks and an optional entry-code scan, joining
 * a host's session from a scanned code, uploading progress, resetting and uninstalling. Command
 * availability follows IsInstalled, IsInstalling and IsSavingGameResults. A single _installCts
 * links a running install to the page's lifetime, so leaving the page or the app sleeping cancels
 * it.
 */
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services.Multiplayer;
using Tormenex.Mobile.Forms.Services.TeamPlayerAuthentication;
using Tormenex.Mobile.Forms.Services.UserInvestigation;
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo and OnNavigatedFrom for navigation, and OnSleep and OnResume for
    /// app lifecycle. Every bindable property raises PropertyChanged only when its value actually
    /// changes.
    /// </summary>
    public class InvestigationDetailPageViewModel : INavigationAware, IApplicationLifecycleAware, IInitialize, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as the copy passed in the navigation Input. InitializeAsync replaces it with the
        /// data store's entry of the same Id whenever one is found.
        /// </summary>
        InvestigationDto _investigation;
        public InvestigationDto Investigation
        {
            get => _investigation;
            set
            {
                // Skipping equal values avoids redundant UI refreshes and redundant CanExecute
                // re-evaluation for commands observing this property.
                if (object.Equals(_investigation, value))
                {
                    return;
                }
                _investigation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stays null until InitializeAsync finds the package installed locally and loads it. Scene
        /// lookups and result uploads read InvestigationDefinitionPackageId and Chapters from it.
        /// </summary>
        Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition.InvestigationJsonDto _investigationDefinition;
        public Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition.InvestigationJsonDto InvestigationDefinition
        {
            get => _investigationDefinition;
            set
            {
                if (object.Equals(_investigationDefinition, value))
                {
                    return;
                }
                _investigationDefinition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled from the game service's scene list once the installed investigation has been
        /// loaded into it.
        /// </summary>
        List<ChapterListItem> _chapters;
        public List<ChapterListItem> Chapters
        {
            get => _chapters;
            set
            {
                // Compares through the getter, which returns _chapters, so the check matches a
                // direct field comparison.
                if (object.Equals(Chapters, value))
                {
                    return;
                }
                _chapters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only between the start and the finally block of InstallInvestigation. While true,
        /// InstallInvestigationCommand cannot execute.
        /// </summary>
        bool _isInstalling;
        public bool IsInstalling
        {
            get => _isInstalling;
            set
            {
                if(_isInstalling == value)
                {
                    return;
                }
                _isInstalling = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null when no install is running. It is set to 0 when an install starts and then takes
        /// each value reported by the data store's progress callback.
        /// </summary>
        decimal? _installProgress;
        public decimal? InstallProgress
        {
            get => _installProgress;
            set
            {
                if (object.Equals(InstallProgress, value))
                {
                    return;
                }
                _installProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Three states: null until InitializeAsync decides, then true or false. The install
        /// command requires exactly false, and in C# `null == false` evaluates to false, so a null
        /// value keeps installation disabled.
        /// </summary>
        bool? _isInstalled;
        public bool? IsInstalled
        {
            get => _isInstalled;
            set
            {
                if(object.Equals(IsInstalled, value))
                {
                    return;
                }
                _isInstalled = value;
                OnPropertyChanged();
            }
        }

        string _installedPackageVersion;
        public string InstalledPackageVersion
        {
            get => _installedPackageVersion;
            set
            {
                if(string.Equals(_installedPackageVersion, value))
                {
                    return;
                }
                _installedPackageVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only while the remote check for a newer package runs inside InitializeAsync.
        /// </summary>
        bool _isCheckingForNewerPackageVersion;
        public bool IsCheckingForNewerPackageVersion
        {
            get => _isCheckingForNewerPackageVersion;
            set
            {
                if(_isCheckingForNewerPackageVersion == value)
                {
                    return;
                }
                _isCheckingForNewerPackageVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True for the whole of SendResults, including the silent save run after navigation. It
        /// disables SendResultsCommand so uploads cannot overlap from the button.
        /// </summary>
        bool _isSavingGameResults;
        public bool IsSavingGameResults
        {
            get => _isSavingGameResults;
            set
            {
                if(_isSavingGameResults == value)
                {
                    return;
                }
                _isSavingGameResults = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The command properties are assigned once in the constructor; their setters only raise
        /// PropertyChanged so bindings pick up the instances.
        /// </summary>
        DelegateCommand _navigateBackCommand;
        public DelegateCommand NavigateBackCommand
        {
            get => _navigateBackCommand;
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

        DelegateCommand _installInvestigationCommand;
        public DelegateCommand InstallInvestigationCommand
        {
            get => _installInvestigationCommand;
            set
            {
                if (object.Equals(_installInvestigationCommand, value))
                {
                    return;
                }
                _installInvestigationCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Receives the tapped scene row as its parameter. The row's Id is matched against the
        /// definition's scenes.
        /// </summary>
        DelegateCommand<SceneListItem> _openSceneMapPositionCommand;
        public DelegateCommand<SceneListItem> OpenSceneMapPositionCommand
        {
            get => _openSceneMapPositionCommand;
            set
            {
                if (object.Equals(OpenSceneMapPositionCommand, value))
                {
                    return;
                }
                _openSceneMapPositionCommand = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand<SceneListItem> _selectSceneCommand;
        public DelegateCommand<SceneListItem> SelectSceneCommand
        {
            get => _selectSceneCommand;
            set
            {
                if (object.Equals(SelectSceneCommand, value))
                {
                    return;
                }
                _selectSceneCommand = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand _joinGameSessionCommand;
        public DelegateCommand JoinGameSessionCommand
        {
            get => _joinGameSessionCommand;
            set
            {
                if (object.Equals(_joinGameSessionCommand, value))
                {
                    return;
                }
                _joinGameSessionCommand = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand _sendResultsCommand;
        public DelegateCommand SendResultsCommand
        {
            get => _sendResultsCommand;
            set
            {
                if (object.Equals(_sendResultsCommand, value))
                {
                    return;
                }
                _sendResultsCommand = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand _resetCommand;
        public DelegateCommand ResetCommand
        {
            get => _resetCommand;
            set
            {
                if (object.Equals(_resetCommand, value))
                {
                    return;
                }
                _resetCommand = value;
                OnPropertyChanged();
            }
        }

        DelegateCommand _uninstallCommand;
        public DelegateCommand UninstallCommand
        {
            get => _uninstallCommand;
            set
            {
                if (object.Equals(_uninstallCommand, value))
                {
                    return;
                }
                _uninstallCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Navigation payload for this page. OnNavigatedTo reads only Investigation from it; the
        /// player identity used elsewhere in this class comes from
        /// _teamPlayerAuthentication.AuthInfo.
        /// </summary>
        public class Input : NavigationData
        {
            public InvestigationDto Investigation { get; set; }
            public Guid TeamPlayerId { get; set; }
            public string TeamName { get; set; }
            public string PlayerName { get; set; }
            public string PlayerSurname { get; set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the property setters pass no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Cancellation source of the install currently running, or null when none is running. It
        /// is shared by InstallInvestigation, OnNavigatedFrom and OnSleep.
        /// </summary>
        CancellationTokenSource _installCts;
        readonly INavigationService _navigationService;
        readonly IPageDialogService _pageDialogService;
        readonly InvestigationDataStore _investigationDataStore;
        readonly IUserInvestigationService _userInvestigationService;
        readonly UserAuthentication _userAuthentication;
        FrontendPlayerAppServiceClient _frontendPlayerAppServiceClient;
        readonly IGameService _gameService;
        readonly IExceptionTracker _exceptionTracker;
        readonly MultiplayerClient _multiplayerClient;
        readonly TeamPlayerAuthentication _teamPlayerAuthentication;

        /// <summary>
        /// All services come from the container. Each command is bound to a private async void
        /// handler, and every handler catches its own exceptions.
        /// </summary>
        public InvestigationDetailPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            InvestigationDataStore investigationDataStore,
            IUserInvestigationService userInvestigationService,
            UserAuthentication userAuthentication,
            FrontendPlayerAppServiceClient frontendPlayerAppServiceClient,
            IGameService gameService,
            IExceptionTracker exceptionTracker,
            MultiplayerClient multiplayerClient,
            TeamPlayerAuthentication teamPlayerAuthentication)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _investigationDataStore = investigationDataStore;
            _userInvestigationService = userInvestigationService;
            _userAuthentication = userAuthentication;
            _frontendPlayerAppServiceClient = frontendPlayerAppServiceClient;
            _gameService = gameService;
            _exceptionTracker = exceptionTracker;
            _multiplayerClient = multiplayerClient;
            _teamPlayerAuthentication = teamPlayerAuthentication;

            NavigateBackCommand = new DelegateCommand(() => NavigateBack());
            // ObservesProperty raises CanExecuteChanged whenever IsInstalling or IsInstalled
            // raises PropertyChanged, so the button's enabled state tracks both flags.
            InstallInvestigationCommand = new DelegateCommand(() => InstallInvestigation(), () => IsInstalled == false && IsInstalling == false)
                                        .ObservesProperty(() => IsInstalling)
                                        .ObservesProperty(() => IsInstalled);
            OpenSceneMapPositionCommand = new DelegateCommand<SceneListItem>(o => OpenSceneMapPosition(o));
            SelectSceneCommand = new DelegateCommand<SceneListItem>(o => SelectScene(o));
            JoinGameSessionCommand = new DelegateCommand(() => JoinGameSession());
            // Same pattern: the button re-enables when IsSavingGameResults returns to false in
            // SendResults' finally block.
            SendResultsCommand = new DelegateCommand(() => SendResults(), () => IsSavingGameResults == false).ObservesProperty(() => IsSavingGameResults);
            ResetCommand = new DelegateCommand(() => Reset());
            UninstallCommand = new DelegateCommand(() => Uninstall());
        }

        /// <summary>
        /// Leaving the page stops a running download. Any error during cancellation is recorded and
        /// not rethrown, so navigation continues.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                if(_installCts != null)
                {
                    // Cancel must come before Dispose, because calling Cancel on a disposed source
                    // throws ObjectDisposedException. Setting the field to null afterwards marks
                    // that no install is running.
                    _installCts.Cancel();
                    _installCts.Dispose();
                    _installCts = null;
                }
            }
            catch(Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        /// <summary>
        /// Prism cannot await this method, so it is async void. InitializeAsync catches its own
        /// errors, so the await here does not throw.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Without an Input in the parameters, nothing is loaded and no save is attempted.
            if(parameters.As(out Input input))
            {
                Investigation = input.Investigation;
                await InitializeAsync();
                // Runs after initialization has been awaited, because the upload reads
                // InvestigationDefinition, which is only loaded by then. The true argument
                // suppresses every dialog for this automatic save.
                SendResults(true);
            }
        }

        /// <summary>
        /// Nothing is taken here; state is taken in OnNavigatedTo instead.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
        }


        /// <summary>
        /// Rebuilds the page state. Besides the first navigation, it runs after an install, after
        /// an AlreadyCompleted scene, after a reset and after an uninstall.
        /// </summary>
        async Task InitializeAsync()
        {
            try
            {
                var list = await _investigationDataStore.GetInvestigations();
                // When the store has no entry with this Id, the navigation copy is kept.
                var investigation = list.FirstOrDefault(o => o.Id == Investigation.Id);
                if (investigation != null)
                {
                    Investigation = investigation;
                }

                // Fire-and-forget on the thread pool, so the page does not wait for the store to
                // reload its list. Its errors are recorded inside the task and never reach the
                // outer catch.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _investigationDataStore.LoadAvailableInvestigations();
                        var availableList = await _investigationDataStore.GetInvestigations();
                        investigation = availableList.FirstOrDefault(o => o.Id == Investigation.Id);
                        if (investigation != null)
                        {
                            // Investigation raises PropertyChanged for bound views, so the
                            // assignment is marshalled back to the UI thread.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Investigation = investigation;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        _exceptionTracker.TrackException(ex);
                    }
                });

                // A synchronous check. Only an installed package leads to loading a definition and
                // scenes.
                if (_investigationDataStore.GetInvestigationLocalInstallationState(Investigation.Id))
                {
                    InvestigationDefinition = await _investigationDataStore.LoadInvestigation(Investigation.Id);
                    
                    // The game service receives the team player id as a string, the player's first
                    // name and surname joined by a single space, and the team name.
                    await _gameService.LoadInvestigation(Investigation.Id,
                        $"{_teamPlayerAuthentication.AuthInfo.TeamPlayerId}",
                        _teamPlayerAuthentication.AuthInfo.PlayerName + " " + _teamPlayerAuthentication.AuthInfo.PlayerSurname,
                        _teamPlayerAuthentication.AuthInfo.TeamName
                        );

                    Chapters = await _gameService.GetInvestigationScenes();
                    // Set only after the definition and scenes loaded. If any earlier step throws,
                    // the outer catch records it and IsInstalled keeps its previous value.
                    IsInstalled = true;

                    // A nested try, so a failure of the remote version check is only recorded and
                    // leaves the installed state already set.
                    try
                    {
                        IsCheckingForNewerPackageVersion = true;
                        var latestPackage = await _frontendPlayerAppServiceClient.GetLatestInvestigationPackage(Investigation.Id);
                        if (latestPackage != null)
                        {
                            var latestPackageVersionNumber = latestPackage.VersionNumber;
                            var currentPackageVersionNumber = await _investigationDataStore.GetInvestigationPackageVersionNumber(Investigation.Id);
                            // Only a strictly greater remote version prompts the user. For
                            // example, remote 5 against local 4 prompts; 4 against 4, or a null
                            // response, does nothing.
                            if (latestPackageVersionNumber > currentPackageVersionNumber)
                            {
                                //Nouvelle version disponible
                                if (await _pageDialogService.DisplayAlertAsync("Nouvelle version disponible", "Une mise à jour est disponible pour cette enquête, permettant de corriger certains problèmes ou d'améliorer certains aspects.", "Mettre à jour", "Plus tard"))
                                {
                                    // Set to false before reinstalling so bindings show the
                                    // not-installed state. InstallInvestigation is called
                                    // directly, bypassing the command's CanExecute, and its
                                    // follow-up InitializeAsync sets the flag back to true on
                                    // success.
                                    IsInstalled = false;
                                    InstallInvestigation();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _exceptionTracker.TrackException(ex);
                    }
                    finally
                    {
                        IsCheckingForNewerPackageVersion = false;
                    }
                }
                else
                {
                    IsInstalled = false;
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        /// <summary>
        /// Returns to the previous page, passing an empty MainPageViewModel.Input as parameters.
        /// </summary>
        async void NavigateBack()
        {
            try
            {
                await _navigationService.GoBackAsync(new MainPageViewModel.Input().AsPrism());
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                // The dialog task is discarded so the handler ends without waiting for the user to
                // dismiss it.
                _ = _pageDialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Downloads and installs the package with progress and cancellation, then re-runs
        /// InitializeAsync to load what was installed. The download's errors, including one raised
        /// by cancellation, are recorded without a dialog.
        /// </summary>
        async void InstallInvestigation()
        {
            try
            {
                // Replaces any previous source, disposing it; OnNavigatedFrom and OnSleep cancel
                // only the current one.
                _installCts?.Dispose();
                _installCts = new CancellationTokenSource();
                IsInstalling = true;
                InstallProgress = 0m;

                // Keeps the screen awake for the duration of the download. The finally block turns
                // it off again.
                DeviceDisplay.KeepScreenOn = true;

                await _investigationDataStore.InstallInvestigationPackage(Investigation.Id, (progress) =>
                {
                    // The data store may report progress off the UI thread. InstallProgress is
                    // bound, so each update is posted to the main thread.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        InstallProgress = progress;
                    });
                }, _installCts.Token);

                // Not awaited. The finally block below therefore clears IsInstalling while the
                // reload is still running.
                _ = InitializeAsync();
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
            finally
            {
                // Runs after success, failure or cancellation alike, so the install button and
                // progress display always return to their idle state.
                IsInstalling = false;
                InstallProgress = null;

                DeviceDisplay.KeepScreenOn = false;
            }
        }

        /// <summary>
        /// Opens the map page for a scene. The scene's definition is found by flattening every
        /// chapter's scenes and matching the Id; with no match, a null Scene is passed.
        /// </summary>
        async void OpenSceneMapPosition(SceneListItem sceneListItem)
        {
            try
            {
                var scene = InvestigationDefinition.Chapters.SelectMany(o => o.Scenes).FirstOrDefault(o => o.Id == sceneListItem.Id);
                await _navigationService.NavigateAsync("ScenePositionMapPage", new ScenePositionMapPageViewModel.Input
                {
                    Scene = scene
                }.AsPrism());
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _ = _pageDialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }            
        }

        /// <summary>
        /// Checks permissions, asks the game service to begin the scene, then opens the game page
        /// only when the final result is Ok.
        /// </summary>
        async void SelectScene(SceneListItem sceneListItem)
        {
            try
            {
                // The camera is checked first, then storage. A refusal of either shows an
                // explanation and stops before the game service is contacted.
                if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
                {
                    var camStatus = await Permissions.RequestAsync<Permissions.Camera>();
                    if (camStatus != PermissionStatus.Granted)
                    {
                        await _pageDialogService.DisplayAlertAsync("Autorisation accès appareil photo", "Afin de pouvoir commencer votre enquête, vous devez autoriser l'utilisation de l'appareil photo.", "OK");
                        return;
                    }
                }

                if (await Permissions.CheckStatusAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
                {
                    var storageStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                    if (storageStatus != PermissionStatus.Granted)
                    {
                        await _pageDialogService.DisplayAlertAsync("Autorisation stockage", "Afin de pouvoir commencer votre enquête, vous devez autoriser l'accès au stockage.", "OK");
                        return;
                    }
                }

                // The first attempt passes no code. The game service's answer decides whether a
                // scan is needed, whether the scene is locked, or whether it is already done.
                var result = await _gameService.BeginScene(sceneListItem.Id);

                // A blank code, for example after leaving the scan page without scanning, leaves
                // result as NeedsScanCode. Execution then falls to the Ok check below and ends
                // without doing anything.
                if (result == BeginSceneResult.NeedsScanCode)
                {
                    var scanCodeParams = new ScanCodePageViewModel.Input
                    {
                        Title = "Scan du code d'entrée"
                    };

                    // The scan page completes scanCodeParams.Task with the scanned text, so this waits
                    // for the user to return from that page.
                    await _navigationService.NavigateAsync("ScanCodePage", scanCodeParams.AsPrism());
                    var code = await scanCodeParams.Task;
                    if (!string.IsNullOrWhiteSpace(code))
                    {
                        //Essaie avec le code scanné
                        result = await _gameService.BeginScene(sceneListItem.Id, code, false);

                        // Only a wrong code gets a message here. Any other non-Ok result from the
                        // second attempt ends silently at the Ok check.
                        if (result == BeginSceneResult.WrongScanCode)
                        {
                            await _pageDialogService.DisplayAlertAsync("Erreur", "Le code de démarrage n'est pas valide.", "OK");
                            return;
                        }
                    }
                }
                else if (result == BeginSceneResult.NotUnlockableYet)
                {
                    await _pageDialogService.DisplayAlertAsync("Verrouillé", "Vous devez terminer les scènes précédentes avant de pouvoir démarrer celle-ci.", "OK");
                    return;
                }
                else if (result == BeginSceneResult.AlreadyCompleted)
                {
                    await _pageDialogService.DisplayAlertAsync("Déjà complété", "Vous avez déjà complété cette scène.", "OK");
                    // Reloads so the scene list reflects the completed state. Not awaited, so the
                    // method returns at once.
                    _ = InitializeAsync();
                    return;
                }

                if (result == BeginSceneResult.Ok)
                {
                    // The same flattened lookup as OpenSceneMapPosition: the game page gets both
                    // the list row and its definition.
                    var scene = InvestigationDefinition.Chapters.SelectMany(o => o.Scenes).FirstOrDefault(o => o.Id == sceneListItem.Id);
                    var input = new GameScenePageViewModel.Input
                    {
                        Investigation = Investigation,
                        Scene = sceneListItem,
                        SceneDefinition = scene,
                    };
                    var navigationResult = await _navigationService.NavigateAsync("GameScenePage", input.AsPrism());
                    // Prism reports navigation failures in the result instead of throwing.
                    // Rethrowing sends the failure to the catch below, which records it and shows
                    // it to the user.
                    if (navigationResult.Exception != null)
                    {
                        throw navigationResult.Exception;
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _ = _pageDialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Scans the host's code, with manual entry turned off, and opens the guest session page
        /// with that code as Host. Cancelling the scan returns silently, and errors are only
        /// recorded, with no dialog.
        /// </summary>
        async void JoinGameSession()
        {
            try
            {
                var scanCodeParams = new ScanCodePageViewModel.Input
                {
                    Title = "Scannez le QR-Code de l'hôte",
                    ManualInputDisabled = true,
                };

                await _navigationService.NavigateAsync("ScanCodePage", scanCodeParams.AsPrism());
                var code = await scanCodeParams.Task;
                if (string.IsNullOrWhiteSpace(code))
                {
                    return;
                }

                var input = new GuestGameSessionPageViewModel.Input
                {
                    Host = code,
                };
                await _navigationService.NavigateAsync("GuestGameSessionPage", input.AsPrism());
                return;
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        /// <summary>
        /// Uploads the saved progress for this team player and investigation. When autoSave is
        /// true, as it is from OnNavigatedTo, every dialog is suppressed, including the error one;
        /// errors are still recorded.
        /// </summary>
        async void SendResults(bool autoSave = false)
        {
            try
            {
                IsSavingGameResults = true;
                // The state is keyed by the team player id as a string and the investigation Id.
                // Null means the player has not started, so there is nothing to upload.
                var userInvestigationState = await _userInvestigationService.GetUserInvestigationState($"{_teamPlayerAuthentication.AuthInfo.TeamPlayerId}", Investigation.Id);
                if (userInvestigationState == null)
                {
                    if (!autoSave)
                        await _pageDialogService.DisplayAlertAsync("Aucune partie en cours", "Vous n'avez pas encore commencé la partie.", "OK");
                    return;
                }

                // The whole local state is sent as Newtonsoft JSON, tagged with the installed
                // definition package's id.
                var input = new SendGameResultsInput
                {
                    InvestigationId = Investigation.Id,
                    Json = Newtonsoft.Json.JsonConvert.SerializeObject(userInvestigationState),
                    InvestigationDefinitionPackageId = InvestigationDefinition.InvestigationDefinitionPackageId,
                    TeamPlayerId = _teamPlayerAuthentication.AuthInfo.TeamPlayerId,
                };
                var result = await _frontendPlayerAppServiceClient.SendGameResults(input);
                // Both server rejections end the method early, and the finally block still clears
                // IsSavingGameResults.
                if (result.NoTeamPlayerFound)
                {
                    if (!autoSave)
                        await _pageDialogService.DisplayAlertAsync("Erreur", "Votre compte joueur n'a pas été validé", "OK");
                    return;
                }

                // Like the case above, the success dialog below is not shown.
                if (result.NotValidated)
                {
                    if (!autoSave)
                        await _pageDialogService.DisplayAlertAsync("Erreur", "Votre compte joueur n'a pas été validé", "OK");
                    return;
                }

                // Reached only when the server accepted the upload without either rejection flag.
                if (!autoSave)
                    await _pageDialogService.DisplayAlertAsync("Progression sauvegardée", "Votre progression a bien été sauvegardée", "OK");
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                if (!autoSave)
                    _ = _pageDialogService.DisplayAlertAsync("Erreur", "Erreur lors de la sauvegarde : " + ex.Message, "OK");
            }
            finally
            {
                // Always runs, re-enabling SendResultsCommand after success, rejection, an early
                // return or an exception.
                IsSavingGameResults = false;
            }
        }

        /// <summary>
        /// Erases the player's local progress for this investigation, then reloads before
        /// confirming, so the scene list has already refreshed when the dialog appears.
        /// </summary>
        async void Reset()
        {
            try
            {
                await _userInvestigationService.Reset($"{_teamPlayerAuthentication.AuthInfo.TeamPlayerId}", Investigation.Id);
                await InitializeAsync();
                await _pageDialogService.DisplayAlertAsync("RESET", "Reset OK", "OK");
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _ = _pageDialogService.DisplayAlertAsync("Erreur", "Erreur lors de la remise à zéro : " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Progress is erased before the package is removed. The reload that follows then finds the
        /// package absent and sets IsInstalled to false, which re-enables the install command.
        /// </summary>
        async void Uninstall()
        {
            try
            {
                await _userInvestigationService.Reset($"{_teamPlayerAuthentication.AuthInfo.TeamPlayerId}", Investigation.Id);
                await _investigationDataStore.UninstallInvestigationPackage(Investigation.Id);
                await InitializeAsync();
                await _pageDialogService.DisplayAlertAsync("Désinstallation", "Désinstallation OK", "OK");
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _ = _pageDialogService.DisplayAlertAsync("Erreur", "Erreur lors de la désinstallation : " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// An install cancelled by OnSleep is not restarted here; the user has to run the install
        /// command again.
        /// </summary>
        public void OnResume()
        {
        }

        /// <summary>
        /// Stops a running download when the app goes to the background, using the same cancel,
        /// dispose and null sequence as OnNavigatedFrom.
        /// </summary>
        public void OnSleep()
        {
            if (_installCts != null)
            {
                _installCts.Cancel();
                _installCts.Dispose();
                _installCts = null;
            }
        }
    }
}
