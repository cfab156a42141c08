/*
 * Drives the app's start page. It plays or stops an intro video on navigation and checks camera,
 * storage and location permissions before an investigation can start. It then identifies the
 * player by scanning a ticket or by typing a ticket number and secret code. Both paths open the
 * investigation detail page from the team player authentication's AuthInfo, and a failed or
 * cancelled step restarts the video. IsBusy disables the start and register commands during the
 * manual ticket lookup; other commands open a web page, edit a stored admin key, and offer logout
 * or login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PropertyChanged;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.UserInvestigation;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using ZXing;
using Akavache;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Tormenex.Mobile.Forms.Services.TeamPlayerAuthentication;

namespace Tormenex.Mobile.Forms.ViewModels
{
    /// <summary>
    /// The PropertyChanged weaver adds INotifyPropertyChanged, so plain auto-properties such as
    /// IsBusy raise change events; the ObservesProperty calls in the constructor rely on those
    /// events.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class MainPageViewModel : INavigatedAware
    {
        /// <summary>
        /// Set to true only around the manual ticket lookup in StartGame, and reset in that
        /// method's finally block.
        /// </summary>
        public bool IsBusy { get; set; }

        public List<InvestigationDto> Investigations { get; set; }
        public UserAuthentication UserAuthentication { get; private set; }

        public string AppVersion { get; set; }

        #region --- Commands ---

        public DelegateCommand AdminClickCommand { get; set; }

        public DelegateCommand ProfileButtonClickCommand { get; set; }        

        public DelegateCommand StartGameCommand { get; set; }

        public DelegateCommand RegisterCommand { get; set; }

        #endregion

        #region --- Events

        /// <summary>
        /// Invoked with no null check by the navigation handlers and StartGame, so both must be
        /// assigned before those run; an unassigned delegate throws NullReferenceException.
        /// </summary>
        public Action PlayVideo { get; set; }
        public Action StopVideo { get; set; }

        #endregion

        #region --- Injected Services ---
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly InvestigationDataStore _investigationDataStore;
        private readonly IUserInvestigationService _userInvestigationService;
        private readonly IExceptionTracker _exceptionTracker;
        private readonly INfcService _nfcService;
        private readonly TeamPlayerAuthentication _teamPlayerAuthentication;
        private readonly FrontendPlayerAppServiceClient _frontendPlayerAppServiceClient;

        #endregion

        /// <summary>
        /// Constructor that initializes the viewmodel.
        /// </summary>
        /// <param name="navigationService">The application navigation service.</param>
        /// <param name="pageDialogService">The page dialog service.</param>
        /// <param name="investigationDataStore">The investigation data store.</param>
        /// <param name="userAuthentication">The user authentication service.</param>
        /// <param name="userInvestigationService">The user investigation service.</param>
        /// <param name="exceptionTracker">The exception tracker.</param>
        public MainPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, InvestigationDataStore investigationDataStore, 
            UserAuthentication userAuthentication, IUserInvestigationService userInvestigationService, IExceptionTracker exceptionTracker, 
            INfcService nfcService, TeamPlayerAuthentication teamPlayerAuthentication, FrontendPlayerAppServiceClient frontendPlayerAppServiceClient)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _investigationDataStore = investigationDataStore;
            UserAuthentication = userAuthentication;
            _userInvestigationService = userInvestigationService;
            _exceptionTracker = exceptionTracker;
            _nfcService = nfcService;
            _teamPlayerAuthentication = teamPlayerAuthentication;
            _frontendPlayerAppServiceClient = frontendPlayerAppServiceClient;

            AdminClickCommand = new DelegateCommand(AdminClick);
            ProfileButtonClickCommand = new DelegateCommand(ProfileButtonClick);

            // CanExecute is re-evaluated whenever IsBusy changes, so starting a game or
            // registering is blocked while a lookup is in progress.
            StartGameCommand = new DelegateCommand(StartGame, () => !IsBusy).ObservesProperty(() => IsBusy);
            RegisterCommand = new DelegateCommand(Register, () => !IsBusy).ObservesProperty(() => IsBusy);

            // Read once at construction from Xamarin.Essentials.
            AppVersion = AppInfo.VersionString;
        }

        /// <summary>
        /// Performs an action after navigation away from the view model.
        /// </summary>
        /// <param name="parameters">The view model params.</param>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Stops playback whenever another page is pushed or this page is left; this call is
            // outside any try block.
            StopVideo();
        }

        /// <summary>
        /// Performs an action after navigation to the view model.
        /// </summary>
        /// <param name="parameters">The view model params.</param>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Playback starts only when the parameters pass the Is<Input>() check. Any
                // exception, including one from an unassigned PlayVideo, goes to the tracker
                // instead of escaping the async void handler.
                if (parameters.Is<Input>())
                    PlayVideo();
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        /// <summary>
        /// Runs as async void, so the outer catch is the only place failures surface: it tracks
        /// them and shows the message.
        /// </summary>
        private async void StartGame()
        {
            try
            {
                // Permissions are checked in a fixed order: camera, storage, location. Each is
                // requested only if not already granted, and a second refusal shows an alert and
                // returns. For example, with camera granted and storage refused, the storage alert
                // appears and location is never asked.
                var camStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (camStatus != PermissionStatus.Granted)
                {
                    camStatus = await Permissions.RequestAsync<Permissions.Camera>();

                    if (camStatus != PermissionStatus.Granted)
                    {
                        await _pageDialogService.DisplayAlertAsync("Autorisation accès appareil photo", "Afin de pouvoir commencer votre enquête, vous devez autoriser l'utilisation de l'appareil photo.", "OK");
                        return;
                    }
                }

                var storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (storageStatus != PermissionStatus.Granted)
                {
                    storageStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();

                    if (storageStatus != PermissionStatus.Granted)
                    {
                        await _pageDialogService.DisplayAlertAsync("Autorisation stockage", "Afin de pouvoir commencer votre enquête, vous devez autoriser l'accès au stockage.", "OK");
                        return;
                    }
                }

                var locationStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (locationStatus != PermissionStatus.Granted)
                {
                    locationStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                    if (locationStatus != PermissionStatus.Granted)
                    {
                        await _pageDialogService.DisplayAlertAsync("Autorisation géolocalisation", "Afin de pouvoir commencer votre enquête, vous devez autoriser l'accès à la géolocalisation.", "OK");
                        return;
                    }
                }


                var authModes = new string[] { "Scan billet", "Saisie manuelle" };
                // Offers the two identification modes. Cancelling returns a value that matches
                // neither entry, so nothing happens and the video keeps its current state.
                var action = await _pageDialogService.DisplayActionSheetAsync("Identifiez-vous", "Annuler", null, authModes);

                if (action == authModes[0])
                {
                    // The video is stopped before the scan page opens; every failure branch below
                    // calls PlayVideo again.
                    StopVideo();
                    var scanCodeParams = new ScanCodePageViewModel.Input { Title = "Scannez votre billet", ManualInputDisabled = true };
                    await _navigationService.NavigateAsync(nameof(Views.ScanCodePage), scanCodeParams.AsPrism());
                    // Navigation returns once the page is shown, so the method then awaits the
                    // input object's Task for the scanned code. A null or whitespace result counts
                    // as a cancel.
                    var scannedCode = await scanCodeParams.Task;

                    if (!string.IsNullOrWhiteSpace(scannedCode))
                    {

                        // The detail page input is built from AuthInfo's investigation id and
                        // name, read only after Authenticate reports success.
                        if (await _teamPlayerAuthentication.Authenticate(scannedCode))
                            await _navigationService.NavigateAsync(nameof(Views.InvestigationDetailPage), new InvestigationDetailPageViewModel.Input { Investigation = new InvestigationDto { Id = _teamPlayerAuthentication.AuthInfo.InvestigationId, Name = _teamPlayerAuthentication.AuthInfo.InvestigationName } }.AsPrism());
                        else
                        {
                            await _pageDialogService.DisplayAlertAsync("Erreur", "La lecture de votre billet a échoué, ou celui-ci n'est pas valide.", "OK");
                            PlayVideo();
                        }
                    }
                    else
                        PlayVideo();
                }
                else if (action == authModes[1])
                {
                    // Manual entry asks for two values in sequence on the same text input page:
                    // the ticket number first, then the secret code. An empty answer to either
                    // aborts and restarts the video.
                    var textInputPageParams = new TextInputPageViewModel.Input { Title = "Saisie N° de billet" };
                    await _navigationService.NavigateAsync(nameof(Views.TextInputPage), textInputPageParams.AsPrism());
                    var ticketIdentifier = await textInputPageParams.Task;

                    if (!string.IsNullOrWhiteSpace(ticketIdentifier))
                    {
                        textInputPageParams = new TextInputPageViewModel.Input { Title = "Saisie code secret billet" };
                        await _navigationService.NavigateAsync(nameof(Views.TextInputPage), textInputPageParams.AsPrism());
                        var ticketPassword = await textInputPageParams.Task;

                        if (!string.IsNullOrWhiteSpace(ticketPassword))
                        {
                            // Disables StartGameCommand and RegisterCommand until the finally
                            // block resets the flag.
                            IsBusy = true;

                            var ticketDetails = await _frontendPlayerAppServiceClient.GetTicketDetails(new GetTicketDetailsInput
                            {
                                TicketIdentifier = ticketIdentifier,
                                TicketPassword = ticketPassword
                            });

                            // When the ticket is not flagged Invalid, the nullable ids are
                            // unwrapped with .Value. A null id throws InvalidOperationException,
                            // which lands in the catch block and shows an error alert.
                            if (!ticketDetails.Invalid)
                            {
                                // AuthInfo is assigned directly here, so the detail page reads the
                                // same fields it would after a successful scan.
                                _teamPlayerAuthentication.AuthInfo = new TeamPlayerAuthInfo
                                {
                                    PlayerName = ticketDetails.PlayerName,
                                    PlayerSurname = ticketDetails.PlayerSurname,
                                    TeamName = ticketDetails.TeamName,
                                    TeamPlayerId = ticketDetails.TeamPlayerId.Value,
                                    InvestigationId = ticketDetails.InvestigationId.Value,
                                    InvestigationName = ticketDetails.InvestigationName
                                };

                                await _navigationService.NavigateAsync(nameof(Views.InvestigationDetailPage), new InvestigationDetailPageViewModel.Input { Investigation = new InvestigationDto { Id = _teamPlayerAuthentication.AuthInfo.InvestigationId, Name = _teamPlayerAuthentication.AuthInfo.InvestigationName } }.AsPrism());
                            }
                            else
                            {
                                await _pageDialogService.DisplayAlertAsync("Erreur", "Votre billet n'a pas été reconnu, vérifiez votre N° de billet et son code secret et réessayez", "OK");
                                PlayVideo();
                            }
                        }
                        else
                            PlayVideo();
                    }
                    else
                        PlayVideo();
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                // The alert is not awaited, so the finally block resets IsBusy while the dialog
                // may still be open.
                _pageDialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
            finally
            {
                // Runs on every exit, including the early permission returns, so IsBusy never
                // stays true after this method.
                IsBusy = false;
            }
        }

        private async void Register()
        {
            try
            {
                // Opens the registration page in the system browser; failures are tracked and
                // shown like those in StartGame.
                await Browser.OpenAsync("https://www.company.example");
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _pageDialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }

        private async void AdminClick()
        {
            // Returns the key stored in Akavache's secure cache, or an empty string when none has
            // been saved yet.
            var storedApiKey = await BlobCache.Secure.GetOrCreateObject("AdminApiKey", () => "");

            // The prompt is prefilled with the stored key, and -1 leaves the length unlimited.
            // DisplayPromptAsync returns null when the user cancels.
            var enteredApiKey = await Application.Current.MainPage.DisplayPromptAsync("GUID", "Saisie du GUID", "OK", "Cancel", null, -1, null, storedApiKey);
            // Only a cancel skips saving; confirming an empty field stores an empty string over
            // the previous key.
            if (enteredApiKey != null)
                await BlobCache.Secure.InsertObject("AdminApiKey", enteredApiKey);
        }

        private async void ProfileButtonClick()
        {
            try
            {
                // A non-null UserInfo is the signed-in case: it offers only logout, as a
                // destructive button, and cancel.
                if (UserAuthentication.UserInfo != null)
                {

                    await _pageDialogService.DisplayActionSheetAsync(
                        "Mon profil",
                        ActionSheetButton.CreateDestroyButton("Déconnexion", () =>
                        {
                            UserAuthentication.Logout();
                        }),
                        ActionSheetButton.CreateCancelButton("Annuler", null)
                    );
                }
                else
                {
                    // Opens the login page modally and animated; the call is not awaited, so the
                    // catch block does not see navigation failures.
                    _navigationService.NavigateAsync(nameof(Views.LoginPage), new LoginPageViewModel.Input().AsPrism(), true, true);
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        /// <summary>
        /// Empty marker type that other pages pass when navigating here, checked by the
        /// Is&lt;Input&gt;() call in OnNavigatedTo.
        /// </summary>
        public class Input : NavigationData
        {
        }
    }
}
