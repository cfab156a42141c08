/*
 * Lets the user pick one body-part aspect from a list and hands the choice back to the page that
 * opened it. The caller passes an Input holding the aspects. Initialize sorts them by Title and
 * stores a new Task on that same Input, which the caller awaits. Choosing an item or cancelling
 * navigates back with an Output, and OnNavigatedFrom completes the Task with the chosen item, or
 * with null when none was chosen.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using Prism.Ioc;
using System;


namespace Tormenex.Mobile.Forms.ViewModels
{
    public class BodyPartAspectPickerPageViewModel : INavigationAware, INavigatedAware, IInitialize, INotifyPropertyChanged
    {
        public class Input : NavigationData
        {
            public List<BodyPartAspectItem> BodyPartAspects { get; set; }
            public Task<BodyPartAspectItem> Task { get; set; }
            public Input()
            {
            }
        }
        public class Output : NavigationData
        {
            public BodyPartAspectItem Result { get; set; }
            public Output()
            {
            }
        }
        private List<BodyPartAspectItem> _bodyPartAspects;
        private BodyPartAspectItem _selectedBodyPartAspect;
        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Created by each Initialize that receives an Input. If no Input arrived it stays null,
        /// and OnNavigatedFrom then throws and only tracks the error.
        /// </summary>
        private TaskCompletionSource<BodyPartAspectItem> _tcs;
        /// <summary>
        /// The item picked before leaving. It stays null after Cancel, which is how a cancel
        /// reaches the caller as a null result.
        /// </summary>
        private BodyPartAspectItem _result;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IExceptionTracker _exceptionTracker;
        public List<BodyPartAspectItem> BodyPartAspects
        {
            get
            {
                return _bodyPartAspects;
            }
            set
            {
                if (!object.Equals(BodyPartAspects, value))
                {
                    _bodyPartAspects = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(BodyPartAspects)));
                }
            }
        }

        public BodyPartAspectItem SelectedBodyPartAspect
        {
            get
            {
                return _selectedBodyPartAspect;
            }
            // The change handler runs before PropertyChanged is raised and resets the selection to
            // null. For a pick of item X, the view is notified of null by the inner set and
            // notified again while the value is still null, so the list shows no selection after a
            // pick.
            set
            {
                if (!object.Equals(_selectedBodyPartAspect, value))
                {
                    _selectedBodyPartAspect = value;
                    OnSelectedBodyPartAspectChanged();
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedBodyPartAspect)));
                }
            }
        }

        public DelegateCommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                if (!object.Equals(_cancelCommand, value))
                {
                    _cancelCommand = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CancelCommand)));
                }
            }
        }

        public BodyPartAspectPickerPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IExceptionTracker exceptionTracker)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _exceptionTracker = exceptionTracker;
            CancelCommand = new DelegateCommand(Cancel);
        }

        /// <summary>
        /// Completes the caller's Task only when the outgoing parameters carry an Output, which
        /// both the pick and Cancel paths send. TrySetResult leaves an already completed Task
        /// untouched instead of throwing.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                if (parameters.Is<Output>())
                {
                    _tcs.TrySetResult(_result);
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            try
            {
                if (parameters.As(out Input input))
                {
                    // OrderBy keeps items with equal titles in their input order. A null list
                    // throws, shows the alert and leaves the caller's Task unset.
                    BodyPartAspects = (from o in input.BodyPartAspects
                                       orderby o.Title
                                       select o).ToList();

                    _tcs = new TaskCompletionSource<BodyPartAspectItem>();
                    input.Task = _tcs.Task;
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
                _dialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {e.Message}", "OK");
            }
        }

        /// <summary>
        /// Public, but driven by the SelectedBodyPartAspect setter. The nested null assignment it
        /// makes finds nothing selected and returns at once.
        /// </summary>
        public void OnSelectedBodyPartAspectChanged()
        {
            try
            {
                if (SelectedBodyPartAspect != null)
                {
                    var selectedItem = SelectedBodyPartAspect;
                    SelectedBodyPartAspect = null;
                    // Stored before navigating back, so OnNavigatedFrom can read it when it
                    // completes the Task.
                    _result = selectedItem;
                    _navigationService.GoBackAsync(new Output { Result = selectedItem }.AsPrism());
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
        }
        /// <summary>
        /// Sends an Output without a Result, so OnNavigatedFrom completes with whatever _result
        /// holds, which is null if nothing was picked.
        /// </summary>
        private void Cancel()
        {
            _navigationService.GoBackAsync(new Output().AsPrism());
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
