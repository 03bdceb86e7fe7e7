/*
 * Player profile response with account data, loadout, characters and inventory, matched to the
 * account id in GetPlayerInfoRequest.
 */
using static VerkoSdk.VerkoClient;
using Common.Dto.Player;

namespace Common.Dto
{
    public class GetPlayerInfoResponse : BaseResponse
    {
        public AccountData AccountData { get; set; }

        public AccountLoadoutDto Loadout { get; set; }

        public List<NFTCharacterData> Characters { get; set; }

        public IEnumerable<ItemAmount> Inventory { get; set; }
    }
}
