/*
 * Declares the game-play contract for one investigation: loading it either from ids and player
 * details or from a saved UserInvestigationState, moving through scenes, and reading or changing
 * scene data such as inventory, log entries, people, questions and body parts. Scene start and end
 * report their outcome as values of the two enums declared alongside. Dialog and timeout callbacks
 * are settable delegates that the caller supplies.
 */
using Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tormenex.Mobile.Forms.Services.GameLogic
{
    /// <summary>
    /// Besides Ok, a start can need a scan code, reject a wrong one, or find the scene not
    /// unlockable yet or already completed.
    /// </summary>
    public enum BeginSceneResult
    {
        Ok,
        NeedsScanCode,
        WrongScanCode,
        NotUnlockableYet,
        AlreadyCompleted
    }

    /// <summary>
    /// Ending a scene only checks the scan code, so it has no unlock or completion cases.
    /// </summary>
    public enum EndSceneResult
    {
        Ok,
        NeedsScanCode,
        WrongScanCode
    }

    public interface IGameService
    {
        Task LoadInvestigation(Guid investigationId, string userId, string playerName, string teamName);

        Task LoadInvestigation(UserInvestigationState userInvestigationState);

        Task<List<ChapterListItem>> GetInvestigationScenes();

        Task<BeginSceneResult> BeginScene(Guid id);

        Task<BeginSceneResult> BeginScene(Guid id, string scanCode, bool isHashed);

        Task PauseScene();

        Task ResumeScene();

        Task<EndSceneResult> EndScene(string scanCode = null, bool isHashed = false);

        Task<TimeSpan> GetRemainingTime();

        Task<int> GetSceneCompletionPercent();

        Func<DialogHandlerInput, Task<bool>> DialogHandler { get; set; }

        Func<Task<bool>> SceneTimeoutHandler { get; set; }

        Task<List<InventoryListItem>> GetInventory();

        Task<List<LogSceneGroup>> GetLogEntries();

        Task<PeopleMatchings> GetPeople();

        Task<List<SceneQuestion>> GetQuestions();

        Task<List<BodyPartItem>> GetBodyParts();

        Task<List<BodyPartAspectItem>> GetBodyPartAspects(Guid bodyPartId);

        Task ScanClue(string scanCode);

        Task StartBodyPartAnalysis(Guid bodyPartId, Guid aspectId);

        Task OpenInventoryObject(Guid id);

        Task OpenInventoryObject(Guid id, string password);

        Task PickClueChoice(InvestigationClueJsonDto clue, InvestigationClueChoiceJsonDto clueChoice);

        Task MatchPeople(Guid anonymousId, Guid identifiedId);

        Task UnmatchPeople(Guid personId);

        Task ToggleAnswer(Guid questionId, Guid answerId);

        string SubstitutePeopleIdentifiers(string text);
    }
}
