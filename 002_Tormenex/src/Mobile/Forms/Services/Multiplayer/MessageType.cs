/*
 * A closed set of message kinds, each a singleton whose string Id the DTO constructors write into
 * MessageBase.Type and receivers compare against. The private constructor stops any other
 * instances from being made.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer;

public class MessageType
{
    public static MessageType GetById(string id)
    {
        // First throws InvalidOperationException when no kind has this id, for example an unknown
        // or null Type.
        return All.First(o => o.Id == id);
    }

    public string Id { get; set; }

    private MessageType()
    {
    }

    public static readonly MessageType Broadcast = new() { Id = "broadcast" };

    public static readonly MessageType JoinSessionRequest = new() { Id = "joinSessionRequest" };

    public static readonly MessageType JoinSessionResponse = new() { Id = "joinSessionResponse" };

    public static readonly MessageType GetLogEntriesRequest = new() { Id = "getLogEntriesRequest" };

    public static readonly MessageType GetLogEntriesResponse = new() { Id = "getLogEntriesResponse" };

    public static readonly MessageType LogEntryBroadcast = new() { Id = "logEntryBroadcast" };

    public static readonly MessageType LogSceneGroupBroadcast = new() { Id = "logSceneGroupBroadcast" };

    public static readonly MessageType UserInvestigationState = new() { Id = "userInvestigationState" };

    /// <summary>
    /// Static fields initialise in textual order, so this array must stay below the instances it
    /// lists, or it would hold nulls.
    /// </summary>
    private static readonly MessageType[] All =
    {
        Broadcast,
        JoinSessionRequest,
        JoinSessionResponse,
        GetLogEntriesRequest,
        GetLogEntriesResponse,
        LogEntryBroadcast,
        LogSceneGroupBroadcast,
        UserInvestigationState
    };
}
