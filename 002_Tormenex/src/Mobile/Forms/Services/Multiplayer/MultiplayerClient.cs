/*
 * Receives UDP datagrams on the multiplayer broadcast port and rebuilds each message from its
 * numbered parts. When the message is an investigation-state message, it loads that state into the
 * game service and tells the start-scene task that the log and the questions changed. Listen runs
 * the receive loop on a pool thread and gives each datagram a task of its own. Those tasks share
 * the SplittedMessages buffer behind a one-slot semaphore. Cancelling the token closes the socket,
 * which ends the loop.
 */
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Tormenex.Mobile.Forms.Services.EmbedIO;
using Tormenex.Mobile.Forms.Services.EmbedIO.Tasks;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

namespace Tormenex.Mobile.Forms.Services.Multiplayer;

public class MultiplayerClient
{
    private readonly IExceptionTracker _exceptionTracker;

    private readonly GameLogicWebSocketModule _gameLogicWebSocketModule;

    private readonly IGameService _gameService;

    private readonly StartSceneTask _startSceneTask;

    public MultiplayerClient(IExceptionTracker exceptionTracker, GameLogicWebSocketModule gameLogicWebSocketModule,
        IGameService gameService, StartSceneTask startSceneTask)
    {
        _exceptionTracker = exceptionTracker;
        _gameLogicWebSocketModule = gameLogicWebSocketModule;
        _gameService = gameService;
        _startSceneTask = startSceneTask;
    }

    /// <summary>
    /// Parts received so far, keyed by message GUID and part index; a message's entries stay here
    /// until all of its parts have arrived.
    /// </summary>
    private readonly List<(Guid id, uint index, uint max, byte[] data)> SplittedMessages = new();

    // Parts are handled one at a time: each arrives in a task of its own.
    private readonly SemaphoreSlim _splittedMessagesLock = new(1, 1);


    public async Task Listen(Action<BroadcastMessage, string, string> onMessageReceived, CancellationToken ct)
    {
        // Binding to the fixed port is how this client receives what MultiplayerServer broadcasts
        // to that port.
        using var udpClient = new UdpClient(Constants.Multiplayer.BroadcastPort);

        // A token that is already cancelled leaves this false, so the loop below never runs.
        var scanning = !ct.IsCancellationRequested;

        // Closing the socket is the only thing that breaks a pending ReceiveAsync; the flag is
        // cleared first so the loop exits instead of reading again.
        using (ct.Register(() =>
               {
                   scanning = false;

                   udpClient.Close();
               }))
        {
            await Task.Run(async () =>
            {
                while (scanning)
                {
                    ct.ThrowIfCancellationRequested();


                    try
                    {
                        // After the socket is closed this call throws; the catch below tracks the
                        // error and the loop ends because scanning is false.
                        var receiveResult = await udpClient.ReceiveAsync();

                        // This task is not awaited, so the next receive starts at once while this
                        // part is being processed.
                        Task.Run(async () =>
                        {
                            await _splittedMessagesLock.WaitAsync();
                            try
                            {
                                var receiveData = receiveResult.Buffer;

                                // Header layout matches MultiplayerServer.SendAsync: 16 bytes of
                                // message GUID, a 4-byte part index, a 4-byte part count, then the
                                // payload.
                                var messageId = new Guid(receiveData.Take(16).ToArray());
                                var messageIndex = BitConverter.ToUInt32(receiveData, 16);
                                var messageMax = BitConverter.ToUInt32(receiveData, 20);
                                var messageData = receiveData.Skip(24).ToArray();

                                // A part broadcast on several interfaces arrives more than once; it counts once.
                                if (!SplittedMessages.Any(o => o.id == messageId && o.index == messageIndex))
                                    SplittedMessages.Add((messageId, messageIndex, messageMax, messageData));

                                // The message is complete once the stored count reaches the
                                // announced total; with a total of 3, the parts with indexes 0, 1
                                // and 2 must all be present.
                                if (SplittedMessages.Count(o => o.id == messageId) == messageMax)
                                {
                                    // Parts can arrive in any order, so sorting by index before
                                    // joining the payloads rebuilds the original UTF-8 bytes.
                                    var messageBuffer = SplittedMessages.Where(o => o.id == messageId).OrderBy(o => o.index)
                                        .SelectMany(o => o.data).ToArray();


                                    var data = Encoding.UTF8.GetString(messageBuffer);

                                    var token = JObject.Parse(data);

                                    if (token != null)
                                    {
                                        // Deserialising to the base type first exposes Type, which
                                        // then selects the concrete class.
                                        var messageType = token.ToObject<BroadcastMessage>().Type;

                                        // Only investigation-state messages are acted on; any
                                        // other complete message is dropped and its parts are
                                        // removed below.
                                        if (messageType == MessageType.UserInvestigationState.Id)
                                        {
                                            var msg = token.ToObject<UserInvestigationStateMessage>();

                                            // Origin is the sender's IP as seen on the datagram.
                                            msg.Origin = receiveResult.RemoteEndPoint.Address.ToString();


                                            await _gameService.LoadInvestigation(msg.UserInvestigationState);
                                            _startSceneTask.GameService_LogChanged();
                                            _startSceneTask.GameService_QuestionsChanged();
                                        }
                                    }

                                    // Clearing the completed message keeps the buffer from growing
                                    // and lets a later message with the same GUID start over.
                                    SplittedMessages.RemoveAll(o => o.id == messageId);
                                }
                            }
                            catch (Exception e)
                            {
                                _exceptionTracker.TrackException(e);
                            }
                            finally
                            {
                                _splittedMessagesLock.Release();
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        _exceptionTracker.TrackException(e);
                    }
                }
            }, ct);

            scanning = false;
        }
    }
}
