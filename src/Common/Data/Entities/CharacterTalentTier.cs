namespace Common.Data.Entities
{
    /// <summary>
    /// Talent tier of a character for one tier of its Perk2.
    /// </summary>
    public class CharacterTalentTier
    {
        public int CharacterId { get; set; }

        public int Perk2Tier { get; set; }

        public int TalentTier { get; set; }
    }
}
