// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk;

public partial class VerkoClient
{
    /// <summary>
    /// Rarity of a character. The names are the rarity strings of the game data ("Bronze", ...).
    /// </summary>
    public enum EnumCharacterType
    {
        None,
        Bronze,
        Silver,
        Gold,
        Epic,
        Legendary
    }

    /// <summary>
    /// One trait of an NFT's metadata, e.g. trait_type "Rarity Class", value "Gold".
    /// </summary>
    public class NFTAttribute
    {
        public string trait_type { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// A named number of an NFT, such as a talent level or a perk value.
    /// </summary>
    public class NFTStat
    {
        public string name { get; set; }
        public int value { get; set; }
    }

    /// <summary>
    /// The lender's view of a current loan.
    /// </summary>
    public class NFTLendedInfo
    {
        public DateTime? datetime { get; set; }
        public string status { get; set; }
        public string BorrowerId { get; set; }
        public string LenderId { get; set; }
        public DateTime? LendClaimableListDate { get; set; }
        public DateTime? LendClaimDate { get; set; }
        public DateTime? LoanEnds { get; set; }
        public decimal PayEarnings { get; set; }
        public decimal Price { get; set; }
        public List<string> Strings { get; set; }
    }

    /// <summary>
    /// The borrower's view of a current loan, with the same fields as the lender's.
    /// </summary>
    public class NFTBorrowedInfo : NFTLendedInfo
    {
    }

    /// <summary>
    /// A character NFT with its metadata and game progress.
    /// </summary>
    public class NFTCharacterData
    {
        private const string RarityTrait = "Rarity Class";
        private const string SpeciesTrait = "Species";
        private const string Perk1Trait = "Perk 1";
        private const string Perk2Trait = "Perk 2";

        public string Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public int CharacterToken { get; set; }
        public int ArenaLadderId { get; set; }
        public int ArenaTrophies { get; set; }
        public int TalentPoints { get; set; }
        public int TalentLearnCount { get; set; }
        public int TalentLearnCount2 { get; set; }
        public int TalentLearnCount3 { get; set; }
        public bool IsNft { get; set; }
        public bool Genesis { get; set; }
        public string ImageURL { get; set; }
        public string Dna { get; set; }
        public List<NFTAttribute> Attributes { get; set; }
        public List<NFTStat> StatsList { get; set; }
        public List<NFTStat> PerkList { get; set; }
        public NFTLendedInfo CurrentLendInfo { get; set; }
        public NFTBorrowedInfo CurrentBorrowInfo { get; set; }

        /// <summary>
        /// The rarity from the "Rarity Class" trait; None when the trait is missing or unknown.
        /// </summary>
        public EnumCharacterType GetEnumCharacterType() =>
            Enum.TryParse(GetTrait(RarityTrait), out EnumCharacterType rarity) ? rarity : EnumCharacterType.None;

        /// <summary>The "Species" trait, or null.</summary>
        public string GetSpecies() => GetTrait(SpeciesTrait);

        /// <summary>The "Perk 1" trait, or null.</summary>
        public string GetPerk1() => GetTrait(Perk1Trait);

        /// <summary>The "Perk 2" trait, or null.</summary>
        public string GetPerk2() => GetTrait(Perk2Trait);

        private string GetTrait(string traitType) =>
            Attributes?.FirstOrDefault(x => x.trait_type == traitType)?.value;
    }
}
