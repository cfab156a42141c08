/*
 * Every three seconds, broadcasts the signed-in team player's investigation state to the local
 * network over UDP. Each cycle fetches the state, serialises it to JSON, splits the bytes into
 * parts of 104 bytes and prefixes each part with a 24-byte header. The header holds a message
 * GUID, the part index and the part count. Every part is sent to the broadcast address of each
 * non-loopback IPv4 interface on the port where MultiplayerClient listens. Start creates the
 * cancellation source and Stop cancels it.
 */
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.Multiplayer.Dto;
using Tormenex.Mobile.Forms.Services.UserInvestigation;

namespace Tormenex.Mobile.Forms.Services.Multiplayer;

public class MultiplayerServer : INotifyPropertyChanged
{
    protected CancellationTokenSource Cts;

    protected string ServerId;

    private readonly IGameService _gameService;
    private readonly UserAuthentication _userAuthentication;
    private readonly IExceptionTracker _exceptionTracker;
    private readonly TeamPlayerAuthentication.TeamPlayerAuthentication _teamPlayerAuthentication;
    private readonly IUserInvestigationService _userInvestigationService;

    public event PropertyChangedEventHandler PropertyChanged;

    public MultiplayerServer(IGameService gameService, UserAuthentication userAuthentication,
        IExceptionTracker exceptionTracker, TeamPlayerAuthentication.TeamPlayerAuthentication teamPlayerAuthentication,
        IUserInvestigationService userInvestigationService)
    {
        _gameService = gameService;
        _userAuthentication = userAuthentication;
        _exceptionTracker = exceptionTracker;
        _teamPlayerAuthentication = teamPlayerAuthentication;
        _userInvestigationService = userInvestigationService;

        // A new GUID is generated for each server instance.
        ServerId = Guid.NewGuid().ToString();
    }

    public void Start()
    {
        Cts = new CancellationTokenSource();
        // The loop task is not awaited; Start returns at once and the loop keeps running until the
        // token is cancelled.
        BroadcastLoop(Cts.Token);
    }

    public void Stop()
    {
        if (Cts != null)
        {
            Cts.Cancel();
            Cts.Dispose();
            Cts = null;
        }
    }

    private Task BroadcastLoop(CancellationToken ct)
    {
        return Task.Run(async () =>
        {
            // The token is only checked here, after the three-second delay, so Stop takes effect
            // within one cycle.
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // With no AuthInfo both parts are null and the result is " ", which is
                    // whitespace and so falls back to the default name.
                    var playerName = _teamPlayerAuthentication.AuthInfo?.PlayerName + " " +
                                     _teamPlayerAuthentication.AuthInfo?.PlayerSurname;
                    if (string.IsNullOrWhiteSpace(playerName))
                    {
                        playerName = "Joueur inconnu";
                    }

                    // A new socket is created for each cycle and disposed when the iteration ends.
                    using var udpClient = new UdpClient();

                    udpClient.EnableBroadcast = true;
                    udpClient.DontFragment = false;

                    // The interfaces are listed again each cycle, so addresses that appear or go
                    // away are picked up.
                    var addresses = NetworkInterface.GetAllNetworkInterfaces().SelectMany(o => o.GetIPProperties().UnicastAddresses)
                        .Where(o => o.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Where(o => !IPAddress.IsLoopback(o.Address)).ToList();

                    // Unlike the name above, this reads AuthInfo directly, so with no signed-in
                    // player it throws; the catch tracks the error and the next cycle tries again.
                    var state = await _userInvestigationService.GetUserInvestigationState($"{_teamPlayerAuthentication.AuthInfo.TeamPlayerId}", _teamPlayerAuthentication.AuthInfo.InvestigationId);

                    var json = JsonConvert.SerializeObject(new UserInvestigationStateMessage
                    {
                        UserDisplayName = playerName,
                        UserInvestigationState = state
                    });

                    await SendAsync(udpClient, json, addresses);
                }
                catch (Exception e)
                {
                    _exceptionTracker.TrackException(e);
                }

                await Task.Delay(3000);
            }
        });
    }

    private async Task SendAsync(UdpClient udpClient, string message, List<UnicastIPAddressInformation> addresses)
    {
        var bytes = Encoding.UTF8.GetBytes(message);

        // 104 bytes of payload plus the 24-byte header keeps each datagram at 128 bytes. For
        // example, 250 bytes of JSON become parts of 104, 104 and 42 bytes, so the part count is
        // 3.
        var parts = Split(bytes, 128 - 24).ToList();

        // One GUID is shared by all parts of this message, so the receiver can group them.
        var messageId = Guid.NewGuid();

        foreach (var part in parts)
        {
            var buffer = new List<byte>();

            buffer.AddRange(messageId.ToByteArray());
            // Each part is a distinct enumerable object, so IndexOf finds it by reference and
            // returns its position.
            buffer.AddRange(BitConverter.GetBytes((uint)parts.IndexOf(part)));
            buffer.AddRange(BitConverter.GetBytes((uint)parts.Count));
            buffer.AddRange(part);


            // Every part goes to each interface's broadcast address, so a receiver can get a part
            // more than once. The 100 ms pause follows each send.
            foreach (var address in addresses)
            {
                try
                {
                    await udpClient.SendAsync(buffer.ToArray(), buffer.Count,
                        new IPEndPoint(GetBroadcastAddress(address.Address, address.IPv4Mask), Constants.Multiplayer.BroadcastPort));
                }
                catch (Exception e)
                {
                    _exceptionTracker.TrackException(e);
                }

                await Task.Delay(100);
            }
        }
    }


    public static IEnumerable<IEnumerable<T>> Split<T>(T[] array, int size)
    {
        // Comparing against the float quotient rounds the part count up: 250 / 104 = 2.4, so i
        // runs 0, 1, 2. An empty array yields no parts.
        for (var i = 0; i < (float)array.Length / size; i++)
            yield return array.Skip(i * size).Take(size);
    }

    public static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
    {
        var ipAdressBytes = address.GetAddressBytes();
        var subnetMaskBytes = subnetMask.GetAddressBytes();

        // For example, an IPv4 address paired with an IPv6-length mask is rejected here.
        if (ipAdressBytes.Length != subnetMaskBytes.Length)
            throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

        var broadcastAddress = new byte[ipAdressBytes.Length];
        for (var i = 0; i < broadcastAddress.Length; i++)
        {
            broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
        }

        return new IPAddress(broadcastAddress);
    }
}
