using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Common.Data.Entities;

/// <summary>
/// Describes session the user has logged in and performed some actions
/// </summary>
[Index(nameof(UserId), Name = "IX_UserSession_UserId")]
public class UserSession
{
    /// <summary>
    /// Identity
    /// </summary>
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// A secret session unique random token issued when the user has logged in
    /// </summary>
    public string Sid { get; set; }

    /// <summary>
    /// PlayFab ID that is used to a primary key in the game services database
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Utc date the user has logged in i.e. started session
    /// </summary>
    public DateTime UtcStarted { get; set; }

    /// <summary>
    /// True if the player was kicked out i.e. banned
    /// </summary>
    public bool? WasTerminated { get; set; }

    /// <summary>
    /// Utc date the player's session expried.
    /// Should always be filled even if session was not terminated. 
    /// </summary>
    public DateTime UtcExpired { get; set; }

    /// <summary>
    /// Counter of the game sessions which happened in the duration of the user session
    /// </summary>
    public int GameSessionCount { get; set; }

    /// <summary>
    /// User IP
    /// </summary>
    public string IP { get; set; }

    /// <summary>
    /// User UA
    /// </summary>
    public string UA { get; set; }

    /// <summary>
    /// VerkoSessionId
    /// </summary>
    public long? VerkoSessionId { get; set; }

    /// <summary>
    /// VerkoSession
    /// </summary>
    [ForeignKey("VerkoSessionId")]
    public VerkoSession VerkoSession { get; set; }

    /// <summary>
    /// The reason why session was terminated
    /// </summary>
    public string TerminationReason { get; set; }
}
