/*
 * Keeps a daily Amount for one account and ad placement. CheckAmount has to run before Amount is
 * read or raised, so that a count from an earlier UTC day is reset. CreateCloudData then copies
 * the row into its cloud DTO.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities.GameContext
{
    public class AdPlacements
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string? PlacementId { get; set; }
        public int Amount { get; set; }
        public DateTime ChangedUTC { get; set; }

        public Dto.AdPlacementCloudData CreateCloudData()
        {
            return new Common.Dto.AdPlacementCloudData 
            { 
                AccountId = AccountId,
                PlacementId = PlacementId,
                Amount = Amount,
                ChangedUTC = ChangedUTC
            };
        }
        public void CheckAmount()
        {
            // Only calendar dates are compared. A ChangedUTC of 23:50 yesterday and a current time
            // of 00:10 today differ by date, so Amount resets even though only 20 minutes have
            // passed.
            if (DateTime.UtcNow.Date!= ChangedUTC.Date)
            { 
                Amount = 0; 
                ChangedUTC = DateTime.UtcNow;
            }
        }
    }
}
