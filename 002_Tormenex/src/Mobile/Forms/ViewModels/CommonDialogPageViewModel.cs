/*
 * Runs a popup dialog that shows a title, a message, an optional image or video and an optional
 * ordered list of choices, then reports the chosen choice back. Initialize reads an Input
 * navigation parameter and fills the bindable properties. It also creates a TaskCompletionSource
 * and puts its task on Input.Task so the answer can be awaited. SelectChoice tracks the picked
 * item, and ValidateCommand navigates back with an Output. OnNavigatedFrom completes the task with
 * that Output, so Initialize must have run first, because it is what creates _tcs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Utils;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class CommonDialogPageViewModel : INavigationAware, IInitialize, INotifyPropertyChanged
    {
        private readonly INavigationService _navigationService;
        private readonly InvestigationDataStore _investigationDataStore;
        private readonly IResourceService _resourceService;
        private readonly IExceptionTracker _exceptionTracker;

        /// <summary>
        /// Carried unchanged from Input to Output, so the result names the clue the answer belongs
        /// to.
        /// </summary>
        private InvestigationClueJsonDto _clue;
        /// <summary>
        /// A new one is made on each Initialize. TrySetResult means only the first result reaches
        /// the awaiting code, and later ones are ignored.
        /// </summary>
        private TaskCompletionSource<Output> _tcs;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal)) return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private Guid? _imageFileId;
        public Guid? ImageFileId
        {
            get { return _imageFileId; }
            set
            {
                if (Equals(ImageFileId, value)) return;
                _imageFileId = value;
                OnPropertyChanged(nameof(ImageFileId));
            }
        }

        private Guid? _videoFileId;
        public Guid? VideoFileId
        {
            get { return _videoFileId; }
            set
            {
                if (Equals(VideoFileId, value)) return;
                _videoFileId = value;
                OnPropertyChanged(nameof(VideoFileId));
            }
        }

        private string _webViewSource;
        public string WebViewSource
        {
            get { return _webViewSource; }
            set
            {
                if (string.Equals(_webViewSource, value, StringComparison.Ordinal)) return;
                _webViewSource = value;
                OnPropertyChanged(nameof(WebViewSource));
            }
        }

        private string _investigationAssetsDirectoryPath;
        public string InvestigationAssetsDirectoryPath
        {
            get { return _investigationAssetsDirectoryPath; }
            set
            {
                if (string.Equals(_investigationAssetsDirectoryPath, value, StringComparison.Ordinal)) return;
                _investigationAssetsDirectoryPath = value;
                OnPropertyChanged(nameof(InvestigationAssetsDirectoryPath));
            }
        }

        private Func<object, Task<string>> _sendMessageToWebViewHandler;
        public Func<object, Task<string>> SendMessageToWebViewHandler
        {
            get { return _sendMessageToWebViewHandler; }
            set
            {
                if (Equals(SendMessageToWebViewHandler, value)) return;
                _sendMessageToWebViewHandler = value;
                OnPropertyChanged(nameof(SendMessageToWebViewHandler));
            }
        }

        private int _imageHeight;
        public int ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                if (_imageHeight == value) return;
                _imageHeight = value;
                OnPropertyChanged(nameof(ImageHeight));
            }
        }

        private List<ListViewItem<InvestigationClueChoiceJsonDto>> _choices;
        public List<ListViewItem<InvestigationClueChoiceJsonDto>> Choices
        {
            get { return _choices; }
            set
            {
                if (Equals(Choices, value)) return;
                _choices = value;
                OnPropertyChanged(nameof(Choices));
            }
        }

        private InvestigationClueChoiceJsonDto _selectedChoice;
        public InvestigationClueChoiceJsonDto SelectedChoice
        {
            get { return _selectedChoice; }
            set
            {
                if (Equals(_selectedChoice, value)) return;
                _selectedChoice = value;
                OnPropertyChanged(nameof(SelectedChoice));
            }
        }

        private DelegateCommand<ListViewItem<InvestigationClueChoiceJsonDto>> _selectChoiceCommand;
        public DelegateCommand<ListViewItem<InvestigationClueChoiceJsonDto>> SelectChoiceCommand
        {
            get { return _selectChoiceCommand; }
            set
            {
                if (Equals(SelectChoiceCommand, value)) return;
                _selectChoiceCommand = value;
                OnPropertyChanged(nameof(SelectChoiceCommand));
            }
        }

        private DelegateCommand _validateCommand;
        public DelegateCommand ValidateCommand
        {
            get { return _validateCommand; }
            set
            {
                if (Equals(_validateCommand, value)) return;
                _validateCommand = value;
                OnPropertyChanged(nameof(ValidateCommand));
            }
        }

        #endregion Properties

        public CommonDialogPageViewModel(
            INavigationService navigationService,
            InvestigationDataStore investigationDataStore,
            IResourceService resourceService, IExceptionTracker exceptionTracker)
        {
            _navigationService = navigationService;
            _investigationDataStore = investigationDataStore;
            _resourceService = resourceService;
            _exceptionTracker = exceptionTracker;

            SelectChoiceCommand = new DelegateCommand<ListViewItem<InvestigationClueChoiceJsonDto>>(SelectChoice);
            // The command is enabled when there is nothing to pick (Choices null or empty) or when
            // a choice is selected. For example, with three choices and none picked it is
            // disabled, and once SelectChoice sets SelectedChoice it becomes enabled.
            // ObservesProperty re-checks this when Choices or SelectedChoice raise
            // PropertyChanged, which their setters do.
            ValidateCommand = new DelegateCommand(Validate, () =>
                    Choices == null ||
                    !Choices.Any() ||
                    SelectedChoice != null)
                .ObservesProperty(() => Choices)
                .ObservesProperty(() => SelectedChoice);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // The task is completed only when the parameters carry an Output, as Validate
                // sends. Leaving the dialog any other way sets no result here. If Initialize never
                // received an Input, _tcs is null and the resulting exception goes to the tracker.
                if (parameters.As(out Output result))
                    _tcs.TrySetResult(result);
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
        }

        /// <summary>
        /// Everything is set up in Initialize; nothing depends on this callback.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            try
            {
                if (parameters.As(out Input input))
                {
                    // Strips the "{{" and "}}" markers but keeps the text between them. For
                    // example, "Find {{the key}}" becomes "Find the key". A null title or message
                    // stays null.
                    Title = input.Title?.Replace("{{", "")?.Replace("}}", "");
                    Message = input.Message?.Replace("{{", "")?.Replace("}}", "");
                    ImageFileId = input.ImageFileId;
                    VideoFileId = input.VideoFileId;
                    _clue = input.Clue;
                    // Choices are sorted by Order and wrapped in ListViewItem so each can show its
                    // selection state. A null list stays null, and ValidateCommand then needs no
                    // selection.
                    Choices = input.Choices != null
                        ? input.Choices
                            .OrderBy(o => o.Order)
                            .Select(o => new ListViewItem<InvestigationClueChoiceJsonDto>
                            {
                                Content = o
                            }).ToList()
                        : null;
                    // The task is exposed through the Input object this method received and
                    // completed later in OnNavigatedFrom.
                    _tcs = new TaskCompletionSource<Output>();
                    input.Task = _tcs.Task;

                    // Only a video needs the web view. The packages directory becomes a file URI,
                    // and the page points at the local web app's videoPlayer route with the video
                    // id in the fragment, as in "<LocalWebViewUrl>#/videoPlayer/<guid>".
                    if (VideoFileId.HasValue)
                    {
                        InvestigationAssetsDirectoryPath =
                            new Uri(_investigationDataStore.GetInvestigationLocalPackagesDirectory()).AbsoluteUri;
                        WebViewSource =
                            new Uri($"{Constants.LocalWebViewUrl}#/videoPlayer/{VideoFileId.Value}").AbsoluteUri;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are reported and swallowed. Properties set before the failure keep their
                // values, and _tcs may not exist yet.
                _exceptionTracker.TrackException(e);
            }
        }

        /// <summary>
        /// Clears IsSelected on every item in Choices, then marks the tapped item. Setting
        /// SelectedChoice to its Content re-evaluates ValidateCommand.
        /// </summary>
        private void SelectChoice(ListViewItem<InvestigationClueChoiceJsonDto> choiceListItem)
        {
            foreach (var item in Choices)
            {
                item.IsSelected = false;
            }

            choiceListItem.IsSelected = true;
            SelectedChoice = choiceListItem.Content;
        }

        /// <summary>
        /// Going back passes the Output to this page's OnNavigatedFrom, which completes the
        /// awaiting task. SelectedChoice is null when the dialog had no choices.
        /// </summary>
        private async void Validate()
        {
            await _navigationService.GoBackAsync(new Output
            {
                Clue = _clue,
                SelectedChoice = SelectedChoice
            }.AsPrism());
        }

        /// <summary>
        /// Raised by every property setter above only when the value actually changes. This drives
        /// both the bindings and ValidateCommand's ObservesProperty checks.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sent by the opener of the dialog. Task is filled in by Initialize, not by the sender.
        /// </summary>
        public class Input : NavigationData
        {
            public string Title { get; set; }
            public string Message { get; set; }
            public Guid? VideoFileId { get; set; }
            public Guid? ImageFileId { get; set; }
            public InvestigationClueJsonDto Clue { get; set; }
            public List<InvestigationClueChoiceJsonDto> Choices { get; set; }
            public Task<Output> Task { get; set; }
        }

        /// <summary>
        /// Returned on GoBackAsync and also used as the result of the Input.Task.
        /// </summary>
        public class Output : NavigationData
        {
            public InvestigationClueJsonDto Clue { get; set; }
            public InvestigationClueChoiceJsonDto SelectedChoice { get; set; }
        }
    }
}
