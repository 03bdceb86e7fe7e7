/*
 * Response listing character talent records with their levels.
 */
using System.Collections.Generic;

namespace Common.Dto;

public class ServerGetCharacterTalentsResponse : BaseResponse
{
    public List<CharacterTalentCloudData> Talents { get; set; }
}
