using System;
using System.Collections.Generic;
using Akavache;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation
{
    /// <summary>
    /// Keeps one progress record per player and case in the secure cache, keyed
    /// "UserInvestigationState:{userId}:{investigationId}".
    /// </summary>
    public class SecureStorageUserInvestigationService : IUserInvestigationService
    {
        /// <summary>
        /// The secure storage cache key
        /// </summary>
        private const string SecureStorageKey = "UserInvestigationState";
        
        public SecureStorageUserInvestigationService(IExceptionTracker exceptionTracker)
        {
            _exceptionTracker = exceptionTracker;
        }

        /// <summary>
        /// Gets the user investigation state from secure storage
        /// </summary>
        /// <param name="userId">The user identification</param>
        /// <param name="investigationId">The investigation identification</param>
        /// <returns>The user investigation state or null if not found</returns>
        public async Task<UserInvestigationState> GetUserInvestigationState(string userId, Guid investigationId)
        {
            UserInvestigationState storageData = null;

            try
            {
                // The Guid formats in its default D form, so the key looks like
                // "UserInvestigationState:abc:1b4e…-…"; a null userId leaves an empty segment.
                storageData = await BlobCache.Secure.GetObject<UserInvestigationState>($"{SecureStorageKey}:{userId}:{investigationId}");
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception e)
            {
                // Other read failures are reported and the call still returns null, so callers
                // cannot tell corrupt data from no data.
                _exceptionTracker.TrackException(e);
            }

            return storageData;
        }

        /// <summary>
        /// Saves the user investigation data to secure storage
        /// </summary>
        public async Task Save(UserInvestigationState state)
        {
            try
            {
                // Insert overwrites any record under the same key; a null state throws here and is
                // tracked like any other error.
                await BlobCache.Secure.InsertObject($"{SecureStorageKey}:{state.UserId}:{state.InvestigationId}", state);
            }
            catch (Exception e)
            {
                _exceptionTracker.TrackException(e);
            }
        }

        /// <summary>
        /// Resets the investigation progress to a clean state
        /// </summary>
        public async Task Reset(string userId, Guid investigationId)
        {
            // Unlike Get and Save, failures here are not caught and reach the caller.
            await BlobCache.Secure.Invalidate($"{SecureStorageKey}:{userId}:{investigationId}");
        }

        private readonly IExceptionTracker _exceptionTracker;
    }
}
