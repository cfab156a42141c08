/*
 * Runs a code-scanning page that hands its result back to the page that opened it. The caller
 * passes an Input, Initialize creates a completion source and writes its Task into that Input, and
 * the caller awaits that task. The result is set only when the page leaves with an Output: a scan
 * or a manual entry stores the code in _code and goes back, and OnNavigatedFrom then completes the
 * task with _code. Cancel goes back with an empty Output, so the task completes with whatever
 * _code holds, which is null if nothing was read.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using PropertyChanged;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Xamarin.Essentials;
using ZXing;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class ScanCodePageViewModel : INavigationAware, IInitialize, INotifyPropertyChanged
    {
        #region Input / Output class for navigation
        public class Input : NavigationData
        {
            public string Title { get; set; }
            public bool ManualInputDisabled { get; set; }
            /// <summary>
            /// Filled in by Initialize, not by the caller; the caller awaits it after navigating
            /// here.
            /// </summary>
            public Task<string> Task { get; set; }
        }

        public class Output : NavigationData
        {
            public string Result { get; set; }
        }
        #endregion

        #region Properties

        [DoNotNotify]
        private TaskCompletionSource<string> _tcs;

        [DoNotNotify]
        private string _code;

        public string Title { get; set; }

        public bool IsScanEnabled { get; set; }

        public bool IsTorchOn { get; set; }

        public bool ManualInputDisabled { get; set; }

        public DelegateCommand<Result> DataScannedCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand ManualInputCommand { get; set; }

        public DelegateCommand ToggleFlashlightCommand { get; set; }

        private readonly INavigationService _navigationService;

        private readonly IExceptionTracker _exceptionTracker;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public ScanCodePageViewModel(
            INavigationService navigationService,
            IExceptionTracker exceptionTracker)
        {
            _navigationService = navigationService;
            _exceptionTracker = exceptionTracker;
            DataScannedCommand = new DelegateCommand<Result>(DataScanned);
            CancelCommand = new DelegateCommand(Cancel);
            ManualInputCommand = new DelegateCommand(ManualInput);
            ToggleFlashlightCommand = new DelegateCommand(ToggleFlashlight);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Leaving also happens when manual input opens the text page, so scanning and the
                // torch are switched off then too; that page's Input is not an Output, so the task
                // stays pending.
                IsScanEnabled = false;
                IsTorchOn = false;
                // TrySetResult keeps the first result, so a later departure with an Output does
                // not throw.
                if (parameters.Is<Output>())
                    _tcs.TrySetResult(_code);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
            
        }

        /// <summary>
        /// Also runs when the text input page goes back here, so scanning resumes after manual
        /// input is cancelled or left blank.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Scans arriving in the first 500 ms after arrival are ignored by DataScanned because
            // IsScanEnabled is still false.
            await Task.Delay(500);
            IsScanEnabled = true;
        }
        public void Initialize(INavigationParameters parameters)
        {
            if (parameters.As<Input>(out Input input))
            {
                Title = input.Title;
                ManualInputDisabled = input.ManualInputDisabled;
                _tcs = new TaskCompletionSource<string>();
                input.Task = _tcs.Task;
            }
        }

        private void DataScanned(Result parameter)
        {
            // Queued to the main thread so the check and set of IsScanEnabled run for one scan at
            // a time.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Disabled first so further scans that arrive before the page closes, even
                    // those already queued here, are not handled as a second result.
                    if (!IsScanEnabled)
                        return;
                    IsScanEnabled = false;
                    // Stored before going back because OnNavigatedFrom reads _code, not the
                    // Output, to complete the task.
                    _code = parameter.Text;
                    await _navigationService.GoBackAsync(new Output { Result = _code }.AsPrism());
                }
                catch (Exception ex)
                {
                    _exceptionTracker.TrackException(ex);
                }
            });

        }

        private async void Cancel()
        {
            await _navigationService.GoBackAsync(new Output().AsPrism());
        }

        private async void ManualInput()
        {
            try
            {
                var textInputParameters = new TextInputPageViewModel.Input
                {
                    Title = "Saisie manuelle"
                };
                await _navigationService.NavigateAsync("TextInputPage", textInputParameters.AsPrism());
                // Waits until the text page leaves with its Output; a cancel there yields null.
                var inputText = await textInputParameters.Task;

                // A blank or cancelled entry leaves the scanner open and _code unchanged.
                if (!string.IsNullOrWhiteSpace(inputText))
                {
                    _code = inputText;
                    await _navigationService.GoBackAsync(new Output { Result = inputText }.AsPrism());
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        private void ToggleFlashlight()
        {
            try
            {
                IsTorchOn = !IsTorchOn;
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }
    }
}
