/*
 * Describes a host by name, device, joining code and its address list.
 */
namespace Tormenex.Mobile.Forms.Services.Multiplayer.Dto;

public class HostInfo
{
    public string Hostname { get; set; }

    public string DeviceName { get; set; }

    public string SecretJoiningCode { get; set; }

    public List<string> Addresses { get; set; }
}
