/*
 * Shows a map centred on an investigation scene and, once the device location is known, zooms so
 * the user's position fits in view. OnNavigatedTo reads the scene from the Input, centres a 5 km
 * region on it with one pin, asks for location permission if needed, then fetches the user's
 * location under a cancellation token that OnNavigatedFrom cancels. The map itself is driven
 * through MoveToRegion, which the view supplies.
 */
using System;
using System.ComponentModel;
using Prism.Commands;
using Prism.Navigation;
using PropertyChanged;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace Tormenex.Mobile.Forms.ViewModels
{
    public class ScenePositionMapPageViewModel : INavigationAware, INotifyPropertyChanged
    {
        #region Input / Output class for navigation
        public class Input : NavigationData
        {
            public InvestigationSceneJsonDto Scene { get; set; }
        }

        public class Output : NavigationData
        {

        }
        #endregion

        #region Properties
        [DoNotNotify]
        private readonly INavigationService _navigationService;

        [DoNotNotify]
        private readonly IExceptionTracker _exceptionTracker;

        /// <summary>
        /// Created for each location lookup and cleared by OnNavigatedFrom, so it is null whenever
        /// no lookup has been started.
        /// </summary>
        [DoNotNotify]
        private CancellationTokenSource _ctsGetUserLocation;

        public InvestigationSceneJsonDto Scene { get; set; }

        public List<MapPinData> Pins { get; set; }

        public DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// Invoked without a null check, so the view must assign it before OnNavigatedTo; otherwise
        /// the call throws and the catch skips the rest of the setup.
        /// </summary>
        public Action<MapSpan> MoveToRegion { get; set; }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public ScenePositionMapPageViewModel(
            INavigationService navigationService,
            IExceptionTracker exceptionTracker
        )
        {
            _navigationService = navigationService;
            _exceptionTracker = exceptionTracker;
            CloseCommand = new DelegateCommand(Close);
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.As<Input>(out Input input))
                {
                    Scene = input.Scene;

                    // Missing coordinates fall back to 0, giving a position at latitude 0,
                    // longitude 0.
                    var scenePosition = new Position((double)Scene.Latitude.GetValueOrDefault(), (double)Scene.Longitude.GetValueOrDefault());

                    MoveToRegion(MapSpan.FromCenterAndRadius(scenePosition, Distance.FromKilometers(5)));

                    Pins = new List<MapPinData>
                    {
                        new MapPinData
                        {
                            Position = scenePosition
                        }
                    };

                    var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                    // The answer to the request is not checked; the location lookup below runs
                    // either way, and any failure lands in the catch.
                    if (status != PermissionStatus.Granted)
                        await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                    _ctsGetUserLocation = new CancellationTokenSource();

                    var userLocation = await Geolocation.GetLocationAsync(new GeolocationRequest(), _ctsGetUserLocation.Token);

                    var userPosition = new Position(userLocation.Latitude, userLocation.Longitude);

                    var distanceBetweenPosition = Distance.BetweenPositions(scenePosition, userPosition);

                    // The radius becomes the distance from scene to user, so a user 12 km away
                    // sees a region reaching 12 km around the scene, which includes their own
                    // position.
                    MoveToRegion(MapSpan.FromCenterAndRadius(scenePosition, distanceBetweenPosition));
                }
            }
            catch (Exception ex)
            {
                _exceptionTracker.TrackException(ex);
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (_ctsGetUserLocation != null)
            {
                // Stops a lookup that is still running after the page is left.
                _ctsGetUserLocation.Cancel();
                _ctsGetUserLocation.Dispose();
                _ctsGetUserLocation = null;
            }
        }

        private async void Close()
        {
            await _navigationService.GoBackAsync(new Output().AsPrism());
        }

        public class MapPinData
        {
            public Position Position { get; set; }
        }
    }
}
