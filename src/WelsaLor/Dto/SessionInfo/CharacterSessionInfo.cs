namespace WelsaLor.Dto.SessionInfo
{
    /// <summary>
    /// Per-character results from one match, keyed by the NFT identifier. Damage, attacks and hits
    /// are decimal while kills, deaths and shots are int, so mixing them in ratios needs explicit
    /// conversion from int to decimal.
    /// </summary>
    public class CharacterSessionInfo
    {
        /// <summary>
        /// Адрес нфт - ключ для кошелька.
        /// </summary> 
        public string NftIdentifier { get; set; }

        /// <summary>
        /// Количество убийств.
        /// </summary>
        public int Kills { get; set; }
        /// <summary>
        /// Количество смертей.
        /// </summary>
        public int Deaths { get; set; }
        /// <summary>
        /// Всего урона в бой.
        /// </summary>
        public decimal TotalDamageDone { get; set; }
        /// <summary>
        /// Всего атак прошло в бой.
        /// </summary>
        public decimal TotalAttacks { get; set; }
        /// <summary>
        /// Всего хитов прошло в бой.
        /// </summary>
        public decimal TotalHits { get; set; }
        /// <summary>
        /// Регистраций выстрелов в бою.
        /// </summary>
        public int Shots { get; set; }
    }
}
