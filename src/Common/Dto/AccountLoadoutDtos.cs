/*
 * Loadout responses: saving a loadout returns its id and contents, and selecting one returns the
 * updated account data.
 */
using Common.Dto.Player;

namespace Common.Dto;

public class SetAccountLoadoutResponse : BaseResponse
{
    public int LoadOutId { get; set; }
    public AccountLoadoutDto Loadout { get; set; }
}

public class SelectAccountLoadoutResponse : BaseResponse
{
    public AccountData AccountData { get; set; }
}
