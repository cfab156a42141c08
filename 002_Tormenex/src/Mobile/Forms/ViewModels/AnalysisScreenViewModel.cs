/*
 * Drives the analysis screen of a game scene. It points a web view at the scene's analysis content
 * on a local HTTP server and turns camera scans, NFC reads and manual text into clue submissions
 * through IGameService.ScanClue. OnAppearing and OnDisappearing bracket the screen's life: they
 * open and close the scan gate, keep the screen awake, and stop NFC and the flashlight. ScanCode,
 * Nfc and ManualInput each collect text elsewhere and pass it to DataScanned, which submits one
 * clue at a time on the main thread. BodyAnalysis chains two picker pages and awaits the Task each
 * picker publishes on its Input, then starts a body-part analysis.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Converters;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZXing;
using ZXing.Mobile;


namespace Tormenex.Mobile.Forms.ViewModels
{
    /// <summary>
    /// Each bindable property raises PropertyChanged only when the new value differs. Strings are
    /// compared ordinally, booleans with !=, and everything else with object.Equals. So assigning a
    /// fresh new object() always notifies, while reassigning the same instance does not.
    /// </summary>
    public class AnalysisScreenViewModel : IGameSceneScreenViewModel, INotifyPropertyChanged
    {
        private string _webViewSource;
        /// <summary>
        /// Gate for clue submission. It is true while the screen is visible and no clue is being
        /// submitted, and DataScanned drops input while it is false.
        /// </summary>
        private bool _isScanEnabled;
        private bool _isNfcScanRunning;
        private bool _flashlightEnabled;
        /// <summary>
        /// Cleared while another page or an NFC listen collects input, then replaced by a new
        /// object afterwards. Two distinct objects are never equal, so each replacement raises
        /// PropertyChanged even though the value carries no data.
        /// </summary>
        private object _scanObject;
        private DelegateCommand<object> _dataScannedCommand;
        private DelegateCommand _toggleFlashlightCommand;
        private SceneListItem _scene;

        private InvestigationSceneJsonDto _sceneDefinition;
        private DelegateCommand _bodyAnalysisCommand;
        private InvestigationDto _investigation;
        private DelegateCommand _scanCodeCommand;
        private DelegateCommand _nfcCommand;
        private DelegateCommand _stopNfcCommand;
        private DelegateCommand _manualInputCommand;
        private Func<object, Task<string>> _sendMessageToWebViewHandler;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Token source of the NFC listen this screen currently owns, or null. Nfc replaces it
        /// after cancelling the previous one, and StopNfc and OnDisappearing cancel, dispose and
        /// null it. Nfc's finally compares against it to tell whether its own listen is still
        /// current.
        /// </summary>
        private CancellationTokenSource _ctsNfc;
        private readonly IGameService _gameService;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IExceptionTracker _exceptionTracker;
        public readonly LocalFileIdToPath LocalFileIdToPath;
        private readonly INfcService _nfcService;
        private readonly IResourceService _resourceService;
        private readonly IEventAggregator _eventAggregator;
        private readonly InvestigationDataStore _investigationDataStore;
        public string WebViewSource
        {
            get
            {
                return _webViewSource;
            }
            set
            {
                if (!string.Equals(_webViewSource, value, StringComparison.Ordinal))
                {
                    _webViewSource = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(WebViewSource)));
                }
            }
        }

        public bool IsScanEnabled
        {
            get
            {
                return _isScanEnabled;
            }
            set
            {
                if (_isScanEnabled != value)
                {
                    _isScanEnabled = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsScanEnabled)));
                }
            }
        }

        public bool IsNfcScanRunning
        {
            get
            {
                return _isNfcScanRunning;
            }
            set
            {
                if (_isNfcScanRunning != value)
                {
                    _isNfcScanRunning = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNfcScanRunning)));
                }
            }
        }

        public bool FlashlightEnabled
        {
            get
            {
                return _flashlightEnabled;
            }
            set
            {
                if (_flashlightEnabled != value)
                {
                    _flashlightEnabled = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(FlashlightEnabled)));
                }
            }
        }

        public object ScanObject
        {
            get
            {
                return _scanObject;
            }
            set
            {
                if (!object.Equals(_scanObject, value))
                {
                    _scanObject = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScanObject)));
                }
            }
        }

        public DelegateCommand<object> DataScannedCommand
        {
            get
            {
                return _dataScannedCommand;
            }
            set
            {
                if (!object.Equals(DataScannedCommand, value))
                {
                    _dataScannedCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataScannedCommand)));
                }
            }
        }

        public DelegateCommand ToggleFlashlightCommand
        {
            get
            {
                return _toggleFlashlightCommand;
            }
            set
            {
                if (!object.Equals(_toggleFlashlightCommand, value))
                {
                    _toggleFlashlightCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ToggleFlashlightCommand)));
                }
            }
        }

        public SceneListItem Scene
        {
            get
            {
                return _scene;
            }
            set
            {
                if (!object.Equals(_scene, value))
                {
                    _scene = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Scene)));
                }
            }
        }

        public InvestigationSceneJsonDto SceneDefinition
        {
            get
            {
                return _sceneDefinition;
            }
            set
            {
                if (!object.Equals(_sceneDefinition, value))
                {
                    _sceneDefinition = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SceneDefinition)));
                }
            }
        }

        public DelegateCommand BodyAnalysisCommand
        {
            get
            {
                return _bodyAnalysisCommand;
            }
            set
            {
                if (!object.Equals(_bodyAnalysisCommand, value))
                {
                    _bodyAnalysisCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(BodyAnalysisCommand)));
                }
            }
        }

        public InvestigationDto Investigation
        {
            get
            {
                return _investigation;
            }
            set
            {
                if (!object.Equals(_investigation, value))
                {
                    _investigation = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Investigation)));
                }
            }
        }

        public DelegateCommand ScanCodeCommand
        {
            get
            {
                return _scanCodeCommand;
            }
            set
            {
                if (!object.Equals(_scanCodeCommand, value))
                {
                    _scanCodeCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScanCodeCommand)));
                }
            }
        }

        public DelegateCommand NfcCommand
        {
            get
            {
                return _nfcCommand;
            }
            set
            {
                if (!object.Equals(_nfcCommand, value))
                {
                    _nfcCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(NfcCommand)));
                }
            }
        }

        public DelegateCommand StopNfcCommand
        {
            get
            {
                return _stopNfcCommand;
            }
            set
            {
                if (!object.Equals(_stopNfcCommand, value))
                {
                    _stopNfcCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(StopNfcCommand)));
                }
            }
        }

        public DelegateCommand ManualInputCommand
        {
            get
            {
                return _manualInputCommand;
            }
            set
            {
                if (!object.Equals(_manualInputCommand, value))
                {
                    _manualInputCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ManualInputCommand)));
                }
            }
        }

        public Func<object, Task<string>> SendMessageToWebViewHandler
        {
            get
            {
                return _sendMessageToWebViewHandler;
            }
            set
            {
                if (!object.Equals(SendMessageToWebViewHandler, value))
                {
                    _sendMessageToWebViewHandler = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SendMessageToWebViewHandler)));
                }
            }
        }

        /// <summary>
        /// Each command is created once here and wraps one private handler. The async void handlers
        /// catch their own exceptions, because an exception escaping an async void method cannot be
        /// observed by the command that invoked it.
        /// </summary>
        public AnalysisScreenViewModel(
            IGameService gameService,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IExceptionTracker exceptionTracker,
            LocalFileIdToPath localFileIdToPath,
            INfcService nfcService,
            IResourceService resourceService,
            IEventAggregator eventAggregator,
            InvestigationDataStore investigationDataStore
        )
        {
            _gameService = gameService;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _exceptionTracker = exceptionTracker;
            LocalFileIdToPath = localFileIdToPath;
            _nfcService = nfcService;
            _resourceService = resourceService;
            _eventAggregator = eventAggregator;
            _investigationDataStore = investigationDataStore;
            DataScannedCommand = new DelegateCommand<object>(DataScanned);
            ToggleFlashlightCommand = new DelegateCommand(ToggleFlashlight);
            BodyAnalysisCommand = new DelegateCommand(BodyAnalysis);

            ScanCodeCommand = new DelegateCommand(ScanCode);
            NfcCommand = new DelegateCommand(Nfc);
            StopNfcCommand = new DelegateCommand(StopNfc);
            ManualInputCommand = new DelegateCommand(ManualInput);
        }

        /// <summary>
        /// Scene must be set before this runs. A null Scene throws here and ends in the alert
        /// below, and the scan gate stays closed.
        /// </summary>
        public void OnAppearing()
        {
            try
            {
                // Without an analysis file id, WebViewSource keeps whatever it held before. With
                // one, the page is the package's index.html under a directory named after the id
                // on the loopback port, so for an id of 7 the path ends in /7_dir/index.html.
                if (Scene.AnalysisWebContentFileId.HasValue)
                {
                    WebViewSource =
                        $"http://127.0.0.1:{Constants.LocalHttpServerPort}/_appData/investigationPackages/{Constants.Backend.PackageFormatVersion}/{Scene.AnalysisWebContentFileId}_dir/index.html";
                }

                IsScanEnabled = true;
                // A new object each time, so the notification fires even when an earlier instance
                // is already set.
                ScanObject = new object();

                // Kept on while the screen is visible; OnDisappearing turns it back off.
                DeviceDisplay.KeepScreenOn = true;
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
                _dialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {e.Message}", "OK");
            }
        }

        /// <summary>
        /// Declared async void to fit the synchronous lifecycle callback, so the caller does not
        /// wait for the flashlight to go off.
        /// </summary>
        public async void OnDisappearing()
        {
            try
            {
                // Cancelling makes the pending listen in Nfc end with OperationCanceledException.
                // Nulling the field lets that call's finally reset the NFC flag and ScanObject.
                if (_ctsNfc != null)
                {
                    _ctsNfc.Cancel();
                    _ctsNfc.Dispose();
                    _ctsNfc = null;
                }

                DeviceDisplay.KeepScreenOn = false;
                IsScanEnabled = false;
                ScanObject = null;

                // The flashlight is turned off in its own try, so a device without a flashlight is
                // only tracked and does not produce an alert. FlashlightEnabled follows the light.
                try
                {
                    await Flashlight.TurnOffAsync();
                    FlashlightEnabled = false;
                }
                catch (Exception e)
                {
                    _exceptionTracker.TrackException(e);
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
                _dialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {e.Message}", "OK");
            }
        }
        /// <summary>
        /// Accepts a ZXing Result from the camera or a plain string from the other inputs. Any
        /// other type, or blank text, submits nothing but still closes and reopens the gate.
        /// </summary>
        private void DataScanned(object parameter)
        {
            // The callback runs on the main thread, so the gate check and close cannot interleave
            // between callers; only the await on ScanClue yields. For example, an NFC read
            // returning A and B posts two callbacks. If B runs while A's submission is pending, it
            // finds the gate closed and is dropped.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var submitting = false;
                try
                {
                    // IsScanEnabled acts as a gate. While one clue is being submitted, further
                    // scans are dropped rather than queued, and the call that closed the gate
                    // reopens it in the finally.
                    if (IsScanEnabled)
                    {
                        IsScanEnabled = false;
                        submitting = true;
                        string text = null;
                        if (parameter is Result result)
                        {
                            text = result.Text;
                        }
                        else if (parameter is string code)
                        {
                            text = code;
                        }

                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            await _gameService.ScanClue(text);
                        }
                    }
                }
                catch (Exception e)
                {
                    _exceptionTracker.TrackException(e);
                    _dialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {e.Message}", "OK");
                }
                finally
                {
                    // Only the call that closed the gate reopens it, so a dropped scan never
                    // reopens a gate held by another submission.
                    if (submitting)
                        IsScanEnabled = true;
                }
            });
        }

        /// <summary>
        /// FlashlightEnabled changes only after the platform call succeeds. On a device without a
        /// flashlight the flag stays as it was and the alert reports the error.
        /// </summary>
        private async void ToggleFlashlight()
        {
            try
            {
                if (!FlashlightEnabled)
                {
                    await Flashlight.TurnOnAsync();
                    FlashlightEnabled = true;
                }
                else
                {
                    await Flashlight.TurnOffAsync();
                    FlashlightEnabled = false;
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
                _dialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {e.Message}", "OK");
            }
        }

        /// <summary>
        /// Shows two picker pages in sequence: body part, then one of its aspects. Each picker's
        /// Initialize assigns a Task to the Input passed to NavigateAsync. That Task completes with
        /// the pick when the picker navigates back, or with null on cancel, which ends the flow
        /// without starting an analysis.
        /// </summary>
        private async void BodyAnalysis()
        {
            try
            {
                var bodyParts = await _gameService.GetBodyParts();
                BodyPartPickerPageViewModel.Input bodyPartPickerParams = new BodyPartPickerPageViewModel.Input { BodyParts = bodyParts };
                await _navigationService.NavigateAsync("BodyPartPickerPage", bodyPartPickerParams.AsPrism());
                // The Task is valid only after NavigateAsync returns, because the picker's
                // Initialize is what sets it.
                var selectedBodyPart = await bodyPartPickerParams.Task;
                if (selectedBodyPart != null)
                {
                    var aspects = await _gameService.GetBodyPartAspects(selectedBodyPart.Id);
                    BodyPartAspectPickerPageViewModel.Input bodyPartAspectPickerParams = new BodyPartAspectPickerPageViewModel.Input
                    {
                        BodyPartAspects = aspects
                    };
                    await _navigationService.NavigateAsync("BodyPartAspectPickerPage", bodyPartAspectPickerParams.AsPrism());
                    var selectedAspect = await bodyPartAspectPickerParams.Task;
                    if (selectedAspect != null)
                    {
                        await _gameService.StartBodyPartAnalysis(selectedBodyPart.Id, selectedAspect.Id);
                    }
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
                _dialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {e.Message}", "OK");
            }
        }


        /// <summary>
        /// ScanObject stays cleared while the code page is open and is restored in finally, whether
        /// or not a code came back. Errors here are only tracked, with no alert.
        /// </summary>
        private async void ScanCode()
        {
            try
            {
                ScanObject = null;
                ScanCodePageViewModel.Input scanCodeParams = new ScanCodePageViewModel.Input { Title = "Scan QR-Code" };
                await _navigationService.NavigateAsync("ScanCodePage", scanCodeParams.AsPrism());
                string text = await scanCodeParams.Task;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    // Passes through the same gate as camera scans, so a code entered while
                    // another clue is being submitted is dropped.
                    DataScanned(text);
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
            finally
            {
                ScanObject = new object();
            }
        }

        /// <summary>
        /// The local cts records which listen this call started. By the time the await returns,
        /// _ctsNfc may have been replaced by a later call or nulled by StopNfc or OnDisappearing.
        /// </summary>
        private async void Nfc()
        {
            CancellationTokenSource cts = null;
            try
            {
                ScanObject = null;

                // The running flag is raised only on Android but lowered on every platform in
                // finally.
                if (Device.RuntimePlatform == Device.Android)
                {
                    IsNfcScanRunning = true;
                }

                // A second tap cancels the earlier listen. When that listen resumes, its await
                // throws OperationCanceledException, and its finally finds a different _ctsNfc and
                // leaves the state to this call.
                if (_ctsNfc != null)
                {
                    _ctsNfc.Cancel();
                    _ctsNfc.Dispose();
                }

                _ctsNfc = cts = new CancellationTokenSource();

                // Listen returns all texts at once, and each non-blank one goes to DataScanned
                // separately and meets the gate there. Cancellation through the token surfaces as
                // OperationCanceledException, which is the normal way a listen stops and is
                // swallowed without tracking.
                var nfcTexts = await _nfcService.Listen(_ctsNfc.Token);
                foreach (var text in nfcTexts)
                {
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        DataScanned(text);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
            finally
            {
                // A listen started since then owns the flag and ScanObject.
                if (_ctsNfc == null || _ctsNfc == cts)
                {
                    // For example, listen 1 cancelled by a second tap finds _ctsNfc pointing at
                    // listen 2 and skips this. Listen 2 stopped by StopNfc finds null and resets.
                    IsNfcScanRunning = false;
                    ScanObject = new object();
                }
            }
        }

        /// <summary>
        /// Cancels and releases the current listen, and the pending Nfc call then resets the flag
        /// and ScanObject itself. Does nothing when no listen is active.
        /// </summary>
        private void StopNfc()
        {
            if (_ctsNfc != null)
            {
                _ctsNfc.Cancel();
                _ctsNfc.Dispose();
                _ctsNfc = null;
            }
        }

        /// <summary>
        /// Unlike ScanCode, this leaves ScanObject as it is while the text page is open. Blank
        /// input, including null, submits nothing, and errors are only tracked.
        /// </summary>
        private async void ManualInput()
        {
            try
            {
                TextInputPageViewModel.Input textInputParameters = new TextInputPageViewModel.Input
                {
                    Title = "Saisie manuelle"
                };
                await _navigationService.NavigateAsync("TextInputPage", textInputParameters.AsPrism());
                string text = await textInputParameters.Task;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    DataScanned(text);
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
