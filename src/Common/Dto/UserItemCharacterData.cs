/*
 * An ItemAmount that also carries the character's data.
 */
using static VerkoSdk.VerkoClient;

namespace Common.Dto
{
    public class UserItemCharacterData : ItemAmount
    {
        public NFTCharacterData CharacterData { get; set; }
    }
}
