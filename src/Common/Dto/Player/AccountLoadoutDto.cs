/*
 * Carries one account loadout between the AccountLoadout entity and callers. The constructor that
 * takes an entity copies its sixteen values in, and GetAccountLoadout copies the same sixteen back
 * out into a new entity, so both directions move the same set of fields. The parameterless
 * constructor leaves everything at its default for code that fills the properties afterwards.
 */
using Common.Data.Entities.GameContext;

namespace Common.Dto.Player;

public class AccountLoadoutDto
{
    public int Id { get; set; }
    public string AccountId { get; set; }
    public bool IsSelected { get; set; }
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
    /// Keeps an empty construction path next to the copying constructor, for callers that set the
    /// properties afterwards.
    /// </summary>
    public AccountLoadoutDto()
    {
        
    }

    /// <summary>
    /// Builds a new entity rather than updating an existing one, and carries Id, AccountId and
    /// IsSelected along with the cosmetic fields. A new loadout field has to be added both here and
    /// in the copying constructor, or one direction drops it without any error.
    /// </summary>
    public AccountLoadout GetAccountLoadout()
    {
        return new AccountLoadout()
        {
            Id = Id,
            AccountId = AccountId,
            IsSelected = IsSelected,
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
            PortraitIconId = PortraitIconId,
            FrameIconId = FrameIconId
        };
    }

    /// <summary>
    /// Reads every member of loadout without a null check, so a null argument throws
    /// NullReferenceException.
    /// </summary>
    public AccountLoadoutDto(AccountLoadout loadout)
    {
        this.Id = loadout.Id;
        this.AccountId = loadout.AccountId;
        this.IsSelected = loadout.IsSelected;
        this.Weapon = loadout.Weapon;
        this.CharacterId = loadout.CharacterId;
        this.Spawn = loadout.Spawn;
        this.Death = loadout.Death;
        this.Emote1 = loadout.Emote1;
        this.Emote2 = loadout.Emote2;
        this.Emote3 = loadout.Emote3;
        this.Emote4 = loadout.Emote4;
        this.Emote5 = loadout.Emote5;
        this.Emote6 = loadout.Emote6;
        this.FrameIconId = loadout.FrameIconId;
        this.PortraitIconId = loadout.PortraitIconId;
        this.NameColorId = loadout.NameColorId;
    }
}
