/*
 * Lending offer for an NFT by a lender, with the offer type and state as raw ints, claim-related
 * dates and the borrows made against it.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities
{
    public class CharacterLendingOffer
    {
        [Key]
        public int Id { get; set; }

        public string NftId { get; set; }

        public int Type { get; set; }

        public int OfferId { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime UpdatedAt { get; set; }

        public int State { get; set; }
        
        public string LenderId { get; set; }

        public DateTime? LendClaimDate { get; set; }

        public DateTime? LendClaimableListDate { get; set; }

        public DateTime? LendClaimableDate { get; set; }
        
        /// <summary>
        /// Has no initializer, so it is null until EF Core populates it.
        /// </summary>
        public List<CharacterBorrow> CharacterBorrows { get; set; }

    }
}
