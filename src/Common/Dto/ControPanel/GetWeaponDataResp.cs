/*
 * Weapon record returned to the control panel. It holds identity and owner fields, progress values
 * (Level, XP, Wear, StarLevel), NFT-related fields and a list of stat entries, followed by a name,
 * a description and min/max bounds.
 */
using Common.Dto.DynamicData;
using System;
using System.Collections.Generic;

namespace Common.Dto.ControPanel
{
    public class GetWeaponDataResp
    {
        public long Id { get; set; }
        public string Nickname { get; set; }
        public string AccountId { get; set; }
        public string GameDataId { get; set; }
        public int Level { get; set; }
        public decimal Wear { get; set; }
        public int XP { get; set; }
        public DateTime UtcCreated { get; set; }
        public EnumNftWeaponStatus Status { get; set; }
        /// <summary>
        /// Nonce is nullable, so a weapon may carry no nonce at all.
        /// </summary>
        public int? Nonce { get; set; }
        public string TokenId { get; set; }
        public string ImageUrl { get; set; }
        public string NftId { get; set; }
        public List<DynamicDataWeaponStatsResponse> Stats { get; set; }
        public string WeaponType { get; set; }
        public string CollectionID { get; set; }
        public int StarLevel { get; set; }
        public bool IsNFT { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The min and max pairs bound Level, StarLevel and Wear. Nothing in this class checks that
        /// the current values fall within them.
        /// </summary>
        public int MinLevel { get; set; }
        public int MaxLevel { get; set; }
        public int MinStarLevel { get; set; }

        public int MaxStarLevel { get; set; }
        public decimal MinWear { get; set; }
        public decimal MaxWear { get; set; }
    }
}
