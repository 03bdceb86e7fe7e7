/*
 * A result page of DalreNorPlayer entries with an error string and total record count.
 */
using System.Collections.Generic;

namespace Common.Dto.Player
{
    public class DalreNorPlayersResult
    {
        public string Error { get; set; }
        public List<DalreNorPlayer> Data { get; set; }
        public int TotalRecords { get; set; }
    }
}
