/*
 * Declares loading, saving and resetting of a user's stored investigation state, each keyed by
 * user id and investigation id.
 */
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;
using System;
using System.Threading.Tasks;

namespace Tormenex.Mobile.Forms.Services.UserInvestigation
{
    public interface IUserInvestigationService
    {
        Task<UserInvestigationState> GetUserInvestigationState(string userId, Guid investigationId);

        Task Save(UserInvestigationState state);

        Task Reset(string userId, Guid investigationId);
    }
}
