/*
 * Prompts for a code and returns it to the page that opened it through a Task. Initialize reads
 * CodeLength and Keyboard from the Input, creates a TaskCompletionSource and puts its Task on that
 * same Input object, which the caller can then await. Validate stores Code in _result and goes
 * back with an Output. Cancel goes back with an empty Output. OnNavigatedFrom completes the task
 * with _result when the leaving parameters are an Output, giving the entered code after validation
 * and null if only Cancel was used.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class UnlockableObjectPasswordPageViewModel : INavigationAware, IInitialize, INotifyPropertyChanged
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IExceptionTracker _exceptionTracker;

        #region Fields

        private bool _isBusy;
        private string _code;
        private int _codeLength;
        private Keyboard _keyboard;
        private DelegateCommand _validateCommand;
        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Created in Initialize; its Task is handed out through Input.Task and completed in
        /// OnNavigatedFrom.
        /// </summary>
        private TaskCompletionSource<string> _tcs;
        /// <summary>
        /// Set only by Validate, so after a plain cancel the awaiting caller receives null.
        /// </summary>
        private string _result;

        #endregion

        #region Properties

        /// <summary>
        /// Both commands check this and return early, so only one command runs during its
        /// half-second delay.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value))
                    return;

                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// Taken from Input and exposed for the view to bind.
        /// </summary>
        public int CodeLength
        {
            get { return _codeLength; }
            set
            {
                if (_codeLength == value)
                    return;

                _codeLength = value;
                OnPropertyChanged(nameof(CodeLength));
            }
        }

        public Keyboard Keyboard
        {
            get { return _keyboard; }
            set
            {
                if (Equals(_keyboard, value))
                    return;

                _keyboard = value;
                OnPropertyChanged(nameof(Keyboard));
            }
        }

        public DelegateCommand ValidateCommand
        {
            get { return _validateCommand; }
            set
            {
                if (Equals(_validateCommand, value))
                    return;

                _validateCommand = value;
                OnPropertyChanged(nameof(ValidateCommand));
            }
        }

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(_cancelCommand, value))
                    return;

                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        #endregion

        public UnlockableObjectPasswordPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            IExceptionTracker exceptionTracker)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _exceptionTracker = exceptionTracker;

            ValidateCommand = new DelegateCommand(Validate);
            CancelCommand = new DelegateCommand(Cancel);
        }

        #region Implementation of INavigationAware

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                if (parameters.Is<Output>())
                {
                    // TrySetResult ignores any later attempt once the task is completed, so the
                    // caller's task gets one result.
                    _tcs.TrySetResult(_result);
                }
            }
            catch (Exception exception)
            {
                _exceptionTracker.TrackException(exception);
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        #endregion

        #region Implementation of IInitialize

        public void Initialize(INavigationParameters parameters)
        {
            try
            {
                // The caller reaches the task through the Input object it passed in, so setting
                // its Task property is what connects the two pages.
                if (parameters.As<Input>(out var inputParam))
                {
                    CodeLength = inputParam.CodeLength;
                    Keyboard = inputParam.Keyboard;

                    _tcs = new TaskCompletionSource<string>();

                    inputParam.Task = _tcs.Task;
                }
            }
            catch (Exception exception)
            {
                _exceptionTracker.TrackException(exception);
                // The user sees the exception message in the alert, and the page stays open.
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + exception.Message, "OK");
            }
        }

        #endregion

        private async void Validate()
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;
                // A half-second pause before the page leaves; the command does nothing while it
                // lasts.
                await Task.Delay(500);

                // _result is assigned before navigating back so that OnNavigatedFrom, run while
                // leaving, can hand it to the task.
                _result = Code;
                // The Output also carries the code as Result for receivers that read the
                // navigation parameters instead of the task.
                _navigationService.GoBackAsync(new Output {Result = Code}.AsPrism());
            }
            catch (Exception exception)
            {
                _exceptionTracker.TrackException(exception);
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + exception.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void Cancel()
        {
            try
            {
                if (IsBusy)
                    return;

                IsBusy = true;
                await Task.Delay(500);

                // An Output with no Result still leads OnNavigatedFrom to complete the task, using
                // whatever _result holds.
                _navigationService.GoBackAsync(new Output().AsPrism());
            }
            catch (Exception exception)
            {
                _exceptionTracker.TrackException(exception);
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + exception.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public class Input : NavigationData
        {
            public int CodeLength { get; set; }
            public Keyboard Keyboard { get; set; }
            /// <summary>
            /// Filled in by Initialize rather than by the caller.
            /// </summary>
            public Task<string> Task { get; set; }
        }

        /// <summary>
        /// An Output in the leaving parameters is what makes OnNavigatedFrom complete the task.
        /// </summary>
        public class Output : NavigationData
        {
            public string Result { get; set; }
        }
    }
}
