/*
 * Response wrapping a list of event setup data entries.
 */
using System.Collections.Generic;
using Common.Dto.Event;

namespace Common.Dto;

public class GetEventSetupsDataResponse : BaseResponse
{
    public List<GetEventSetupsData> Data { get; set; }
}
