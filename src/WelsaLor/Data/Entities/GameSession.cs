/*
 * Records one played match: its identity, game type, event links, timing, expiry, status, host
 * region and game version. It also holds navigations to the match's player sessions and teams.
 * PlayerSession points back here through its GameSessionId foreign key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Common;
using Common.Data.Entities.GameContext;

namespace WelsaLor.Data.Entities
{
    public class GameSession
    {
        /// <summary>
        /// The database assigns Id on insert, so new sessions are added with it left at zero.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public string SessionID { get; set; }
        public int? BotsCount { get; set; }
        public List<float> TeamScore { get; set; }
        public GameTypeEnum GameType { get; set; }
        public string EventId { get; set; }
        public string EventSetupId { get; set; }
        public DateTime Date { get; set; }
        public DateTime UtcSessionExpire { get; set; }
        public EnumGameSessionStatus Status { get; set; }
        public string HostRegion { get; set; }
        public decimal TotalGameTimeInSeconds { get; set; }
        public int GameSessionInfoRawId { get; set; }
        public string GameVersion { get; set; }

        /// <summary>
        /// Being virtual lets EF Core lazy-loading proxies, when configured, load these on first
        /// access.
        /// </summary>
        public virtual List<PlayerSession> PlayerSessions { get; set; }

        public virtual List<GameSessionTeam> GameSessionTeams { get; set; }

    }
}
