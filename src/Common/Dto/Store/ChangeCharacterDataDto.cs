/*
 * Holds one character's pending deltas: tokens, level, three talent-learn counters and per-talent
 * values. It converts them three ways: a negated copy for rollback, a one-unit item entry named by
 * Id, and the CharacterChanges model. AddTalentLearnCount adds to the counter chosen by category.
 */
using VerkoSdk.ApiModels;

namespace Common.Dto.Store;

public class ChangeCharacterDataDto
{
    public string Id { get; set; }
    public int TokenChange { get; set; }
    public int LevelChange { get; set; }
    public int TalentLearn1Change { get; set; }
    public int TalentLearn2Change { get; set; }
    public int TalentLearn3Change { get; set; }
    public List<Talent> Talents { get; set; }

    public ChangeCharacterDataDto ToRollbackChangeCharacterDataDto()
    {
        var rollback = new ChangeCharacterDataDto()
        {
            Id = Id,
            TokenChange = -TokenChange,
            LevelChange = -LevelChange
        };
        // Each talent is copied into a new Talent with its value negated, so the rollback never
        // changes this instance's talents. For example, value 3 becomes -3. A null Talents list
        // stays null.
        rollback.Talents = Talents?.Select(x => new Talent { name = x.name, value = -x.value }).ToList();
        rollback.TalentLearn1Change = -TalentLearn1Change;
        rollback.TalentLearn2Change = -TalentLearn2Change;
        rollback.TalentLearn3Change = -TalentLearn3Change;

        return rollback;
    }

    public GameItemNameAmountDto ToGameItemNameAmountDto()
    {
        // The amount is always one unit, named by the character Id. Level, token and talent deltas
        // are not carried into this entry.
        return new GameItemNameAmountDto()
        {
            amount = 1,
            item_name = this.Id
        };
    }

    public CharacterChanges ToCharacterChanges()
    {
        // The same Talents list is passed on, not a copy and not negated.
        return new CharacterChanges()
        {
            CharacterId = Id,
            LevelDelta = LevelChange,
            TokenDelta = TokenChange,
            Talents = Talents,
            TalentLearn1Delta = TalentLearn1Change,
            TalentLearn2Delta = TalentLearn2Change,
            TalentLearn3Delta = TalentLearn3Change
        };
    }

    public void AddTalentLearnCount(int category, int changeValue)
    {
        // Category 1, 2 or 3 picks the counter to increase. For example, (2, 5) raises
        // TalentLearn2Change by 5. Any other category is ignored without an error.
        switch (category)
        {
            case 1:
                TalentLearn1Change += changeValue;
                break;
            case 2:
                TalentLearn2Change += changeValue;
                return;
            case 3:
                TalentLearn3Change += changeValue;
                return;
        }
    }
}
