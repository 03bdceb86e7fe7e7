/*
 * Compact weapon view. UniqueId carries the SkipProperty attribute, while Id, NftId and ImageUrl
 * do not.
 */
using TELSALIA.Common.Utils.Attributes;


namespace Common.Dto.ControPanel
{
    public class WeaponShortData
    {
        public long Id { get; set; }
        [SkipProperty]
        public string UniqueId { get; set; }
        public string NftId { get; set; }
        public string ImageUrl { get; set; }
    }
}
