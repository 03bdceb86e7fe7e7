/*
 * Build responses: CI version data, feature builds as a string-to-string map, and a response with
 * no fields of its own for disabling builds.
 */
using System.Collections.Generic;
using Common.Dto.Utils;

namespace Common.Dto;

public class GetVersionsDataCiResponse : BaseResponse
{
    public List<GetVersionsCiDataResp> Data { get; set; }
}

public class GetFeatureBuildsResponse : BaseResponse
{
    public Dictionary<string, string> Data { get; set; }
}

public class DisableUselessBuildsResponse : BaseResponse
{
    
}
