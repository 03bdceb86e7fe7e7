/*
 * Counts completed and total matches for an account per game type and event setup. It links the
 * most recent PlayerSession through LastPlayerSessionId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WelsaLor.Data.Entities;

namespace Common.Data.Entities;

public class PlayerGamesCount
{
    [ForeignKey("AccountId")]
    public PlayerAccount Account { get; set; }
    public string AccountId { get; set; }
    public GameTypeEnum GameType { get; set; }
    public string EventId { get; set; }
    public string EventSetupId { get; set; }
    public int CompletedMatches { get; set; }
    public int TotalMatches { get; set; }
    [ForeignKey("LastPlayerSessionId")]
    public PlayerSession LastPlayerSession { get; set; }
    /// <summary>
    /// This is a non-nullable long, so every row must carry a session id.
    /// </summary>
    public long LastPlayerSessionId { get; set; }
}
