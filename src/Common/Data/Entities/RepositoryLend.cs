namespace Common.Data.Entities
{
    /// <summary>
    /// One side of a character lend, as GameContext.RepositoryLends builds it from CharacterBorrow
    /// and CharacterLending.
    /// </summary>
    public class RepositoryLend
    {
        public int CharacterId { get; set; }

        public DateTime? UtcLended { get; set; }

        public DateTime? UtcLoanEnd { get; set; }

        public VerkoSdk.EnumLendingOfferState State { get; set; }

        public string BorrowerId { get; set; }

        public string LenderId { get; set; }

        public DateTime? LendClaimDate { get; set; }

        public DateTime? LendClaimableListDate { get; set; }

        public DateTime? LendClaimableDate { get; set; }
    }
}
