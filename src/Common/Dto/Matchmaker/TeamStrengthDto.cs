/*
 * Team strength as a decimal MMR and a decimal power.
 */
namespace Common.Dto.Matchmaker
{
    public class TeamStrengthDto
    {
        public decimal Mmr { get; set; }
        public decimal Power { get; set; }
    }
}
