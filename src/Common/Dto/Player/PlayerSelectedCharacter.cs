/*
 * Holds the ID of a player's selected character.
 */
namespace Common.Dto.Player
{
    public class PlayerSelectedCharacter
    {
        public string CharacterId { get; set; }
    }
}
