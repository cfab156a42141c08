/*
 * Drives a drill-down picker over a tree of body parts and hands the chosen leaf back to the
 * caller through a task. Initialize reads an Input, shows its list, and writes a pending task onto
 * that same Input object. Picking an item with sub-parts pushes the current list onto a stack and
 * shows the children, and the parent command pops the stack to go back up. Picking a leaf records
 * it and navigates back with an Output. When the page is left with Output parameters, the pending
 * task completes with the recorded item, or null if no leaf was picked.
 */
using PropertyChanged;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class BodyPartPickerPageViewModel : INavigationAware, IInitialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<BodyPartItem> BodyParts
        {
            get
            {
                return _bodyParts;
            }
            set
            {
                // List does not override Equals, so this compares references: assigning a
                // different list with the same items still raises the change.
                if (Equals(BodyParts, value))
                    return;
                _bodyParts = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BodyParts)));
            }
        }

        public BodyPartItem SelectedBodyPart
        {
            get { return _selectedBodyPart; }
            set
            {
                if (Equals(SelectedBodyPart, value))
                    return;
                _selectedBodyPart = value;
                // The handler runs before the change event and re-enters this setter with null.
                // Picking item X stores X, the handler sets null and raises a change, then this
                // outer call raises again. The view therefore ends with nothing selected.
                OnSelectedBodyPartChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedBodyPart)));
            }
        }

        public bool HasParentBodyPart
        {
            get { return _hasParentBodyPart; }
            set
            {
                if (_hasParentBodyPart == value)
                    return;
                _hasParentBodyPart = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasParentBodyPart)));
            }
        }

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(CancelCommand, value))
                    return;
                _cancelCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CancelCommand)));
            }
        }

        public DelegateCommand NavigateToParentBodyPartCommand
        {
            get { return _navigateToParentBodyPartCommand; }
            set
            {
                if (Equals(NavigateToParentBodyPartCommand, value))
                    return;
                _navigateToParentBodyPartCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigateToParentBodyPartCommand)));
            }
        }

        public BodyPartPickerPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService,
            IExceptionTracker exceptionTracker)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _exceptionTracker = exceptionTracker;
            CancelCommand = new DelegateCommand(Cancel);
            NavigateToParentBodyPartCommand = new DelegateCommand(NavigateToParentBodyPart);
        }

        #region INavigationAware

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Only Output parameters complete the task. Both Cancel and a leaf pick send them.
                if (parameters.Is<Output>())
                {
                    // TrySetResult is used because a second completion attempt returns false
                    // instead of throwing.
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
                if (parameters.As<Input>(out var input))
                {
                    BodyParts = input.BodyParts;
                    _tcs = new TaskCompletionSource<BodyPartItem>();

                    // Input is a reference type, so whoever navigated here with this Input
                    // instance can read and await this task.
                    input.Task = _tcs.Task;
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
                // The alert task is not awaited, so this method returns before the dialog is
                // dismissed.
                _dialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {e.Message}", "OK");
            }
        }

        #endregion

        public void OnSelectedBodyPartChanged()
        {
            try
            {
                if (SelectedBodyPart != null)
                {
                    var selectedItem = SelectedBodyPart;
                    // Clearing the selection lets the same row be tapped again and still raise a
                    // change.
                    SelectedBodyPart = null;

                    if (selectedItem.Parts != null && selectedItem.Parts.Any())
                    {
                        // The current level is saved before it is replaced, so
                        // NavigateToParentBodyPart can restore it.
                        _parentBodyParts.Push(BodyParts);
                        BodyParts = selectedItem.Parts;

                        // Always true here, since an item was just pushed.
                        HasParentBodyPart = _parentBodyParts.Any();
                    }
                    else
                    {
                        // Stored so OnNavigatedFrom can complete the task with it once navigation
                        // leaves this page.
                        _result = selectedItem;
                        _navigationService.GoBackAsync(new Output { Result = selectedItem }.AsPrism());
                    }
                }
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
        }

        private void Cancel()
        {
            // Sends an Output with no Result. The task then completes with _result, which stays
            // null unless a leaf was picked.
            _navigationService.GoBackAsync(new Output().AsPrism());
        }

        private void NavigateToParentBodyPart()
        {
            try
            {
                // Guards Pop, which would throw on an empty stack.
                if (_parentBodyParts.Any())
                {
                    BodyParts = _parentBodyParts.Pop();
                    // False once the top level is restored, for example after one drill-down and
                    // one pop.
                    HasParentBodyPart = _parentBodyParts.Any();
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

        public class Input : NavigationData
        {
            public List<BodyPartItem> BodyParts { get; set; }

            /// <summary>
            /// Set by Initialize, not by the caller, and completed when this page is navigated away
            /// from with Output parameters.
            /// </summary>
            public Task<BodyPartItem> Task { get; set; }
        }

        public class Output : NavigationData
        {
            public BodyPartItem Result { get; set; }
        }

        private TaskCompletionSource<BodyPartItem> _tcs;
        private List<BodyPartItem> _bodyParts;
        private BodyPartItem _selectedBodyPart;
        private BodyPartItem _result;
        private bool _hasParentBodyPart;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _navigateToParentBodyPartCommand;

        /// <summary>
        /// Holds the lists above the current level, most recent on top. Its depth equals the number
        /// of drill-downs not yet undone.
        /// </summary>
        private readonly Stack<List<BodyPartItem>> _parentBodyParts = new Stack<List<BodyPartItem>>();

        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IExceptionTracker _exceptionTracker;
    }
}
