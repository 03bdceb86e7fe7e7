/*
 * Shared payload shapes, built around InventoryChanges, which gathers everything one operation
 * changed in an account. Its Add methods create each list the first time it is used and fold
 * another change set into this one. Item quantities are summed per ItemId, and character and
 * weapon changes are merged per id on one counter only. The remaining lists are appended without
 * checking for duplicates, and the VIP end date and loadout take the incoming value when that
 * value is non-null.
 */
using VerkoSdk.ApiModels;
using static VerkoSdk.VerkoClient;
using Common.Dto.GameData;

namespace Common.Dto
{
    //definitions for various remote data structures
    public class AccountBanStatus
    {
        public string Reason { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class AccountReportReason
    {
        public int Id { get; set; }

        public string NameId { get; set; }
    }

    /// <summary>
    /// An item id with an amount. AddItems sums Quantity per ItemId and keeps the Chance of the
    /// entry that was stored first.
    /// </summary>
    public class ItemAmount
    {
        public string ItemId { get; set; }
        /// <summary>
        /// Quantity is a decimal, so fractional amounts are summed exactly.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal? Chance { get; set; }
    }
    
    public class CharacterChanges
    {
        public string CharacterId { get; set; }
        public int TokenDelta { get; set; }
        public int LevelDelta { get; set; }
        public List<Talent> Talents { get; set; }
        public int TalentLearn1Delta { get; set; }
        public int TalentLearn2Delta { get; set; }
        public int TalentLearn3Delta { get; set; }
    }

    public class DismantledWeapon
    {
        public long Id { get; set; }
        public string TokenId { get; set; }
        public int? Nonce { get; set; }
    }

    /// <summary>
    /// Add appends each entry as is, so entries with the same EventId and ItemId are not combined.
    /// </summary>
    public class BattlePassChanges
    {
        public string EventId { get; set; }
        public string ItemId { get; set; }
        public int Amount { get; set; }
    }

    /// <summary>
    /// A null list means nothing of that kind changed. Every Add method creates its list before the
    /// first insert, so callers need no null checks before adding.
    /// </summary>
    public class InventoryChanges
    {
        public List<ItemAmount> ItemsDelta { get; set; }
        public List<NFTCharacterData> NewCharacters { get; set; }
        public List<AccountCharacterSkinCloudData> NewCharacterSkins { get; set; }
        public List<WeaponCloudData> NewWeapons { get; set; }
        public List<CharacterChanges> CharacterChanges { get; set; }
        public List<WeaponChanges> WeaponChanges { get; set; }
        public List<DismantledWeapon> DismantledWeapon { get; set; }
        public List<CharacterMasteryCloudData> CharacterMasteries { get; set; }
        public List<CharacterMasteryMissionCloudData> CharacterMasteryMissions { get; set; }
        public List<ChallengeEventCloudData> ChallengeEvents { get; set; }
        public List<MissionEventCloudData> MissionEvents { get; set; }
        public List<MissionEventMissionCloudData> MissionEventMissions { get; set; }
        public List<BattlePassDailyMissionCloudData> BattlePassDailyMissions { get; set; }
        public List<EarnedLootboxCloudData> EarnedLootboxes { get; set; }
        public List<BattlePassChanges> BattlePassChanges { get; set; }
        public int EarnedLootboxFragments { get; set; }
        public DateTime? NewVIPSubscriptionEndDate { get; set; }
        /// <summary>
        /// Add(InventoryChanges) replaces the loadout; it does not merge it.
        /// </summary>
        public Dto.Player.AccountLoadoutDto Loadout { get; set; }

        /// <summary>
        /// Merges item deltas by ItemId, and itemsDelta must be non-null. The stored entries are
        /// the caller's ItemAmount objects, not copies, so a later merge that raises Quantity also
        /// changes the object the caller passed in. Example: with [gold 5] stored, adding [gold 3,
        /// gem 1] leaves [gold 8, gem 1].
        /// </summary>
        public void AddItems(List<ItemAmount> itemsDelta)
        {
            if (ItemsDelta == null)
                ItemsDelta = new List<ItemAmount>();
            // When nothing is stored yet, the batch is appended as is, so an ItemId repeated
            // inside that first batch stays as separate entries. Later batches merge into the
            // first match.
            if (ItemsDelta.Count == 0)
            {
                ItemsDelta.AddRange(itemsDelta);
                return;
            }

            foreach (var itemAmount in itemsDelta)
            {
                // This lookup is a linear scan, so a merge costs about n times m comparisons for n
                // stored and m incoming entries.
                var item = ItemsDelta.FirstOrDefault(x => x.ItemId == itemAmount.ItemId);
                if (item != null)
                    item.Quantity += itemAmount.Quantity;
                else
                    ItemsDelta.Add(itemAmount);
            }
        }

        public void AddNewCharacters(NFTCharacterData characterData)
        {
            if (NewCharacters == null)
                NewCharacters = new List<NFTCharacterData>();
            NewCharacters.Add(characterData);
        }

        public void AddNewCharacterSkins(AccountCharacterSkinCloudData characterData)
        {
            if (NewCharacterSkins == null)
                NewCharacterSkins = new List<AccountCharacterSkinCloudData>();
            NewCharacterSkins.Add(characterData);
        }

        public void AddNewWeapons(WeaponCloudData weaponCloudData)
        {
            if (NewWeapons == null)
                NewWeapons = new List<WeaponCloudData>();
            NewWeapons.Add(weaponCloudData);
        }

        /// <summary>
        /// Merges by CharacterId, but only TokenDelta is summed. For an id that is already present,
        /// the incoming LevelDelta, Talents and TalentLearn deltas are not applied. A new id is
        /// stored as the given object.
        /// </summary>
        public void AddCharacterChange(CharacterChanges changes)
        {
            if (CharacterChanges == null)
                CharacterChanges = new List<CharacterChanges>();
            var charCahanges = CharacterChanges.FirstOrDefault(x => x.CharacterId == changes.CharacterId);
            if (charCahanges != null)
            {
                charCahanges.TokenDelta += changes.TokenDelta;
            }
            else
            {
                CharacterChanges.Add(changes);
            }
        }

        /// <summary>
        /// Weapons follow the same rule: entries are matched by WeaponId and only XPDelta is
        /// summed.
        /// </summary>
        public void AddWeaponChange(WeaponChanges changes)
        {
            if (WeaponChanges == null)
                WeaponChanges = new List<WeaponChanges>();
            var weapCahanges = WeaponChanges.FirstOrDefault(x => x.WeaponId == changes.WeaponId);
            if (weapCahanges != null)
            {
                weapCahanges.XPDelta += changes.XPDelta;
            }
            else
            {
                WeaponChanges.Add(changes);
            }
        }

        /// <summary>
        /// These Add overloads append without checking for duplicates, and the argument's static
        /// type decides which overload runs.
        /// </summary>
        public void Add(CharacterMasteryCloudData data)
        {
            if (CharacterMasteries == null)
                CharacterMasteries = new List<CharacterMasteryCloudData>();
            CharacterMasteries.Add(data);
        }

        public void Add(CharacterMasteryMissionCloudData data)
        {
            if (CharacterMasteryMissions == null)
                CharacterMasteryMissions = new List<CharacterMasteryMissionCloudData>();
            CharacterMasteryMissions.Add(data);
        }

        public void Add(ChallengeEventCloudData data)
        {
            if (ChallengeEvents == null)
                ChallengeEvents = new List<ChallengeEventCloudData>();
            ChallengeEvents.Add(data);
        }

        public void Add(MissionEventMissionCloudData data)
        {
            if (MissionEventMissions == null)
                MissionEventMissions = new List<MissionEventMissionCloudData>();
            MissionEventMissions.Add(data);
        }

        public void Add(MissionEventCloudData data)
        {
            if (MissionEvents == null)
                MissionEvents = new List<MissionEventCloudData>();
            MissionEvents.Add(data);
        }

        public void Add(BattlePassDailyMissionCloudData data)
        {
            if (BattlePassDailyMissions == null)
                BattlePassDailyMissions = new List<BattlePassDailyMissionCloudData>();
            BattlePassDailyMissions.Add(data);
        }

        public void Add(EarnedLootboxCloudData data)
        {
            if (EarnedLootboxes == null)
                EarnedLootboxes = new List<EarnedLootboxCloudData>();
            EarnedLootboxes.Add(data);
        }

        public void Add(BattlePassChanges data)
        {
            if (BattlePassChanges == null)
                BattlePassChanges = new List<BattlePassChanges>();
            BattlePassChanges.Add(data);
        }

        /// <summary>
        /// Folds another change set into this one through the single-item methods above, so the
        /// same merge rules apply. A null argument does nothing.
        /// </summary>
        public void Add(InventoryChanges inventory)
        {
            if (inventory == null)
                return;

            if (inventory.ItemsDelta != null)
                AddItems(inventory.ItemsDelta);

            if (inventory.CharacterChanges != null)
                foreach (var characterChanges in inventory.CharacterChanges)
                    AddCharacterChange(characterChanges);

            if (inventory.WeaponChanges != null)
                foreach (var weaponsChanges in inventory.WeaponChanges)
                    AddWeaponChange(weaponsChanges);
            if (inventory.NewCharacters != null)
                foreach (var characterData in inventory.NewCharacters)
                    AddNewCharacters(characterData);
            if (inventory.NewCharacterSkins != null)
                foreach (var characterData in inventory.NewCharacterSkins)
                    AddNewCharacterSkins(characterData);
            if (inventory.NewWeapons != null)
                foreach (var weaponCloudData in inventory.NewWeapons)
                    AddNewWeapons(weaponCloudData);
            if (inventory.CharacterMasteries != null)
                foreach (var data in inventory.CharacterMasteries)
                    Add(data);
            if (inventory.CharacterMasteryMissions != null)
                foreach (var data in inventory.CharacterMasteryMissions)
                    Add(data);
            if (inventory.ChallengeEvents != null)
                foreach (var data in inventory.ChallengeEvents)
                    Add(data);
            if (inventory.MissionEventMissions != null)
                foreach (var data in inventory.MissionEventMissions)
                    Add(data);
            if (inventory.MissionEvents != null)
                foreach (var data in inventory.MissionEvents)
                    Add(data);
            if (inventory.BattlePassDailyMissions != null)
                foreach (var data in inventory.BattlePassDailyMissions)
                    Add(data); 
            if (inventory.EarnedLootboxes != null)
                foreach (var data in inventory.EarnedLootboxes)
                    Add(data);   
            if (inventory.BattlePassChanges != null)
                foreach (var battlePassChanges in inventory.BattlePassChanges)
                    Add(battlePassChanges); 
            // These values are replaced only by a non-null incoming value, so over several merges
            // the last non-null one is kept.
            if (inventory.NewVIPSubscriptionEndDate != null)
                NewVIPSubscriptionEndDate = inventory.NewVIPSubscriptionEndDate;
            if (inventory.Loadout != null)
                Loadout = inventory.Loadout;
        }
    }
}
