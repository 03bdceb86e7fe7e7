/*
 * One talent's level for one character, keyed by the character and talent ids.
 */
namespace Common.Dto;

public class CharacterTalentCloudData
{
    public string CharacterId { get; set; }
    public string TalentId { get; set; }
    public int Level { get; set; }
}
