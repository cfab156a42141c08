/*
 * One user's progress in an investigation: its start, end and server dates, plus its log, people,
 * questions and per-scene state.
 */
namespace Tormenex.Mobile.Forms.Services.UserInvestigation.Dto;

public class UserInvestigationState
{
    public Guid Id { get; set; }

    public string UserId { get; set; }

    public DateTimeOffset? BeginDate { get; set; }

    public DateTimeOffset? EndDate { get; set; }

    public DateTimeOffset? ServerSentDate { get; set; }

    public Guid InvestigationId { get; set; }

    public UserInvestigationLogState Log { get; set; }

    public UserInvestigationPeopleState People { get; set; }

    public UserInvestigationQuestionsState Questions { get; set; }

    public List<UserInvestigationSceneState> SceneStates { get; set; }

    /// <summary>
    /// A new instance gets empty Log, People and Questions objects, but SceneStates stays null.
    /// </summary>
    public UserInvestigationState()
    {
        Log = new UserInvestigationLogState();
        People = new UserInvestigationPeopleState();
        Questions = new UserInvestigationQuestionsState();
    }
}
