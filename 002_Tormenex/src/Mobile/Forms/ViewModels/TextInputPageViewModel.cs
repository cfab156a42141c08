/*
 * Runs a text entry page that returns the typed text to the page that opened it, using the same
 * handshake as the scanner: Initialize creates a completion source and puts its Task into the
 * caller's Input, and OnNavigatedFrom completes it with _result when the page leaves with an
 * Output. Validate and Cancel share the IsBusy flag, so only one of them runs at a time and
 * repeated taps are ignored until it finishes.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using PropertyChanged;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class TextInputPageViewModel : INavigationAware, IInitialize, INotifyPropertyChanged
    {
        #region Input / Output class for navigation
        public class Input : NavigationData
        {
            public string Title { get; set; }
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

        /// <summary>
        /// Set only by Validate, so a cancel without an earlier validation completes the task with
        /// null.
        /// </summary>
        [DoNotNotify]
        private string _result;

        public string Title { get; set; }
        /// <summary>
        /// Starts as null, so validating before anything is entered returns null as well.
        /// </summary>
        public string Text { get; set; }
        public bool IsBusy { get; set; }

        public DelegateCommand ValidateCommand { get; protected set; }
        public DelegateCommand CancelCommand { get; protected set; }

        private readonly INavigationService _navigationService;

        private readonly IPageDialogService _pageDialogService;

        private readonly IExceptionTracker _exceptionTracker;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public TextInputPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IExceptionTracker exceptionTracker
        )
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _exceptionTracker = exceptionTracker;
            ValidateCommand = new DelegateCommand(Validate);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Departures without an Output, such as navigating forward to another page, leave
                // the task pending.
                if (parameters.Is<Output>())
                    _tcs.TrySetResult(_result);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            if (parameters.As<Input>(out Input input))
            {
                Title = input.Title;
                _tcs = new TaskCompletionSource<string>();
                input.Task = _tcs.Task;
            }
        }

        private async void Validate()
        {
            // Éviter  le spam
            var validating = false;
            try
            {
                if (!IsBusy)
                {
                    IsBusy = true;
                    validating = true;

                    // IsBusy is already true during this wait, so taps on Validate or Cancel in
                    // these 500 ms return without acting.
                    await Task.Delay(500);

                    // Copied before going back because OnNavigatedFrom, which runs as the page
                    // leaves, completes the task from _result.
                    _result = Text;
                    await _navigationService.GoBackAsync(new Output { Result = Text }.AsPrism());
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                // On failure the page stays open, and once finally clears IsBusy another
                // validation can be attempted.
                _pageDialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
            finally
            {
                // Only the tap that set the flag clears it.
                if (validating)
                    IsBusy = false;
            }
        }

        private async void Cancel()
        {
            var cancelling = false;
            try
            {
                // Like Validate, ignored while a validation or a cancel is in progress.
                if (!IsBusy)
                {
                    IsBusy = true;
                    cancelling = true;
                    await Task.Delay(500);
                    // The empty Output still makes OnNavigatedFrom complete the task, so the
                    // caller's await ends instead of waiting on.
                    await _navigationService.GoBackAsync(new Output().AsPrism());
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                _pageDialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
            finally
            {
                if (cancelling)
                    IsBusy = false;
            }
        }
    }
}
