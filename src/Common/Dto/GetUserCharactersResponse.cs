/*
 * Response listing a user's characters as NFTCharacterData records.
 */
namespace Common.Dto;
using static VerkoSdk.VerkoClient;

public class GetUserCharactersResponse : BaseResponse
{
    public List<NFTCharacterData> Characters { get; set; }
}
