/*
 * Matchmaking ticket arguments: the Photon version, the event id, and ping results per region. The
 * class is marked Serializable.
 */
using System;
using System.Collections.Generic;
using Common.Dto.Matchmaker;

namespace Common.Dto;

[Serializable]
public class RequestTicketArgs
{
    public string PhotonVersion { get; set; }
    public string EventId { get; set; }
    public List<RegionPingResult> RegionPingMap { get; set; }
}
