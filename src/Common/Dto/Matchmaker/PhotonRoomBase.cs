/*
 * Fields shared by game and beacon rooms: name, Photon app, version and region, host region, two
 * build strings, creation time, server state and hosting provider.
 */
using System;

namespace Common.Dto.Matchmaker;

[Serializable]
public class PhotonRoomBase
{
    public string Name { get; set; }
    public string PhotonAppId { get; set; }
    public string PhotonVersion { get; set; }
    public string PhotonRegion { get; set; }
    public string HostRegion { get; set; }
    public string PfBuild { get; set; }
    public string GmBuild { get; set; }
    public DateTime CreatedUtc { get; set; }
    public EnumServerState ServerState { get; set; }
    public EnumHostingProvider HostingProvider { get; set; }
}
