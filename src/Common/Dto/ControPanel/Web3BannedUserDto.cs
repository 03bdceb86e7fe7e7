/*
 * A banned user's id and nickname with the UTC time of the ban.
 */
using System;

namespace Common.Dto.ControPanel
{
    public class Web3BannedUserDto
    {
        public string UserId { get; set; }
        public string Nickname { get; set; }
        public DateTime UtcBanned { get; set; }
    }
}
