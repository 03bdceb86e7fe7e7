/*
 * Holds the player-editable part of a loadout, without Id, AccountId or IsSelected, and turns it
 * into an AccountLoadout entity. The six emote slots can be filled in order with
 * SetFirstFreeEmote, or reached by a zero-based index through SetEmote and GetEmote, where index 0
 * maps to Emote1 and index 5 to Emote6.
 */
using Common.Data.Entities.GameContext;

namespace Common.Dto.Player;

public class AccountLoadoutRequest
{
    public long Weapon { get; set; }
    public string CharacterId { get; set; }
    public string Spawn { get; set; }
    public string Death { get; set; }
    public string Emote1 { get; set; }
    public string Emote2 { get; set; }
    public string Emote3 { get; set; }
    public string Emote4 { get; set; }
    public string Emote5 { get; set; }
    public string Emote6 { get; set; }
    public string NameColorId { get; set; }
    
    public string PortraitIconId { get; set; }
    public string FrameIconId { get; set; }

    /// <summary>
    /// Leaves the entity's Id, AccountId and IsSelected at their defaults, so callers that need
    /// them set them on the result.
    /// </summary>
    public AccountLoadout GetAccountLoadout()
    {
        return new AccountLoadout()
        {
            Weapon = Weapon,
            CharacterId = CharacterId,
            Spawn = Spawn,
            Death = Death,
            Emote1 = Emote1,
            Emote2 = Emote2,
            Emote3 = Emote3,
            Emote4 = Emote4,
            Emote5 = Emote5,
            Emote6 = Emote6,
            NameColorId = NameColorId,
            FrameIconId = FrameIconId,
            PortraitIconId = PortraitIconId
        };
    }

    /// <summary>
    /// Checks Emote1 through Emote6 in order, stores emoteId in the first slot that is null and
    /// returns true; when all six are set it changes nothing and returns false. An empty string
    /// counts as occupied because only null is tested, and duplicates are not checked, so the same
    /// id can land in two slots. Example: with Emote1 and Emote2 set and Emote3 null, the id goes
    /// into Emote3.
    /// </summary>
    public bool SetFirstFreeEmote(string emoteId)
    {
        if (Emote1 == null)
        {
            Emote1 = emoteId;
            return true;
        }
        if (Emote2 == null)
        {
            Emote2 = emoteId;
            return true;
        }
        if (Emote3 == null)
        {
            Emote3 = emoteId;
            return true;
        }
        if (Emote4 == null)
        {
            Emote4 = emoteId;
            return true;
        }
        if (Emote5 == null)
        {
            Emote5 = emoteId;
            return true;
        }
        if (Emote6 == null)
        {
            Emote6 = emoteId;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Uses a zero-based index, so idx 2 writes Emote3. Any idx outside 0 to 5 is ignored without
    /// an error, and passing null empties the slot so SetFirstFreeEmote can fill it again.
    /// </summary>
    public void SetEmote(int idx, string emote)
    {
        switch (idx)
        {
            case 0:
                Emote1 = emote;
                break;
            case 1:
                Emote2 = emote;
                break;
            case 2:
                Emote3 = emote;
                break;
            case 3:
                Emote4 = emote;
                break;
            case 4:
                Emote5 = emote;
                break;
            case 5:
                Emote6 = emote;
                break;
            default:
                return;
        }
    }
    /// <summary>
    /// Uses the same zero-based mapping as SetEmote. An out-of-range idx returns null, which looks
    /// the same as an empty slot.
    /// </summary>
    public string GetEmote(int idx)
    {
        switch (idx)
        {
            case 0:
                return Emote1;
            case 1:
                return Emote2;
            case 2:
                return Emote3;
            case 3:
                return Emote4;
            case 4:
                return Emote5;
            case 5:
                return Emote6;
            default:
                return null;
        }
    }
}
