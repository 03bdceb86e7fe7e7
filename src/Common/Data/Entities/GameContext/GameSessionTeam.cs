/*
 * Stores one team's TeamNumber, Score and MatchResult within a GameSession, linked through the
 * long GameSessionId foreign key. Id is the key, so a session can have several team rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities.GameContext;

public class GameSessionTeam
{
    [Key]
    public int Id { get; set; }
    
    [ForeignKey("GameSessionId")]
    public GameSession? GameSession { get; set; }
    public long GameSessionId { get; set; }
    public int TeamNumber { get; set; }
    public MatchResult MatchResult { get; set; }
    
    public int Score { get; set; }
}
