/*
 * Kill and assist counts, held as lowercase ints.
 */
namespace Common.Dto.Player;

public class PlayerNftStatsWeaponsStat
{
    public int kills { get; set; }    
    public int assists { get; set; }    
}
