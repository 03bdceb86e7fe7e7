/*
 * New level, XP, wear and star level to apply to the weapon identified by Id.
 */
namespace Common.Dto.ControPanel
{
    public class WeaponDataUpdateDto
    {
        public long Id { get; set; }
        public int NewLevel { get; set; }
        public int NewXP { get; set; }
        public decimal NewWear { get; set; }
        public int NewStarLevel { get; set; }
    }
}
