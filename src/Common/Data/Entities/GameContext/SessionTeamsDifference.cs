/*
 * Records, for a session, the decimal MMR and power differences between its teams and when the row
 * was created.
 */
namespace Common.Data.Entities.GameContext;

using System.ComponentModel.DataAnnotations;

public class SessionTeamsDifference
{
    [Key]
    public int Id { get; set; }

    public string SessionId { get; set; }

    public decimal Mmr { get; set; }

    public decimal Power { get; set; }

    public DateTime CreatedUtc { get; set; }
}
