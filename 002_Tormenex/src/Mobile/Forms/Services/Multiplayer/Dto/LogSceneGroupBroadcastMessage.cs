/*
 * Broadcast that describes a scene group of the log by its GUID, name and sort order.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class LogSceneGroupBroadcastMessage : BroadcastMessage
{
    public Guid SceneId { get; set; }

    public string SceneName { get; set; }

    public int SceneOrder { get; set; }

    public LogSceneGroupBroadcastMessage()
    {
        Type = MessageType.LogSceneGroupBroadcast.Id;
    }
}
