/*
 * Links anonymous people to identified people in two taps. The first tap on an unlinked person
 * highlights it and stores it as the pending choice. A second tap on an unlinked person in the
 * other list asks the game service to link the anonymous one to the identified one. Tapping a
 * linked person while nothing is pending asks for confirmation and then removes its link. The
 * pending choice lives in _matchingOperationPerson together with that item's highlight flag and
 * HelpMessage, and the cancel paths clear them together. Data is loaded on appearing and again on
 * each PeopleChangedEvent.
 */
using System;
using System.ComponentModel;
using Prism.Commands;
using Prism.Events;
using Prism.Services;
using PropertyChanged;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Xamarin.Forms;
using IExceptionTracker = Tormenex.Mobile.Forms.Services.ExceptionTracker.IExceptionTracker;

namespace Tormenex.Mobile.Forms.ViewModels
{
    [AddINotifyPropertyChangedInterface]
	public class PeopleScreenViewModel : IGameSceneScreenViewModel, INotifyPropertyChanged
    {
        #region fields

        private readonly IGameService _gameService;
        private readonly IPageDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IExceptionTracker _exceptionTracker;

        /// <summary>
        /// The person from the first tap, or null when no link is in progress; while it is set,
        /// that item's IsMatchingOperationHighlighted is true.
        /// </summary>
        private PersonListItem _matchingOperationPerson;

        #endregion

        #region properties

        public PeopleMatchings PeopleMatchings { get; set; }
        public string HelpMessage { get; set; }
        public DelegateCommand<object> StartPeopleMatchingCommand { get; set; }
		/// <summary>
		/// True only when both the anonymous list and the identified list are empty.
		/// </summary>
		public bool NoPeople { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region .ctors

        public PeopleScreenViewModel(
            IGameService gameService,
            IPageDialogService dialogService,
            IEventAggregator eventAggregator,
            IExceptionTracker exceptionTracker)
            : base()
        {
            _gameService = gameService;
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            _exceptionTracker = exceptionTracker;
            StartPeopleMatchingCommand = new DelegateCommand<object>(StartPeopleMatching);
        }

        #endregion

        #region destructors

        #endregion

        #region methods

        public async void OnAppearing()
        {
            try
            {
                _eventAggregator.GetEvent<PeopleChangedEvent>().Subscribe(_gameService_PeopleChanged);
                PeopleMatchings = await _gameService.GetPeople();
                // The Contains checks in StartPeopleMatching test membership in these lists, so
                // the tapped items must be instances from the most recently loaded
                // PeopleMatchings.
                NoPeople = (PeopleMatchings.AnonymousPeople.Count == 0 && PeopleMatchings.IdentifiedPeople.Count == 0);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        public void OnDisappearing()
        {
            try
            {
                _eventAggregator.GetEvent<PeopleChangedEvent>().Unsubscribe(_gameService_PeopleChanged);

                // Leaving the screen cancels a half-made link, so no highlight or help text
                // remains when the screen is shown again.
                if (_matchingOperationPerson != null)
                {
                    _matchingOperationPerson.IsMatchingOperationHighlighted = false;
                    _matchingOperationPerson = null;
                    HelpMessage = null;
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        private void _gameService_PeopleChanged()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    PeopleMatchings = await _gameService.GetPeople();
                    // Same emptiness rule as OnAppearing; the new PeopleMatchings holds new item
                    // instances, so a pending first choice, found in neither list, is dropped.
                    NoPeople = (PeopleMatchings.AnonymousPeople.Count == 0 && PeopleMatchings.IdentifiedPeople.Count == 0);
                    _matchingOperationPerson = null;
                    HelpMessage = null;
                }
                catch (Exception ex)
                {
                    _exceptionTracker.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// The view passes an object, and anything that is not a PersonListItem is ignored.
        /// </summary>
        private async void StartPeopleMatching(object parameter)
        {
            try
            {
                if (parameter is PersonListItem person)
                {
                    if (!person.IsMatched)
                    {
                        // An unlinked person that is not highlighted either starts a link or
                        // completes one. A highlighted person can only be the pending choice, so
                        // tapping it again cancels.
                        if (!person.IsMatchingOperationHighlighted)
                        {
                            if (_matchingOperationPerson == null)
                            {
                                person.IsMatchingOperationHighlighted = true;
                                _matchingOperationPerson = person;
                                HelpMessage = "Choisir l'individu qui sera relié à votre sélection";
                            }
                            else
                            {
                                // Veto si même groupe
                                if ((PeopleMatchings.AnonymousPeople.Contains(_matchingOperationPerson) &&
                                    PeopleMatchings.AnonymousPeople.Contains(person))
                                    ||
                                    (PeopleMatchings.IdentifiedPeople.Contains(_matchingOperationPerson) &&
                                    PeopleMatchings.IdentifiedPeople.Contains(person)))
                                {
                                    _matchingOperationPerson.IsMatchingOperationHighlighted = false;
                                    _matchingOperationPerson = null;
                                    HelpMessage = null;
                                    return;
                                }

                                // Operation de mise en relation
                                var anonymousId = PeopleMatchings.AnonymousPeople.Contains(_matchingOperationPerson) ? _matchingOperationPerson.Id : person.Id;
                                // Example: pending anonymous A, tapped identified B: A is in the
                                // anonymous list, so anonymousId is A.Id and identifiedId is B.Id.
                                // With pending identified B and tapped anonymous A, B is not in
                                // the anonymous list, so anonymousId is A.Id and, because it
                                // differs from B.Id, identifiedId is B.Id.
                                var identifiedId = anonymousId == _matchingOperationPerson.Id ? person.Id : _matchingOperationPerson.Id;
                                // This is awaited before the pending choice is cleared, so if it
                                // throws, the catch logs the error and the pending person stays
                                // selected.
                                await _gameService.MatchPeople(anonymousId, identifiedId);
                                _matchingOperationPerson = null;
                                HelpMessage = null;
                            }
                        }
                        else
                        {
                            // Veto si même élément selection
                            _matchingOperationPerson.IsMatchingOperationHighlighted = false;
                            _matchingOperationPerson = null;
                            HelpMessage = null;
                        }
                    }
                    else
                    {
                        // For a linked person, a tap offers unlinking only when nothing is
                        // pending; with a choice pending, the tap just cancels that choice.
                        if (_matchingOperationPerson == null)
                        {
                            // The alert returns true for "OUI", and only then is the link on this
                            // person removed.
                            if (await _dialogService.DisplayAlertAsync("Supprimer lien ?", "Supprimer le lien entre ces 2 individus ?", "OUI", "NON"))
                                await _gameService.UnmatchPeople(person.Id);
                        }
                        else
                        {
                            _matchingOperationPerson.IsMatchingOperationHighlighted = false;
                            _matchingOperationPerson = null;
                            HelpMessage = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The command runs as async void, so failures from the dialog or the game service
                // end here.
                _exceptionTracker.TrackException(ex);
            }
        }

        #endregion
    }
}
