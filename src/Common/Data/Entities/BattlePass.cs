/*
 * Battle pass progress per account and event: premium ownership as a bit field, collected tiers
 * per pass type stored as strings, and token energy counters. Old premium purchases are mirrored
 * in two obsolete booleans. The premium checks consult both those booleans and the bit field, so
 * rows written either way read the same. Tier strings are read and written by the pass-type names
 * "Free", "Paid" and "Premium".
 */
using WelsaLor.Data.Entities;
using Common.Dto;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Common.Data.Entities
{
    public class BattlePass
    {
        public string AccountId { get; set; }
        [ForeignKey("AccountId")]
        public PlayerAccount Account { get; set; }

        public string EventId { get; set; }

        [Obsolete]
        public bool IsPremium { get; set; }

        [Obsolete]
        public bool IsPremium2 { get; set; }

        public int PremiumFlag { get; set; }

        public string CollectedFreeTiers { get; set; }

        public string CollectedPaidTiers { get; set; }

        public string CollectedPremiumTiers { get; set; }

        public int TokenEnergy { get; set; }

        public int TokenCollected { get; set; }

        public DateTime? LastTokenUpdated { get; set; }

        public int ExtraTokenUsed { get; set; }

        public bool RewardMessageSent { get; set; }


        /// <summary>
        /// Sets the flag's bits with OR, so earlier purchases are kept and a second call changes
        /// nothing. The two old flag values also set their obsolete boolean for readers of those
        /// columns.
        /// </summary>
        public void SetPremium(int flag)
        {
            if (flag == EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_1)
                IsPremium = true;
            if (flag == EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_2)
                this.IsPremium2 = true;
            this.PremiumFlag |= flag;
        }

        /// <summary>
        /// The legacy booleans are checked first for the two old flags; otherwise every bit of flag
        /// must be present. Example: with PremiumFlag 0b101, flag 0b100 is true and flag 0b110 is
        /// false. A flag of 0 always returns true.
        /// </summary>
        public bool IsPremiumPass(int flag)
        {
            if (flag == EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_1 && IsPremium)
                return true;
            if (flag == EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_2 && IsPremium2)
                return true;
            return (this.PremiumFlag & flag) == flag; 
        }

        public bool IsPremiumPassOld()
        {
            return IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_1) || IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_2);
        }

        public bool HasOneOfThePremiumPass()
        {
            return IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_1) || IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_OLD_2) || IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_V2_1)
                || IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_V2_2);
        }

        /// <summary>
        /// Unknown pass types yield an empty string, and a null column reads as empty too, so
        /// callers never receive null.
        /// </summary>
        public string GetCollectedTiers(string passType)
        {
            var coll = passType switch
            {
                "Free" => CollectedFreeTiers,
                "Paid" => CollectedPaidTiers,
                "Premium" => CollectedPremiumTiers,
                _ => string.Empty
            };

            return coll == null ? "" : coll;
        }

        /// <summary>
        /// Unknown pass types are ignored without error and leave every column unchanged.
        /// </summary>
        public void SetCollectedTiers(string passType, string str)
        {
            switch (passType)
            {
                case "Free":
                    CollectedFreeTiers = str;
                    break;
                case "Paid":
                    CollectedPaidTiers = str;
                    break;
                case "Premium":
                    CollectedPremiumTiers = str;
                    break;
            }
        }

        /// <summary>
        /// Free needs no purchase. Paid and Premium each need their own V2 flag, and any other type
        /// is unavailable.
        /// </summary>
        public bool IsPassTypeAvailable(string passType)
        {
            if (passType == "Free")
                return true;
            if (passType == "Paid" && IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_V2_1))
                return true;
            if (passType == "Premium" && IsPremiumPass(EconomyConstants.BATTLEPASS_PREMIUM_FLAG_V2_2))
                return true;
            return false;
        }

        /// <summary>
        /// Copies the obsolete booleans along with PremiumFlag so cloud readers see both.
        /// RewardMessageSent is not included.
        /// </summary>
        public BattlePassCloudData CreateCloudData()
        {
            return new BattlePassCloudData()
            {
                EventId = EventId,
                IsPremium = IsPremium,
                IsPremium2 = IsPremium2,
                PremiumFlag = PremiumFlag,
                CollectedFreeTiers = CollectedFreeTiers,
                CollectedPaidTiers = CollectedPaidTiers,
                CollectedPremiumTiers = CollectedPremiumTiers,
                LastTokenUpdate = LastTokenUpdated,
                TokenCollected = TokenCollected,
                TokenEnergy = TokenEnergy,
                ExtraTokenUsed = ExtraTokenUsed
            };
        }

        /// <summary>
        /// Starts with no premium, empty tier strings and full energy of tokenMax, with the energy
        /// clock set to the current UTC time.
        /// </summary>
        public static BattlePass Create(string accountId, string eventID, int tokenMax)
        {
            return new BattlePass()
            {
                AccountId = accountId,
                EventId = eventID,
                IsPremium = false,
                IsPremium2 = false,
                PremiumFlag = 0,
                CollectedFreeTiers = "",
                CollectedPaidTiers = "",
                CollectedPremiumTiers = "",
                LastTokenUpdated = DateTime.UtcNow,
                TokenCollected = 0,
                TokenEnergy = tokenMax,
            };
        }
    }
}
