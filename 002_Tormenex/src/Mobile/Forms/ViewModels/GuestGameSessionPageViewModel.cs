/*
 * Runs the guest side of a multiplayer game session: it listens for broadcast messages, keeps the
 * log entries and scene groups it receives keyed by id, and pushes a snapshot of them to a web
 * view about once a second when something has changed. OnNavigatedTo creates a fresh message
 * dictionary and a cancellation source, starts the send loop and the listener with the same token,
 * and takes the web view source from the Input host. OnMessageReceived writes into the shared
 * dictionary and stamps _newDataDate. The loop sends only when that stamp is newer than
 * _lastWebviewUpdate. OnNavigatedFrom cancels the token, which ends both the loop and the
 * listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services.Multiplayer;
using Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class GuestGameSessionPageViewModel : INavigationAware, IInitialize, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Supplied by whatever binds to this property; the send loop awaits the returned task and
        /// ignores the string it yields.
        /// </summary>
        private Func<object, Task<string>> _sendMessageToWebViewHandler;
        private string _webViewSource;
        private DelegateCommand _navigateBackCommand;
        private string _investigationAssetsDirectoryPath;

        /// <summary>
        /// Created on each navigation to the page and cancelled on leaving, so each visit gets its
        /// own loop and listener.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Log entries are keyed by their log entry id and scene groups by their scene id, so both
        /// kinds share one Guid key space.
        /// </summary>
        private Dictionary<Guid, BroadcastMessage> _messages;
        /// <summary>
        /// Time of the last change to _messages, written by OnMessageReceived and compared by the
        /// loop against _lastWebviewUpdate.
        /// </summary>
        private DateTime _newDataDate;
        private DateTime _lastWebviewUpdate;

        private readonly INavigationService _navigationService;
        private readonly MultiplayerClient _multiplayerClient;
        private readonly IResourceService _resourceService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IExceptionTracker _exceptionTracker;
        private readonly InvestigationDataStore _investigationDataStore;

        #endregion

        #region Properties

        public Func<object, Task<string>> SendMessageToWebViewHandler
        {
            get { return _sendMessageToWebViewHandler; }
            set
            {
                if (Equals(SendMessageToWebViewHandler, value))
                    return;

                _sendMessageToWebViewHandler = value;
                OnPropertyChanged(nameof(SendMessageToWebViewHandler));
            }
        }

        public string WebViewSource
        {
            get { return _webViewSource; }
            set
            {
                if (string.Equals(_webViewSource, value))
                    return;

                _webViewSource = value;
                OnPropertyChanged(nameof(WebViewSource));
            }
        }

        public string InvestigationAssetsDirectoryPath
        {
            get { return _investigationAssetsDirectoryPath; }
            set
            {
                if (string.Equals(_investigationAssetsDirectoryPath, value))
                    return;

                _investigationAssetsDirectoryPath = value;
                OnPropertyChanged(nameof(InvestigationAssetsDirectoryPath));
            }
        }

        public DelegateCommand NavigateBackCommand
        {
            get { return _navigateBackCommand; }
            set
            {
                if (Equals(_navigateBackCommand, value))
                    return;

                _navigateBackCommand = value;
                OnPropertyChanged(nameof(NavigateBackCommand));
            }
        }

        #endregion

        public GuestGameSessionPageViewModel(INavigationService navigationService,
            MultiplayerClient multiplayerClient,
            IResourceService resourceService,
            IPageDialogService pageDialogService,
            IExceptionTracker exceptionTracker, InvestigationDataStore investigationDataStore)
        {
            _navigationService = navigationService;
            _multiplayerClient = multiplayerClient;
            _resourceService = resourceService;
            _pageDialogService = pageDialogService;
            _exceptionTracker = exceptionTracker;
            _investigationDataStore = investigationDataStore;

            NavigateBackCommand = new DelegateCommand(NavigateBack);
        }

        #region Implementation of INavigationAware

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // After the first leave, _cts is null, so a second call does nothing.
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // A new dictionary on each arrival drops messages from an earlier visit.
            _messages = new Dictionary<Guid, BroadcastMessage>();

            _cts = new CancellationTokenSource();
            // Not awaited: the async void loop returns here at its first await and keeps running
            // until the token is cancelled.
            SendToWebViewLoop(_cts.Token);
            // The listener's task is discarded; received messages arrive through
            // OnMessageReceived.
            _ = _multiplayerClient.Listen(OnMessageReceived, _cts.Token);

            if(parameters.As<Input>(out var input))
            {
                // A null Host becomes an empty source rather than null.
                WebViewSource = input.Host ?? "";
            }
        }

        #endregion

        #region Implementation of IInitialize

        public void Initialize(INavigationParameters parameters)
        {
            try
            {
                if(parameters.Is<Input>())
                {
                    // A failure in the data store is only tracked, and the path keeps its previous
                    // value.
                    InvestigationAssetsDirectoryPath = _investigationDataStore.GetInvestigationLocalPackagesDirectory();
                }
            }
            catch (Exception exception)
            {
                _exceptionTracker.TrackException(exception);
            }
        }

        #endregion

        private void NavigateBack()
        {
            _navigationService.GoBackAsync();
        }

        private async void SendToWebViewLoop(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    try
                    {
                        // _lastWebviewUpdate is set from this copy, not the field, so a message
                        // that lands during the send keeps a later date and causes another send on
                        // the next tick.
                        var newDataDate = _newDataDate; // To freeze the data date
                        if (newDataDate > _lastWebviewUpdate)
                        {
                            // The handler gets a copy, so the receiver can keep adding to
                            // _messages while the snapshot is in use.
                            await SendMessageToWebViewHandler?.Invoke(new Dictionary<Guid, BroadcastMessage>(_messages));
                            _lastWebviewUpdate = newDataDate;
                        }
                    }
                    catch (Exception exception)
                    {
                        // Catching here keeps the loop alive after a failed send;
                        // _lastWebviewUpdate is not advanced, so the same data is tried again one
                        // tick later.
                        _exceptionTracker.TrackException(exception);
                    }

                    // The delay does not take the token, so after cancellation the loop exits at
                    // the next while check, up to a second later.
                    await Task.Delay(1000);
                }
            }
            catch (Exception exception)
            {
                _exceptionTracker.TrackException(exception);
            }
        }

        private void OnMessageReceived(BroadcastMessage broadcastMessage, string type, string ipAddress)
        {
            try
            {
                var now = DateTime.Now;

                // The sender's IP address overwrites any origin carried in the message.
                broadcastMessage.Origin = ipAddress;
                if (broadcastMessage is LogEntryBroadcastMessage logEntryBroadcastMessage)
                {
                    if (!_messages.ContainsKey(logEntryBroadcastMessage.LogEntry.Id))
                    {
                        _messages.Add(logEntryBroadcastMessage.LogEntry.Id, broadcastMessage);
                        _newDataDate = now;
                    }
                    else
                    {
                        var existingLogEntryBroadcastMessage = (LogEntryBroadcastMessage) _messages[logEntryBroadcastMessage.LogEntry.Id];
                        // A repeat with the same title and text leaves both the message and
                        // _newDataDate unchanged, so nothing is resent; a changed title or text
                        // replaces the stored message and triggers a send.
                        if (existingLogEntryBroadcastMessage.LogEntry.Title != logEntryBroadcastMessage.LogEntry.Title
                            || existingLogEntryBroadcastMessage.LogEntry.Text != logEntryBroadcastMessage.LogEntry.Text)
                        {
                            _messages[logEntryBroadcastMessage.LogEntry.Id] = broadcastMessage;
                            _newDataDate = now;
                        }
                    }
                }
                else if (broadcastMessage is LogSceneGroupBroadcastMessage logSceneBroadcastMessage)
                {
                    // Scene groups are stored once; later messages with the same scene id are
                    // ignored. Any other message type is not stored.
                    if (!_messages.ContainsKey(logSceneBroadcastMessage.SceneId))
                    {
                        _messages.Add(logSceneBroadcastMessage.SceneId, broadcastMessage);
                        _newDataDate = now;
                    }
                }
            }
            catch (Exception exception)
            {
                _exceptionTracker.TrackException(exception);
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
            /// <summary>
            /// Becomes the WebViewSource when the page is navigated to.
            /// </summary>
            public string Host { get; set; }
        }
    }
}
