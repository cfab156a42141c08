/*
 * Keeps the signed-in player's session available for data binding. Authenticate calls the player
 * service, stores both tokens and the profile in Akavache's secure cache under one fixed key, and
 * then reloads UserInfo from that cache. LoadUserProfile also runs on every app resume, so
 * UserInfo follows whatever the cache holds. Logout removes the key and clears UserInfo, and
 * setting UserInfo notifies both itself and the derived UserFullName.
 */
using System;
using System.Collections.Generic;
using Akavache;
using Xamarin.Essentials;
using Prism.AppModel;
using Prism.Mvvm;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;

namespace Tormenex.Mobile.Forms.Services
{
    public class UserAuthentication : BindableBase, IApplicationLifecycleAware
    {
        public UserAuthenticationInfo UserInfo
        {
            get => _userInfo;
            protected set
            {
                // Assigning the instance already held raises no notifications.
                if (Equals(_userInfo, value))
                {
                    return;
                }

                SetProperty(ref _userInfo, value);
                RaisePropertyChanged(nameof(UserFullName));
            }
        }

        /// <summary>
        /// Joins name and surname with one space, so "Jo" and "Kim" give "Jo Kim". It yields null
        /// with no user and expects PlayerProfile to be set whenever UserInfo is.
        /// </summary>
        public string UserFullName =>
            UserInfo != null ? UserInfo.PlayerProfile.Name + " " + UserInfo.PlayerProfile.Surname : default;

        public UserAuthentication(FrontendPlayerAppServiceClient frontendPlayerAppServiceClient, IExceptionTracker exceptionTracker)
        {
            _frontendPlayerAppServiceClient = frontendPlayerAppServiceClient;
            _exceptionTracker = exceptionTracker;
        }

        /// <summary>
        /// The returned task is not awaited; LoadUserProfile catches its own errors, so they reach
        /// only the exception tracker.
        /// </summary>
        public void OnResume() => LoadUserProfile();

        public void OnSleep()
        {
        }

        public async Task LoadUserProfile()
        {
            try
            {
                // A missing key leaves the current UserInfo as it was instead of clearing it.
                UserInfo = await BlobCache.Secure.GetObject<UserAuthenticationInfo>("UserAuthenticationInfo");
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception e)
            {
                // Other read errors are reported and also keep the previous UserInfo.
                _exceptionTracker.TrackException(e);
            }
        }

        public async Task Authenticate(string username, string password)
        {
            var authenticateOutput = await _frontendPlayerAppServiceClient.Authenticate(username, password);

            // If either token is missing, the method returns quietly, storing nothing and leaving
            // UserInfo unchanged.
            if (string.IsNullOrWhiteSpace(authenticateOutput.AccessToken) || 
                string.IsNullOrWhiteSpace(authenticateOutput.EncryptedAccessToken))
            {
                return;
            }

            var playerProfileDto = await _frontendPlayerAppServiceClient.GetProfile(authenticateOutput.AccessToken);

            // Overwrites any session already stored under the same key.
            await BlobCache.Secure.InsertObject("UserAuthenticationInfo", new UserAuthenticationInfo
            {
                Token = authenticateOutput.AccessToken,
                EncryptedToken = authenticateOutput.EncryptedAccessToken,
                PlayerProfile = playerProfileDto
            });

            // Reloads from the cache instead of assigning directly, so UserInfo matches what a
            // later resume will read.
            await LoadUserProfile();
        }

        public async Task Logout()
        {
            // The cache entry is removed before UserInfo is cleared.
            await BlobCache.Secure.Invalidate("UserAuthenticationInfo");

            UserInfo = null;
        }
        
        private UserAuthenticationInfo _userInfo;
        private readonly FrontendPlayerAppServiceClient _frontendPlayerAppServiceClient;
        private readonly IExceptionTracker _exceptionTracker;
    }
}
