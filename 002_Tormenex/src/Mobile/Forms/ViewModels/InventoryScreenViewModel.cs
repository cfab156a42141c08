/*
 * Backs the inventory tab of the game scene. It lists the player's inventory from the game service
 * and lets the player open a new item, entering an unlock code first when the item is lockable.
 * The list loads in OnAppearing and reloads on each InventoryChangedEvent, but only between
 * OnAppearing and OnDisappearing, which subscribe and unsubscribe. GameScenePageViewModel makes
 * those calls when the tab changes or the page is left.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class InventoryScreenViewModel :
        IGameSceneScreenViewModel,
        INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private List<InventoryListItem> _inventoryItems;
        public List<InventoryListItem> InventoryItems
        {
            get { return _inventoryItems; }
            set
            {
                // List does not override Equals, so this guard compares references. A newly
                // fetched list instance raises PropertyChanged even with the same items, while the
                // same instance does not.
                if (object.Equals(InventoryItems, value))
                {
                    return;
                }

                _inventoryItems = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand<object> _openObjectCommand;
        public DelegateCommand<object> OpenObjectCommand
        {
            get { return _openObjectCommand; }
            set
            {
                if (object.Equals(_openObjectCommand, value))
                {
                    return;
                }

                _openObjectCommand = value;
                OnPropertyChanged();
            }
        }



        private readonly IGameService _gameService;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IExceptionTracker _exceptionTracker;
        private readonly IEventAggregator _eventAggregator;

        public InventoryScreenViewModel(
            IGameService gameService,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IExceptionTracker exceptionTracker,
            IEventAggregator eventAggregator)
        {
            _gameService = gameService;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _exceptionTracker = exceptionTracker;
            _eventAggregator = eventAggregator;

            // The command parameter is typed object because it comes from the bound item;
            // OpenObject checks its type.
            OpenObjectCommand = new DelegateCommand<object>(OpenObject);
        }

        public async void OnAppearing()
        {
            try
            {
                // Subscribing before the fetch means a change published while GetInventory runs
                // still triggers a reload.
                _eventAggregator.GetEvent<InventoryChangedEvent>().Subscribe(_gameService_InventoryChanged);

                InventoryItems = await _gameService.GetInventory();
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
                // Stops background reloads while another tab is shown or the scene page is left.
                _eventAggregator.GetEvent<InventoryChangedEvent>().Unsubscribe(_gameService_InventoryChanged);
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        private void _gameService_InventoryChanged()
        {
            // The event carries no data, so each one reloads the whole list on the UI thread,
            // where the setter's PropertyChanged reaches bindings.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    InventoryItems = await _gameService.GetInventory();
                }
                catch (Exception ex)
                {
                    _exceptionTracker.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// Only an InventoryListItem flagged IsNew gets an action sheet; any other parameter or
        /// item does nothing.
        /// </summary>
        private async void OpenObject(object parameter)
        {
            try
            {
                if (parameter is InventoryListItem)
                {
                    var item = (InventoryListItem)parameter;

                    if (!item.IsNew) { return; }

                    if (item is UnlockableInventoryListItem)
                    {
                        var choices = new string[] { "Cliquez ici pour déverrouiller" };
                        var action = await _dialogService.DisplayActionSheetAsync(item.Name, "Annuler", null, choices);

                        // The returned text is compared with the single choice, so Annuler or
                        // dismissing the sheet leaves the item untouched.
                        if (action == choices[0])
                        {
                            Keyboard keyboard = Keyboard.Default;
                            // A lock type equal to the Digit id, ignoring case, gets the numeric
                            // keyboard; any other lock type keeps the default one.
                            if (string.Equals(((UnlockableInventoryListItem)item).LockType, UnlockableInvestigationObjectType.Digit.Id, StringComparison.OrdinalIgnoreCase))
                            {
                                keyboard = Keyboard.Numeric;
                            }

                            var unlockableParams = new UnlockableObjectPasswordPageViewModel.Input
                            {
                                CodeLength = ((UnlockableInventoryListItem)item).CodeLength,
                                Keyboard = keyboard
                            };

                            await _navigationService.NavigateAsync("UnlockableObjectPasswordPage", unlockableParams.AsPrism());

                            // The password page returns the code through unlockableParams.Task; a
                            // null or blank code opens nothing.
                            string code = await unlockableParams.Task;
                            if (!string.IsNullOrWhiteSpace(code))
                            {
                                await _gameService.OpenInventoryObject(item.Id, code);
                            }
                        }
                    }
                    else
                    {
                        var choices = new string[] { "Cliquez ici pour inspecter" };
                        var action = await _dialogService.DisplayActionSheetAsync(item.Name, "Annuler", null, choices);

                        if (action == choices[0])
                        {
                            // Items that are not lockable open without a code.
                            await _gameService.OpenInventoryObject(item.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
                // The alert is not awaited, so the command returns before it is closed.
                _dialogService.DisplayAlertAsync("Erreur", "Une erreur est survenue : " + ex.Message, "OK");
            }
        }
    }
}
