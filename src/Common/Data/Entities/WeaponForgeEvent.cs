/*
 * Stores an account's LastForgeDate for one event. CreateCloudData copies only EventId and
 * LastForgeDate, so the cloud data carries no AccountId.
 */
using WelsaLor.Data.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class WeaponForgeEvent
    {
        public string? AccountId { get;set; }
        [ForeignKey("AccountId")]
        public PlayerAccount? Account { get; set; }
        public string? EventId { get; set; }        
        public DateTime LastForgeDate { get; set; }

        public Dto.WeaponForgeCloudData CreateCloudData()
        {
            return new Common.Dto.WeaponForgeCloudData
            {
                EventId = EventId,
                LastForgeDate = LastForgeDate

            };
        }
    }
}
