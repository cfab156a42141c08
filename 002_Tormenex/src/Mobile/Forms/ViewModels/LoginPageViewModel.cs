/*
 * Drives a login screen that another page opens to obtain an authenticated user. When the opener
 * passes an Input, Initialize creates a pending task and exposes it through that Input's Task
 * property. Authenticate logs in through UserAuthentication and navigates back with an Output
 * holding the user info, while NavigateBack goes back with an empty Output. OnNavigatedFrom then
 * completes the pending task with that Output's Result, so the awaiting opener gets the user info
 * or null. IsBusy disables both commands while a login is running.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Tormenex.Mobile.Forms.Navigation;

namespace Tormenex.Mobile.Forms.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged itself. Every setter notifies only on a real change, and the
    /// commands' ObservesProperty calls rely on those notifications to re-query CanExecute.
    /// </summary>
    public class LoginPageViewModel : INavigationAware, IInitialize, INotifyPropertyChanged
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly UserAuthentication _userAuthentication;
        private readonly FrontendPlayerAppServiceClient _frontendPlayerAppServiceClient;
        private readonly IExceptionTracker _exceptionTracker;
        [SuppressMessage("Style", "IDE0032:Utiliser la propriété automatique", Justification = "<En attente>")]
        private string _username;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Username
        {
            get { return _username; }
            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal)) //If _username == value, there is no reason to do anything
                    return;
                _username = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Username)));
            }
        }
        [SuppressMessage("Style", "IDE0032:Utiliser la propriété automatique", Justification = "<En attente>")]
        private string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal)) //If _password == value, there is no reason to do anything
                    return;
                _password = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Password)));
            }
        }
        [SuppressMessage("Style", "IDE0032:Utiliser la propriété automatique", Justification = "<En attente>")]
        private bool _isBusy;
        /// <summary>
        /// Created in Initialize and completed in OnNavigatedFrom. Its Task is the channel through
        /// which the login result reaches the opener.
        /// </summary>
        private TaskCompletionSource<UserAuthenticationInfo> _tcs;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }
        [SuppressMessage("Style", "IDE0032:Utiliser la propriété automatique", Justification = "<En attente>")]
        private DelegateCommand _authenticateCommand;

        public DelegateCommand AuthenticateCommand
        {
            get
            {
                return _authenticateCommand;
            }
            set
            {
                if (Equals(_authenticateCommand, value))
                    return;
                _authenticateCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AuthenticateCommand)));
            }
        }
        [SuppressMessage("Style", "IDE0032:Utiliser la propriété automatique", Justification = "<En attente>")]
        private DelegateCommand _navigateBackCommand;

        public DelegateCommand NavigateBackCommand
        {
            get
            {
                return _navigateBackCommand;
            }
            set
            {
                if (Equals(_navigateBackCommand, value))
                    return;
                _navigateBackCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigateBackCommand)));
            }
        }

        public LoginPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, UserAuthentication userAuthentication, FrontendPlayerAppServiceClient frontendPlayerAppServiceClient, IExceptionTracker exceptionTracker)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _userAuthentication = userAuthentication;
            _frontendPlayerAppServiceClient = frontendPlayerAppServiceClient;
            _exceptionTracker = exceptionTracker;
            // Enabled only when idle and both fields contain non-whitespace text. For example,
            // Username "a" with Password "  " keeps it disabled. A change to any of the three
            // observed properties re-evaluates this predicate.
            AuthenticateCommand = new DelegateCommand(Authenticate, () => !IsBusy && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password))
                .ObservesProperty(() => Username)
                .ObservesProperty(() => Password)
                .ObservesProperty(() => IsBusy);
            // Disabled during a login, so a back navigation with an empty Output cannot start
            // while Authenticate is still awaiting.
            NavigateBackCommand = new DelegateCommand(NavigateBack, () => !IsBusy).ObservesProperty(() => IsBusy);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Authenticate and NavigateBack both send an Output, so this branch handles either
                // exit. TrySetResult ignores any attempt after the task is already complete.
                if (parameters.As<Output>(out var output))
                {
                    _tcs.TrySetResult(output.Result);
                }
            }
            catch (Exception e)
            {
                // The exception is tracked, not rethrown, so it never propagates out of the
                // navigation callback.
                _exceptionTracker.TrackException(e);
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Without an Input, no task source is created here. A second Input replaces any
            // earlier source.
            if (parameters.As<Input>(out var input))
            {
                _tcs = new TaskCompletionSource<UserAuthenticationInfo>();
                input.Task = _tcs.Task;
            }
        }

        /// <summary>
        /// Because this is async void, every failure has to be handled here. The finally block
        /// clears IsBusy after success or failure, which re-enables both commands.
        /// </summary>
        public async void Authenticate()
        {
            try
            {
                IsBusy = true;
                await _userAuthentication.Authenticate(Username, Password);
                // UserInfo is read only after Authenticate has completed without throwing.
                var parameters = new Output { Result = _userAuthentication.UserInfo }.AsPrism();
                await _navigationService.GoBackAsync(parameters);
            }
            catch (Exception e)
            {
                // Any failure in the try block, including one from GoBackAsync, shows this same
                // alert and is then reported to the tracker.
                _pageDialogService.DisplayAlertAsync("Erreur", "Erreur lors de la connexion (mauvais e-mail / mot de passe ?)", "OK");
                _exceptionTracker.TrackException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void NavigateBack()
        {
            // An Output with no Result makes OnNavigatedFrom complete the opener's task with null.
            _navigationService.GoBackAsync(new Output().AsPrism());
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Supplied by the opening page; Initialize fills in Task.
        /// </summary>
        public class Input : NavigationData
        {
            public Task<UserAuthenticationInfo> Task { get; set; }
        }

        /// <summary>
        /// Sent back on the way out. Result stays null when the user leaves through NavigateBack.
        /// </summary>
        public class Output : NavigationData
        {
            public UserAuthenticationInfo Result { get; set; }
        }
    }
}
